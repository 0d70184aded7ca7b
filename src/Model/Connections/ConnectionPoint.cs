/*
 * A point connection that snaps onto another point connection. The other's frame is turned half a
 * turn about its position so the two face each other. GetMatrix3D then builds the rotation and the
 * move that bring this point onto it. Both change-matrix methods return the same matrix.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;

namespace SoldeVan.Model.Connections
{
    public class ConnectionPoint : Connection
    {
        public ConnectionPoint(Transaction tr, ObjectId idBlockRef, AcadBlockRef parent) : base(tr, idBlockRef, parent)
        {
        }

        /// <summary>
        /// Only another point qualifies, so lines are refused.
        /// </summary>
        public override bool CanConection(Connection otherConnection)
        {
            if (otherConnection is ConnectionPoint)
                return true;
            return false;
        }

        public override Matrix3d GetChangeMatrix(Connection otherConnection)
        {
            var otherMatrix = otherConnection.GetTotalTransform();
            var rotMatrix = Matrix3d.Rotation(Math.PI, Vector3d.ZAxis, otherConnection.GetPosition());
            var resultMatrix = otherMatrix.PreMultiplyBy(rotMatrix);
            return GetMatrix3D(resultMatrix);
        }

        public override Matrix3d GetChangeMatrixOFCurrentPointPosition(Connection otherConnection)
        {
            return GetChangeMatrix(otherConnection);
        }
        /// <summary>
        /// Rotates about this point so the X axes line up, then moves this point onto the other's
        /// origin; the angle is taken counterclockwise about Z, so a clockwise turn is one past pi.
        /// </summary>
        private Matrix3d GetMatrix3D(Matrix3d otherMatrix3d)
        {
            var vector = Vector3d.XAxis.TransformBy(otherMatrix3d);
            var thisVector = Vector3d.XAxis.TransformBy(GetTotalTransform());
            double angle = thisVector.GetAngleTo(vector, Vector3d.ZAxis);
            var matrixRotIn = Matrix3d.Rotation(angle, Vector3d.ZAxis, GetPosition());
            var pointTrans = Point3d.Origin.TransformBy(otherMatrix3d);
            var vectCurrentOther = GetPosition().GetVectorTo(pointTrans);
            var matrixDis = Matrix3d.Displacement(vectCurrentOther);
            // The rotation comes first and turns about this point's own position, which stays
            // fixed. The displacement computed from the unrotated position therefore still lands
            // exactly on the target.
            return matrixRotIn.PreMultiplyBy(matrixDis);
        }
    }
}
