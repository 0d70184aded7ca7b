/*
 * Treats a start marker and an end marker as a linear connection and computes the transform that
 * snaps this line onto another parallel line. The constructor validates the markers and stores in
 * _matrix a frame at their midpoint, rotated to the start marker's X direction in block-local
 * coordinates. Both change-matrix methods combine GetRotation, which turns this line to face the
 * other, with GetDisplacement, which slides it along the other line. They differ only in the point
 * that is projected: the grip's current point, or this connection's own position. CanConection
 * accepts only a line at least as long as this one.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SoldeVan.Extension;
using SoldeVan.Test;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVan.Model.Connections
{
    public class ConnectionLine : Connection
    {
        /// <summary>
        /// The world transforms of these markers feed AcadLine, Direction, Length and the
        /// constructor's midpoint.
        /// </summary>
        public ConnectionPoint Start;
        public ConnectionPoint End;
        /// <summary>
        /// Builds a new Line from the two markers' world origins on every read.
        /// </summary>
        public Line AcadLine
        {
            get
            {
                var line = new Line();
                line.StartPoint = Point3d.Origin.TransformBy(Start.GetTotalTransform());
                line.EndPoint = Point3d.Origin.TransformBy(End.GetTotalTransform());
                return line;
            }
        }
        /// <summary>
        /// Maps the X axis through the end transform expressed in the start marker's frame. Vectors
        /// ignore translation, so only the relative rotation of the two markers enters the result.
        /// </summary>
        public Vector3d Direction
        {
            get
            {
                var startTrans = Start.GetTotalTransform();
                var endTrans = End.GetTotalTransform();
                var resultTrans = endTrans.PreMultiplyBy(startTrans.Inverse());
                return Vector3d.XAxis.TransformBy(resultTrans).GetNormal();
            }
        }
        /// <summary>
        /// The end marker's origin expressed in the start marker's frame, measured from that
        /// frame's origin.
        /// </summary>
        public double Length
        {
            get
            {
                var startTrans = Start.GetTotalTransform();
                var endTrans = End.GetTotalTransform();
                var resultTrans = endTrans.PreMultiplyBy(startTrans.Inverse());
                return Point3d.Origin.TransformBy(resultTrans).DistanceTo(Point3d.Origin);
            }
        }
        /// <summary>
        /// The list may hold other points. Only the first StartOfLine and the first EndOfLine
        /// entries are used.
        /// </summary>
        public ConnectionLine(string name, List<ConnectionPoint> connectionLines, AcadBlockRef parent) : base(TypeOfConnection.Line, name, parent)
        {
            Start = connectionLines.FirstOrDefault(x => x.TypeOfConnection == TypeOfConnection.StartOfLine);
            End = connectionLines.FirstOrDefault(x => x.TypeOfConnection == TypeOfConnection.EndOfLine);
            // Each failed check throws, so a constructed line always has both ends, shares one
            // connection type and exceeds Constants.MinDistance in length. Length reads both
            // markers, so its check must follow the null checks.
            if (Start == null)
            {
                throw new Exception("Не хвататет начала для создания линии");
            }
            if (End == null)
            {
                throw new Exception("Не хватает конца для создания линии");
            }
            if (Start.ConnectionType != End.ConnectionType)
            {
                throw new Exception("Не совпадают типы соединений у начало и конца линии");
            }
            if (Length <= Constants.MinDistance)
            {
                throw new Exception("Длина меньше минимально возможного");
            }
            ConnectionType = Start.ConnectionType;
            // The stored frame is in the parent block's coordinates: the world midpoint and the
            // start marker's X axis are both mapped back through the inverse block transform.
            var blockMatrix = parent.GetTotalTransform();
            var worldMiddlePoint = Point3dExtension.GetMildePoint(Start.GetPosition(), End.GetPosition());
            var localMiddlePoint = worldMiddlePoint.TransformBy(blockMatrix.Inverse());
            var startMatrix = Start.GetTotalTransform();
            var lineXVec = Vector3d.XAxis.TransformBy(startMatrix);
            var localVec = lineXVec.TransformBy(blockMatrix.Inverse());
            // GetAngleTo without a reference axis returns 0..pi whichever side the vector lies on.
            // A local direction at -90 degrees therefore first gives 90 and is changed to 2*pi -
            // 90 = 270 below.
            var rotateAngle = localVec.GetAngleTo(Vector3d.XAxis);
            var locRotateMatrix = Matrix3d.Rotation(rotateAngle, Vector3d.ZAxis, localMiddlePoint);
            var y = localVec.DotProduct(Vector3d.YAxis);
            // A Y component near zero keeps the unsigned angle, which covers directions along +X
            // (0) and -X (pi).
            if (Math.Abs(y) > Constants.MinValue)
            {
                if (y < 0)
                {
                    locRotateMatrix = Matrix3d.Rotation(2 * Math.PI - rotateAngle, Vector3d.ZAxis, localMiddlePoint);
                }
            }
            var locDisplace = Matrix3d.Displacement(localMiddlePoint.GetAsVector());
            // The result first moves the origin to the midpoint and then rotates about that
            // midpoint, so the frame's origin stays at the midpoint with its X axis along the
            // line.
            _matrix = locDisplace.PreMultiplyBy(locRotateMatrix);
        }
        /// <summary>
        /// The rotation is applied first and the displacement second. The displacement projects
        /// ConnectionGripOverrule.CurrentPoint, so that point must be set before the call.
        /// otherConnection must be a ConnectionLine.
        /// </summary>
        public override Matrix3d GetChangeMatrix(Connection otherConnection)
        {
            var otherConLine = otherConnection as ConnectionLine;
            return GetRotation(otherConLine).PreMultiplyBy(GetDisplacement(otherConLine, ConnectionGripOverrule.CurrentPoint));
        }
        /// <summary>
        /// Turns the other line's frame half a turn about its position so that the two X axes
        /// oppose. Returns the rotation about this connection's position that brings this X axis
        /// onto the reversed one.
        /// </summary>
        private Matrix3d GetRotation(ConnectionLine otherConnectionLine)
        {
            var otherMatrix = otherConnectionLine.GetTotalTransform();
            var halfTurn = Matrix3d.Rotation(Math.PI, Vector3d.ZAxis, otherConnectionLine.GetPosition());
            var facingMatrix = otherMatrix.PreMultiplyBy(halfTurn);
            var otherXVec = Vector3d.XAxis.TransformBy(facingMatrix);
            var thisXVec = Vector3d.XAxis.TransformBy(GetTotalTransform());
            // The angle is taken counterclockwise about Z, so a clockwise turn is one past pi.
            var angleBetwen = thisXVec.GetAngleTo(otherXVec, Vector3d.ZAxis);
            return Matrix3d.Rotation(angleBetwen, Vector3d.ZAxis, GetPosition());
        }
        /// <summary>
        /// Moves this connection's position onto the other line while keeping half of this length
        /// clear of both ends. If the projection of sourcePoint leaves more than half a length to
        /// each end, the target is the projection. Otherwise the target is half a length in from
        /// the nearer end. For example, with the other line on X from 0 to 10, this length 4 and
        /// the projection at 1, the target is (2,0,0).
        /// </summary>
        private Matrix3d GetDisplacement(ConnectionLine otherConnectionLine, Point3d sourcePoint)
        {
            var startOtherLineWorld = otherConnectionLine.Start.GetPosition();
            var endOtherLineWorld = otherConnectionLine.End.GetPosition();
            var thisDirection = this.Direction;
            var otherDirection = otherConnectionLine.Direction;
            var cosinus = thisDirection.DotProduct(otherDirection);
            if (Math.Abs(cosinus) - 1 > 0.0000000001)
            {
                throw new Exception("Линии не параллельны");
            }
            var projectOnOther = sourcePoint.ProjectPointOntoOnLine(startOtherLineWorld, endOtherLineWorld);
            if (projectOnOther.IsPointBetwen(startOtherLineWorld, endOtherLineWorld))
            {
                if (projectOnOther.DistanceTo(startOtherLineWorld) > Length / 2 && projectOnOther.DistanceTo(endOtherLineWorld) > Length / 2)
                {
                    Vector3d vectCurrentToProject = GetPosition().GetVectorTo(projectOnOther);
                    return Matrix3d.Displacement(vectCurrentToProject);
                }
            }
            Point3d pnt = Point3d.Origin;
            Vector3d vect = Vector3d.ZAxis;
            if (projectOnOther.DistanceTo(startOtherLineWorld) < projectOnOther.DistanceTo(endOtherLineWorld))
            {
                pnt = startOtherLineWorld;
                vect = startOtherLineWorld.GetVectorTo(endOtherLineWorld);
            }
            else
            {
                pnt = endOtherLineWorld;
                vect = endOtherLineWorld.GetVectorTo(startOtherLineWorld);
            }
            var pos = pnt.Add(vect.GetNormal() * Length / 2);
            var vectCurrentToPos = GetPosition().GetVectorTo(pos);
            return Matrix3d.Displacement(vectCurrentToPos);
        }

        /// <summary>
        /// Only a line can join a line, and only when this line is not longer than the other, so it
        /// can lie within it. Equal lengths are accepted.
        /// </summary>
        public override bool CanConection(Connection otherConnection)
        {
            if (otherConnection is ConnectionLine otherline)
            {
                if (Length > otherline.Length)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as GetChangeMatrix, but it projects this connection's own position, so it does not
        /// depend on ConnectionGripOverrule.CurrentPoint.
        /// </summary>
        public override Matrix3d GetChangeMatrixOFCurrentPointPosition(Connection otherConnection)
        {
            var otherConLine = otherConnection as ConnectionLine;
            return GetRotation(otherConLine).PreMultiplyBy(GetDisplacement(otherConLine, GetPosition()));
        }
    }
}
