/*
 * Adds connection grips to block references. While such a grip is dragged, it is moved onto a
 * nearby connection of a partner type, or else follows the cursor. StartIfNotStarted registers one
 * shared instance for BlockReference and turns overruling on; Stop unregisters it, so the next
 * start creates a new one. GetGripPoints appends the grips from ConnectionGripDataManager to the
 * block's own grips. MoveGripPointsAt handles the connection grips itself and passes the rest to
 * the base class. The drag point is stored in the static CurrentPoint, which the model-space
 * search then measures from.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using SoldeVan.Extension;
using SoldeVan.Model;
using SoldeVan.Model.Connections;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVan.Test
{
    /// <summary>
    /// Grip overrule of block references: adds a grip at each connection of a block and, while one
    /// of them is dragged, snaps the block to the nearest paired connection of a nearby block.
    /// </summary>
    public class ConnectionGripOverrule : GripOverrule
    {
        private static ConnectionGripOverrule _instance;

        /// <summary>
        /// Where the dragged connection grip is now: its start point plus the drag offset.
        /// </summary>
        public static Point3d CurrentPoint;

        public static void StartIfNotStarted()
        {
            if (_instance == null)
            {
                _instance = new ConnectionGripOverrule();
                AddOverrule(RXObject.GetClass(typeof(BlockReference)), _instance, false);
            }

            // This runs on every call, so overruling is on afterwards even when the instance was
            // already registered.
            Overruling = true;
        }

        public static void Stop()
        {
            // With no registered instance there is nothing to remove. Stop never changes the
            // global Overruling flag.
            if (_instance == null)
                return;

            RemoveOverrule(RXObject.GetClass(typeof(BlockReference)), _instance);
            _instance = null;
        }

        public override void GetGripPoints(Entity entity, GripDataCollection grips, double curViewUnitSize, int gripSize, Vector3d curViewDir, GetGripPointsFlags bitFlags)
        {
            // The base grips come first, so the block keeps its usual grips and the connection
            // grips are added after them.
            base.GetGripPoints(entity, grips, curViewUnitSize, gripSize, curViewDir, bitFlags);

            grips.AddRange(ConnectionGripDataManager.GetGripsData(entity.ObjectId));
        }

        public override void MoveGripPointsAt(Entity entity, GripDataCollection grips, Vector3d offset, MoveGripPointsFlags bitFlags)
        {
            // Grips that are not connection grips are collected here and moved by the base class
            // in one call with the same offset. Connection grips are never passed to the base
            // class.
            GripDataCollection otherGrips = new GripDataCollection();

            foreach (GripData grip in grips)
            {
                if (!(grip is ConnectionGripData connectionGrip))
                {
                    otherGrips.Add(grip);
                    continue;
                }

                // This must be set before GetNearConnection, which reads CurrentPoint. For
                // example, a grip at (10,0,0) dragged by (2,3,0) gives (12,3,0).
                CurrentPoint = connectionGrip.GripPoint + offset;

                Connection nearConnection = GetNearConnection(entity.ObjectId, connectionGrip);

                // A partner connection, when one is found, takes precedence over the cursor: the
                // grip snaps to it instead of following the drag.
                if (nearConnection != null)
                    connectionGrip.MoveToConnection(nearConnection);
                else
                    connectionGrip.Move(CurrentPoint);
            }

            // The base class is called only when at least one other grip was passed in, so a drag
            // of connection grips alone never reaches the default handling.
            if (otherGrips.Any())
                base.MoveGripPointsAt(entity, otherGrips, offset, bitFlags);
        }

        /// <summary>
        /// The nearest connection of the grip's kind, of a partner type in ConnectionPairs.json, on
        /// another block of model space whose bounds meet the dragged block's.
        /// </summary>
        private static Connection GetNearConnection(ObjectId draggedId, ConnectionGripData connectionGrip)
        {
            Connection mainConnection = connectionGrip.Connection;
            // A grip without a connection cannot snap, so the caller moves it to CurrentPoint.
            if (mainConnection == null)
                return null;

            // Only connections whose type is in this list of partners for the grip's own type are
            // candidates.
            List<string> partnerTypes = PairsManager.GetInstance().GetConnectionTypes(mainConnection.ConnectionType);

            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord modelSpace = tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(doc.Database), OpenMode.ForRead) as BlockTableRecord;

                // Every model space entry other than the dragged block is tried. Entries where
                // TryGetBlock gives null are dropped, as are blocks whose bounds do not meet the
                // dragged block's bounds on the Z plane.
                List<AcadBlockWithConn> nearBlocks = modelSpace.Cast<ObjectId>()
                    .Where(id => id != draggedId)
                    .Select(id => AcadBlockWithConn.TryGetBlock(tr, id, isInit: true))
                    .Where(block => block != null && Extents3dExtension.IsIntersectOnZPlane(block.Bound3d, connectionGrip.AcadBlock.Bound3d))
                    .ToList();

                // The grip's kind picks the candidates: a ConnectionPoint is matched against
                // partner points, and any other connection against partner lines.
                if (mainConnection is ConnectionPoint)
                {
                    List<ConnectionPoint> points = nearBlocks.SelectMany(block => block.PointConnections)
                        .Where(point => partnerTypes.Contains(point.ConnectionType))
                        .ToList();
                    return ConnectionManager.GetNearConnectionPoint(CurrentPoint, points, Constants.MaxDistance);
                }

                List<ConnectionLine> lines = nearBlocks.SelectMany(block => block.LinesConnection)
                    .Where(line => partnerTypes.Contains(line.ConnectionType))
                    .ToList();
                return ConnectionManager.GetNearConnectionLine(CurrentPoint, lines, Constants.MaxDistance);
            }
        }
    }
}
