/*
 * Defines the base for connection markers nested in a block reference, along with helpers that
 * find the connection nearest a point. The constructor reads attributes to set ConnectionType,
 * View and TypeOfConnection. Subclasses supply the alignment matrices and the compatibility test,
 * which IsConnected combines to decide whether two connections already meet. ConnectionManager
 * ranks point or line connections by distance and returns the closest one only when it lies
 * strictly within maxDistance.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SoldeVan.Extension;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace SoldeVan.Model.Connections
{
    public abstract class Connection : AcadBlockRef
    {
        public string ConnectionType;
        public string NameGroup;
        public string View;

        /// <summary>
        /// Stays None when the type attribute matches neither the point value nor the line value,
        /// or when the start/end attribute matches none of the values handled for that type.
        /// </summary>
        public TypeOfConnection TypeOfConnection = TypeOfConnection.None;

        /// <summary>
        /// Point connections accept start, end or any; line connections accept only start or end,
        /// and also read their group name. View is read from the parent block, not from this one.
        /// </summary>
        public Connection(Transaction tr, ObjectId idBlocRef, AcadBlockRef parent) : base(tr, idBlocRef, parent)
        {
            Init(tr);
            ConnectionType = this.GetValueFromAttr(Constants.TagTypeOfConnection);
            View = parent.GetValueFromAttr(Constants.TagView);
            var view = this.GetValueFromAttr(Constants.TagType);
            var startOrEnd = this.GetValueFromAttr(Constants.TagTypePointOfLine);
            if (view == Constants.ValueForPointConnection)
            {
                if (startOrEnd == Constants.ValueForStart)
                {
                    this.TypeOfConnection = TypeOfConnection.StartPoint;
                }
                else if (startOrEnd == Constants.ValueForEnd)
                {
                    this.TypeOfConnection = TypeOfConnection.EndPoint;
                }
                else if (startOrEnd == Constants.ValueForAny)
                {
                    this.TypeOfConnection = TypeOfConnection.AnyPoint;

                }
            }
            else if (view == Constants.ValueForLineConnection)
            {
                if (startOrEnd == Constants.ValueForStart)
                {
                    this.TypeOfConnection = TypeOfConnection.StartOfLine;
                }
                else if (startOrEnd == Constants.ValueForEnd)
                {
                    this.TypeOfConnection = TypeOfConnection.EndOfLine;
                }
                NameGroup = this.GetValueFromAttr(Constants.TagConnectionGroup);
            }



        }

        /// <summary>
        /// Builds a connection from given values without reading any attributes.
        /// </summary>
        protected Connection(TypeOfConnection typeOfConnection, string nameGroup, AcadBlockRef parent) : base(parent)
        {
            this.TypeOfConnection = typeOfConnection;
            this.NameGroup = nameGroup;
        }

        public abstract Matrix3d GetChangeMatrix(Connection otherConnection);

        public abstract Matrix3d GetChangeMatrixOFCurrentPointPosition(Connection otherConnection);
        public abstract bool CanConection(Connection otherConnection);

        /// <summary>
        /// A pure translation from this connection's position to the point. Example: position
        /// (1,2,0) and point (4,6,0) give a displacement of (3,4,0).
        /// </summary>
        public Matrix3d GetChangeMatrix(Point3d point)
        {
            return Matrix3d.Displacement(GetPosition().GetVectorTo(point));
        }

        /// <summary>
        /// Two compatible connections count as joined when the relative matrix maps the origin to
        /// within Constants.MinDistance of itself and leaves the X axis pointing the same way, so
        /// only a near-zero offset with no turn of X passes.
        /// </summary>
        public bool IsConnected(Connection otherConnection)
        {
            if (this.CanConection(otherConnection))
            {
                var matrix = this.GetChangeMatrixOFCurrentPointPosition(otherConnection);

                var point = Point3d.Origin.TransformBy(matrix);
                var vector = Vector3d.XAxis.TransformBy(matrix);

                var lengthPointVector = point.GetAsVector().Length;
                if (lengthPointVector < Constants.MinDistance && vector.IsCodirectionalTo(Vector3d.XAxis)) return true;
            }
            return false;
        }
    }

    public static class ConnectionManager
    {

        /// <summary>
        /// Returns null for an empty list, or when even the closest point lies at maxDistance or
        /// further.
        /// </summary>
        public static Connection GetNearConnectionPoint(Point3d point, List<ConnectionPoint> connections, double maxDistance)
        {
            if (!connections.Any()) return null;
            var nearPoint = connections.OrderBy(conn => GetDistance(conn.GetPosition(), point)).FirstOrDefault();
            return GetDistance(nearPoint.GetPosition(), point) < maxDistance ? nearPoint : null;
        }

        public static double GetDistance(Point3d one, Point3d two)
        {
            return one.DistanceTo(two);
        }

        /// <summary>
        /// Uses the same selection as for points but ranks by GetDistanceToLine; it returns null
        /// for an empty list or when the nearest line is not strictly closer than maxDistance.
        /// </summary>
        public static Connection GetNearConnectionLine(Point3d point, List<ConnectionLine> otherConnectionLines, double maxDistance)
        {
            if (!otherConnectionLines.Any()) return null;
            var nearLine = otherConnectionLines.OrderBy(conn => GetDistanceToLine(point, conn)).FirstOrDefault();
            if (nearLine == null)
            {
                return null;
            }
            else if (GetDistanceToLine(point, nearLine) < maxDistance)
            {
                return nearLine;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the perpendicular distance when the projection falls between the end points,
        /// otherwise the distance to the closest point of the segment.
        /// </summary>
        public static double GetDistanceToLine(Point3d source, ConnectionLine connectionLine)
        {
            // Получаем координаты точек линии
            Point3d start = connectionLine.Start.GetPosition();
            Point3d end = connectionLine.End.GetPosition();

            Point3d projectionPoint = source.ProjectPointOntoOnLine(start, end);

            Point3d nearestPoint;
            // The Line from AcadLine is disposed after use; with extend false the closest point is
            // clamped to the segment, so beyond either end it is that end point.
            using (Line acadLine = connectionLine.AcadLine)
                nearestPoint = acadLine.GetClosestPointTo(source, extend: false);

            // Example: start (0,0,0), end (10,0,0) and source (5,3,0) give a projection inside the
            // segment, so the distance is 3; source (13,4,0) lies past the end, the nearest point
            // is (10,0,0), and the distance is 5.
            if (projectionPoint.IsPointBetwen(start, end))
            {
                return source.DistanceTo(projectionPoint);
            }
            else
            {
                return source.DistanceTo(nearestPoint);
            }
        }
    }
}
