/*
 * Point helpers for the connection geometry: coordinate rounding, midpoints, collinearity,
 * betweenness and projection onto a line. IsPointBetwen builds on IsOnOneLine. Both compare dot
 * products of unit vectors against a fixed tolerance of 0.00001.
 */
using System;
using Autodesk.AutoCAD.Geometry;

namespace SoldeVan.Extension
{
    public  static class Point3dExtension
    {
        public static Point3d RoundPoint(this Point3d point, int digit = 0)
        {
            double x = Math.Round(point.X, digit);
            double y = Math.Round(point.Y, digit);
            double z = Math.Round(point.Z, digit);
            return new Point3d(x, y, z);
        }
        public static Point3d GetMildePoint(Point3d firstPoint,Point3d secondPoint)
        {
            double x = (firstPoint.X + secondPoint.X) / 2;
            double y = (firstPoint.Y + secondPoint.Y) / 2;
            double z = (firstPoint.Z + secondPoint.Z) / 2;
            return new Point3d(x, y, z);
        }
        public static bool IsOnOneLine(Point3d firstPoint, Point3d secondPoint, Point3d thirdPoint)
        {
            // Coincident points count as collinear. Returning here also avoids normalizing a
            // zero-length vector below.
            if (firstPoint == secondPoint || firstPoint == thirdPoint || secondPoint == thirdPoint)
                return true;
            var vectorFirstToThird = firstPoint.GetVectorTo(thirdPoint).GetNormal();
            var vectorSecondToThird = secondPoint.GetVectorTo(thirdPoint).GetNormal();
            var dot=vectorFirstToThird.DotProduct(vectorSecondToThird);
            // The points are collinear when the unit vectors toward the third point are parallel
            // or opposite, so that |dot| is 1 within tolerance.
            return Math.Abs(Math.Abs(dot) - 1) < 0.00001;
        }
        public static bool IsPointBetwen(this Point3d point, Point3d firstPoint, Point3d secondPoint)
        {
            if (point == firstPoint || point == secondPoint)
                return true;
            if (!IsOnOneLine(point, firstPoint, secondPoint))
                return false;
            var vectorFirstToPoint = firstPoint.GetVectorTo(point).GetNormal();
            var vectorSecondToPoint = secondPoint.GetVectorTo(point).GetNormal();
            // A point lying between the ends sees them in opposite directions, so the dot is -1.
            // For example, point (5,0,0) with ends (0,0,0) and (10,0,0) gives vectors +X and -X.
            var dot=vectorSecondToPoint.DotProduct(vectorFirstToPoint);
            return Math.Abs(dot + 1) < 0.00001;
        }
        public static Point3d ProjectPointOntoOnLine(this Point3d currentPoint, Point3d startLine, Point3d endLine)
        {
            var vectorLine = startLine.GetVectorTo(endLine);
            var vectorPointTolinestart = startLine.GetVectorTo(currentPoint);
            // The distance to the point times the cosine gives the signed offset along the line.
            // For example, with start (0,0,0), end (10,0,0) and point (3,4,0): length 5, cosine
            // 0.6, offset 3, result (3,0,0).
            var dot = vectorLine.GetNormal().DotProduct(vectorPointTolinestart.GetNormal());
            var vect=vectorLine.GetNormal() * vectorPointTolinestart.Length * dot;
            return startLine.Add(vect);
        }
    }
}
