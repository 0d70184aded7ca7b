/*
 * Provides a grip for a block reference. While the grip is dragged, it draws a square marker and
 * moves preview copies of the block's entities, which are shown as short-term transients. On
 * GripStart, InitDrawbles builds the AcadBlockWithConn wrapper and registers the previews. Move
 * calls then transform the previews, either by the displacement to the cursor or by the matrix
 * that aligns the block's main connection with another connection. GripEnd passes the accumulated
 * transform to BlockReferenceManager.SetNewPosition and removes the previews; GripAbort only
 * removes them. AcadBlock and Connection stay null until GripStart has run, so the Move methods
 * depend on that status arriving first.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using SoldeVan.AutocadManager;
using SoldeVan.Model;
using SoldeVan.Model.Connections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVan.Model
{
    class ConnectionGripData : GripData
    {
        /// <summary>
        /// Static, so every ConnectionGripData instance shares one preview list; InitDrawbles
        /// refills it only when it is empty, and DisposeDrawbles empties it.
        /// </summary>
        private static List<Entity> _drawbles = new List<Entity>();
        private ObjectId _idBockRef;

        public AcadBlockWithConn AcadBlock { get; private set; }

        public Connection Connection { get => AcadBlock.MainConnection; }

        public Guid Id = Guid.NewGuid();

        private Vector2d _baseRotation = Vector2d.XAxis;

        /// <summary>
        /// Set after a snap to a connection, so the next Move(Point3d) first applies the matrix
        /// from ReturnBaseMatrix before adding the cursor displacement.
        /// </summary>
        private bool _isNeedUpdate = false;


        /// <summary>
        /// Stores only the block id and grip point; the block wrapper is built later, in
        /// InitDrawbles.
        /// </summary>
        public ConnectionGripData(ObjectId idBlockRef, Point3d point3d)
        {
            _idBockRef = idBlockRef;
            GripPoint = point3d;
        }

        /// <summary>
        /// Draws a square in eye coordinates centred on the grip, with a half-side of gripSize
        /// pixels converted to model units. Example: gripSize 5 at 10 pixels per unit gives an
        /// offset of 0.5, so the corners sit at ±0.5 in X and Y.
        /// </summary>
        public override bool ViewportDraw(ViewportDraw vd, ObjectId entityId, DrawType type, Point3d? imageGripPoint, int gripSize)
        {
            var pixelsPerUnit = vd.Viewport.GetNumPixelsInUnitSquare(GripPoint);
            var collection = new Point3dCollection();
            var to = vd.Viewport.ModelToEyeTransform;
            var point = GripPoint.TransformBy(to);
            var pointOffset = gripSize / pixelsPerUnit.X;
            collection.Add(point.Add(new Vector3d(pointOffset, pointOffset, 0)));
            collection.Add(point.Add(new Vector3d(-pointOffset, pointOffset, 0)));
            collection.Add(point.Add(new Vector3d(-pointOffset, -pointOffset, 0)));
            collection.Add(point.Add(new Vector3d(pointOffset, -pointOffset, 0)));
            vd.Geometry.PolygonEye(collection);
            return true;
        }

        /// <summary>
        /// Dispatches on the runtime type, testing for a point first; a connection that is neither
        /// a point nor a line returns false and moves nothing.
        /// </summary>
        public bool MoveToConnection(Connection connection)
        {
            if (connection is ConnectionPoint)
            {
                return Move(connection as ConnectionPoint);
            }
            if (connection is ConnectionLine)
            {
                return Move(connection as ConnectionLine);
            }
            return false;
        }

        /// <summary>
        /// Succeeds only when the block's main connection is also a point, and reapplies the snap
        /// transform until the two positions compare equal.
        /// </summary>
        private bool Move(ConnectionPoint connectionPoint)
        {
            if (!(AcadBlock.MainConnection is ConnectionPoint))
            {
                return false;
            }

            while (connectionPoint.GetPosition() != AcadBlock.MainConnection.GetPosition())
            {
                Move((Connection)connectionPoint);
            }

            return true;
        }

        /// <summary>
        /// Requires the main connection to be a line, and applies the snap transform once.
        /// </summary>
        private bool Move(ConnectionLine connectionLine)
        {
            if (!(AcadBlock.MainConnection is ConnectionLine))
            {
                return false;
            }

            Move((Connection)connectionLine);
            return true;
        }
        /// <summary>
        /// Marks the previews as snapped, then transforms them by the matrix AcadBlock computes for
        /// aligning with the given connection.
        /// </summary>
        private void Move(Connection connection)
        {
            if (!_isNeedUpdate)
            {
                _isNeedUpdate = true;
            }

            var matrix = AcadBlock.GetChangeMatrix(connection);

            UpdateDrawbles(matrix);
        }

        /// <summary>
        /// Follows the cursor. After a snap, it first applies ReturnBaseMatrix to the previews,
        /// then applies the displacement AcadBlock gives for currentPoint.
        /// </summary>
        public void Move(Point3d currentPoint)
        {
            if (_isNeedUpdate)
            {
                _isNeedUpdate = false;
                Autodesk.AutoCAD.Geometry.Matrix3d matrixBase = AcadBlock.ReturnBaseMatrix();
                UpdateDrawbles(matrixBase);
            }

            var matrix = AcadBlock.GetChangeMatrix(currentPoint);

            UpdateDrawbles(matrix);
        }

        /// <summary>
        /// Transforms each preview in place and asks the transient manager to redraw it, so
        /// successive calls add their matrices together.
        /// </summary>
        private void UpdateDrawbles(Autodesk.AutoCAD.Geometry.Matrix3d matrix)
        {
            foreach (var entity in _drawbles)
            {
                entity.TransformBy(matrix);

                TransientManager.CurrentTransientManager.UpdateTransient(entity, new IntegerCollection());
            }
        }

        /// <summary>
        /// Removes the short-term transients, then disposes and clears the shared list so that the
        /// next GripStart fetches fresh entities.
        /// </summary>
        private void DisposeDrawbles()
        {
            TransientManager.CurrentTransientManager.EraseTransients(TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
            foreach (var entity in _drawbles)
            {
                entity.Dispose();
            }
            _drawbles.Clear();
        }

        /// <summary>
        /// Locks the active document and opens a transaction, builds the wrapper at the grip point,
        /// widens its size bound by Constants.MaxDistance, and registers every preview as a
        /// short-term transient.
        /// </summary>
        private void InitDrawbles()
        {
            Document document = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = document.LockDocument())
            {
                using (Transaction tr = document.Database.TransactionManager.StartTransaction())
                {
                    AcadBlock = AcadBlockWithConn.TryGetBlock(tr, _idBockRef, GripPoint);
                    AcadBlock.AddSizeBound(Constants.MaxDistance);
                    // A list that is already filled is reused rather than fetched again.
                    if (!_drawbles.Any())
                    {
                        _drawbles = BlockReferenceManager.GetDrawables(tr, _idBockRef);
                    }

                    foreach (var entity in _drawbles)
                    {
                        TransientManager.CurrentTransientManager.AddTransient(entity, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
                    }
                }
            }
        }

        /// <summary>
        /// Hands the accumulated transform from AcadBlock to BlockReferenceManager inside a new
        /// transaction, then removes the previews.
        /// </summary>
        private void SetNewPosition(ObjectId entityId)
        {
            Document document = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (Transaction tr = document.Database.TransactionManager.StartTransaction())
            {
                BlockReferenceManager.SetNewPosition(tr, entityId, AcadBlock.GetTotalTransform());
                DisposeDrawbles();
            }
        }

        /// <summary>
        /// Any status other than start, end or abort is ignored.
        /// </summary>
        public override void OnGripStatusChanged(ObjectId entityId, GripData.Status newStatus)
        {
            switch (newStatus)
            {
                case Status.GripStart:
                    InitDrawbles();
                    break;
                case Status.GripEnd:
                    SetNewPosition(entityId);
                    break;
                case Status.GripAbort:
                    DisposeDrawbles();
                    break;
            }
        }
    }
}
