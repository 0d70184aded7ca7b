/*
 * Marks which of the given entities are connected blocks with a known pairing. Each block
 * reference is initialized and reset to ByLayer colour. Then every connection of each block is
 * compared with every connection of every other block. When two connections report IsConnected and
 * PairsManager finds a matching ConnectingPair, both blocks are marked, and any block left
 * unmarked is coloured ACI 240.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using SoldeVan.Model.Connections;
using System.Collections.Generic;

namespace SoldeVan.Model
{
    internal class CheckerManager
    {
        /// <summary>
        /// Rebuilt on each Check call and keyed by the wrapper instance.
        /// </summary>
        private static Dictionary<AcadBlockWithConn, bool> _isBlockConnected;

        internal static void Check(Transaction tr, List<ObjectId> objectIds)
        {
            _isBlockConnected = new Dictionary<AcadBlockWithConn, bool>();

            Color color = Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByLayer, 0);

            List<AcadBlockWithConn> controllList = new List<AcadBlockWithConn>();

            foreach (ObjectId item in objectIds)
            {
                AcadBlockWithConn acadBlockConn = AcadBlockWithConn.TryGetBlock(tr, item, isInit: true);

                if (acadBlockConn != null)
                {
                    acadBlockConn.SetColor(tr, color);

                    controllList.Add(acadBlockConn);
                }
            }

            foreach (AcadBlockWithConn acadBlockConn in controllList)
            {
                _isBlockConnected.Add(acadBlockConn, false);
            }

            // GetInstance throws when the pairs file is missing; by then the blocks have already
            // been recoloured to ByLayer in the open transaction.
            PairsManager pairsManager = PairsManager.GetInstance();

            // Each ordered pair of blocks is visited, so both orders of a connection pair are
            // looked up. The cost grows with the square of the block count times the square of the
            // connection count.
            foreach (AcadBlockWithConn acadBlockConnFirst in controllList)
            {
                foreach(Connection mainConnection in acadBlockConnFirst.AllConnections)
                {
                    foreach (AcadBlockWithConn acadBlockConnSecond in controllList)
                    {
                        // Skipping the same instance keeps a block's connections from being
                        // compared with its own.
                        if(ReferenceEquals(acadBlockConnFirst, acadBlockConnSecond))
                            continue;

                        foreach(Connection secondConnection in acadBlockConnSecond.AllConnections)
                        {
                            if(mainConnection.IsConnected(secondConnection))
                            { 
                                ConnectingPair connectingPair = pairsManager.GetConnectingPair(mainConnection, secondConnection);

                                if (connectingPair != null)
                                {
                                    _isBlockConnected[acadBlockConnFirst] = true;
                                    _isBlockConnected[acadBlockConnSecond] = true;
                                }
                            }
                        }
                    }
                }
            }

            Color colorFail = Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, 240);

            // A lone block, or one with no matched pair, stays false and gets the fail colour.
            foreach(var pair in _isBlockConnected)
            {
                if(!pair.Value)
                    pair.Key.SetColor( tr, colorFail);
            }
        }
    }
}
