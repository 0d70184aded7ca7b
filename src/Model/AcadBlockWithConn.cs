/*
 * Extends the cached block with its connection points, found among nested dynamic blocks whose
 * definition name contains "ConnectionPoint". Init sorts them: point-type ones go to
 * PointConnections, and line-end ones are grouped by NameGroup into ConnectionLine objects.
 * TryGetBlock builds an instance and can initialize it; one overload also picks as MainConnection
 * the connection nearest a given point. GetChangeMatrix then moves that main connection onto a
 * target and shifts the cached placement to match. ReturnBaseMatrix gives the transform back to
 * the placement read at Init.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SoldeVan.AutocadManager;
using SoldeVan.Model.Connections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;

namespace SoldeVan.Model
{
    public class AcadBlockWithConn : AcadBlockRef
    {
        public List<ConnectionPoint> PointConnections = new List<ConnectionPoint>();

        public List<ConnectionLine> LinesConnection = new List<ConnectionLine>();

        /// <summary>
        /// Builds a new list on each get, points first and lines after, so adding to it doesn't
        /// change the block.
        /// </summary>
        public List<Connection> AllConnections
        {
            get
            {
                List<Connection> connections= new List<Connection>();

                connections.AddRange(PointConnections);
                connections.AddRange(LinesConnection);

                return connections;
            }
        }

        /// <summary>
        /// Null until the point overload of TryGetBlock sets it, and stays null if the block has no
        /// connections.
        /// </summary>
        public Connection MainConnection;

        /// <summary>
        /// Throws when MainConnection is a point or null.
        /// </summary>
        public ConnectionLine MainConnectionAsLine
        {
            get
            {
                if (MainConnection is ConnectionLine conn)
                    return conn;

                throw new Exception("Главная точка не является линией");
            }
        }

        /// <summary>
        /// Passes a null parent, so the block's transform is also its total transform.
        /// </summary>
        private AcadBlockWithConn(Transaction tr, ObjectId id) : base(tr, id, null)
        {
            
        }

        /// <summary>
        /// The transform read at Init; unlike _matrix, it doesn't change afterwards.
        /// </summary>
        private Matrix3d _baseMatrix;

        /// <summary>
        /// Never read or written.
        /// </summary>
        private bool _isNeedRemoveMatrix;

        public override void Init(Transaction tr)
        {
            if (IsInit)
                return;

            base.Init(tr);
     
            if (tr.GetObject(Id, OpenMode.ForRead) is BlockReference blockRef)
            {
                // Read in the same pass as base.Init's _matrix, so the two start equal, and
                // ReturnBaseMatrix gives the identity before any move.
                _baseMatrix = blockRef.BlockTransform;
            }

            List<ObjectId> insertBlocks = BlockReferenceManager.GetInputDynamicBlock(tr, Id);

            List<ConnectionPoint> connectionPoints = new List<ConnectionPoint>();
            foreach (ObjectId item in insertBlocks)
            {
                BlockReference blocksRef = tr.GetObject(item, OpenMode.ForRead) as BlockReference;

                // DynamicBlockTableRecord resolves to the dynamic definition, so anonymous copies
                // created by changed dynamic properties still match by the definition name.
                BlockTableRecord btr = tr.GetObject(blocksRef.DynamicBlockTableRecord, OpenMode.ForRead) as BlockTableRecord;

                if (btr != null && btr.Name.Contains("ConnectionPoint"))
                {
                    connectionPoints.Add(new ConnectionPoint(tr,item, this));
                }
            }

            // Point types other than the five checked here and below fall into neither list and
            // are dropped.
            PointConnections = connectionPoints
                .Where(x => x.TypeOfConnection == TypeOfConnection.StartPoint || x.TypeOfConnection == TypeOfConnection.EndPoint || x.TypeOfConnection == TypeOfConnection.AnyPoint)
                .ToList();

            var groups = connectionPoints
                .Where(x => x.TypeOfConnection == TypeOfConnection.StartOfLine || x.TypeOfConnection == TypeOfConnection.EndOfLine)
                .GroupBy(x => x.NameGroup)
                .ToList();

            foreach (var group in groups)
            {
                string nameGroup = group.Key;

                List<ConnectionPoint> points = new List<ConnectionPoint>();
                foreach (ConnectionPoint connPoint in group)
                {
                    points.Add(connPoint);
                }

                // When a group can't form a line the ConnectionLine constructor throws and the
                // group is dropped without notice, so a block can end up with fewer lines than
                // groups.
                try
                {
                    ConnectionLine line = new ConnectionLine(nameGroup, points, this);
                    LinesConnection.Add(line);

                }
                catch (Exception)
                {
                }
            }

            return;
        }

        /// <summary>
        /// Builds, initializes and picks the connection nearest the point; a block with no
        /// connections leaves MainConnection null. An id that is not a block reference gives null.
        /// </summary>
        public static AcadBlockWithConn TryGetBlock(Transaction tr, ObjectId idBlockRef, Point3d point)
        {
            if (!(tr.GetObject(idBlockRef, OpenMode.ForRead) is BlockReference))
                return null;

            AcadBlockWithConn blockConnection = new AcadBlockWithConn(tr, idBlockRef);

            blockConnection.Init(tr);

            blockConnection.SetMainConnection(point);

            return blockConnection;
        }

        /// <summary>
        /// Without isInit the connection lists stay empty and _matrix isn't read, so Init must run
        /// before connections or transforms are used.
        /// </summary>
        public static AcadBlockWithConn TryGetBlock(Transaction tr, ObjectId idBlockRef, bool isInit = false)
        {
            if (!(tr.GetObject(idBlockRef, OpenMode.ForRead) is BlockReference))
                return null;

            AcadBlockWithConn acadBlockWithConn = new AcadBlockWithConn(tr, idBlockRef);

            if (isInit)
                acadBlockWithConn.Init(tr);

            return acadBlockWithConn;
        }

 

        /// <summary>
        /// Ranks by the distance from each connection's position to the point. OrderBy is stable,
        /// so on a tie a point connection wins over a line.
        /// </summary>
        private void SetMainConnection(Point3d point)
        {
            MainConnection = AllConnections.OrderBy(x => x.GetPosition().GetVectorTo(point).Length)
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets the transform that moves MainConnection onto newConnection and also applies it to
        /// this block's cached matrix and bounds. When either connection is null it returns the
        /// identity and changes nothing.
        /// </summary>
        public Matrix3d GetChangeMatrix(Connection newConnection)
        {
            if (MainConnection == null || newConnection == null)
                return Matrix3d.Identity;

            Matrix3d matr = MainConnection.GetChangeMatrix(newConnection);

            ChangePosition(matr);

            return matr;
        }

        /// <summary>
        /// Returns base × inverse(current), the transform that undoes every move since Init.
        /// Example: a base at the origin and a move to (5,0,0) give a translation of (-5,0,0).
        /// Bound3d is left as it was.
        /// </summary>
        public Matrix3d ReturnBaseMatrix()
        {
            Matrix3d matr = _matrix.Inverse().PreMultiplyBy(_baseMatrix);

            _matrix = _baseMatrix;

            return matr;
        }

        /// <summary>
        /// Like the Connection overload but targets a bare point; it returns the identity and
        /// changes nothing when there is no main connection.
        /// </summary>
        public Matrix3d GetChangeMatrix(Point3d newPoint)
        {
            if (MainConnection == null)
                return Matrix3d.Identity;

            Matrix3d matr = MainConnection.GetChangeMatrix(newPoint);

            ChangePosition(matr);

            return matr;
        }
    }
}
