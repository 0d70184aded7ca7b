/*
 * Builds a specification for the selected block references, made up of each block, its cover and
 * the cover fastener, and the fasteners for every joined connection pair. All blocks are loaded in
 * one transaction under a document lock. If any block fails IsRightLengthOfBusbar, an exception
 * stops generation after covers are gathered but before any block row is added. The static
 * _pairConnection list is reset on each call and records the pairs whose fasteners were already
 * added, so a recorded pair is not counted again.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SoldeVan.Extension;
using SoldeVan.Model;
using SoldeVan.Model.Connections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVan.Model
{
    internal static class SpecManager
    {
        private static List<PairConnection> _pairConnection = new List<PairConnection>();
        internal static SpecData GetSpecData(List<ObjectId> ids)
        {
            var specData = new SpecData();
            _pairConnection = new List<PairConnection>();

            Document document = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (document.LockDocument())
            using (Transaction tr = document.Database.TransactionManager.StartTransaction())
            {
                List<AcadBlockWithConn> acadBlocks = new List<AcadBlockWithConn>();
                foreach (var id in ids)
                {
                    var acadBlock = AcadBlockWithConn.TryGetBlock(tr, id, false);
                    acadBlock.Init(tr);
                    acadBlocks.Add(acadBlock);
                    if (acadBlock.IsExistCover())
                    {
                        var coverPair = CoverManager.GetInstance().GetCover(acadBlock.GetValueFromAttr("Артикул"));
                        // A missing cover, or one with an empty code, skips both the cover row and
                        // its fastener row; the block itself was already added to acadBlocks.
                        if (coverPair == null|| string.IsNullOrEmpty(coverPair.VendorCode)) continue;
                        specData.AddRow(new SpecRow(coverPair));
                        specData.AddRow(new SpecRow(ConnectingFastener.CoverConnectionFastener));
                    }
                }

                // Checked only after every block has loaded, so a single element that fails the
                // check aborts the whole specification and asks the user to split it and run
                // again.
                var hasLotkitMore3m = acadBlocks.Any(x => !x.IsRightLengthOfBusbar());

                if (hasLotkitMore3m)
                {

                    throw new Exception("В числе выбранных элементов для специифкации есть лотки длинной больше 3 метров.\nПеред создание спецификации используйте инструмент \"Разделить по 3 метра\", затем повторно запустите создание специцификации.");
                }

                var pairManager = PairsManager.GetInstance();

                // Every connection of each block is compared with every connection of every other
                // block, so the cost grows with the square of the connection count. Fasteners are
                // added only when IsConnected holds, PairsManager returns a pair, and the pair was
                // not recorded before.
                foreach (var acadBlockWithConn in acadBlocks)
                {
                    specData.AddRow(new SpecRow(acadBlockWithConn));
                    foreach (var firstConnection in acadBlockWithConn.AllConnections)
                    {
                        foreach (var secondAcadBlockWithConn in acadBlocks)
                        {
                            if (acadBlockWithConn == secondAcadBlockWithConn) continue;

                            foreach (var secondConnection in secondAcadBlockWithConn.AllConnections)
                            {
                                if (firstConnection.IsConnected(secondConnection))
                                {
                                    var connectPair = pairManager.GetConnectingPair(firstConnection, secondConnection);
                                    if (connectPair != null)
                                    {
                                        if (!IsCheckBefore(firstConnection, secondConnection))
                                        {
                                            AddConnectingFasteners(specData, connectPair.ConnectingFasteners);
                                            AddToCheckConnection(firstConnection, secondConnection);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }

            return specData;
        }

        /// <summary>
        /// Scans every recorded pair using PairConnection.Equals.
        /// </summary>
        private static bool IsCheckBefore(Connection firstConnection, Connection secondConnection)
        {
            var pair = new PairConnection(firstConnection, secondConnection);
            return _pairConnection.Any(x => x.Equals(pair));
        }

        private static void AddToCheckConnection(Connection firstConnection, Connection secondConnection)
        {
            _pairConnection.Add(new PairConnection(firstConnection, secondConnection));
        }

        private static void AddConnectingFasteners(SpecData specData, List<ConnectingFastener> fasteners)
        {
            foreach (var fastener in fasteners)
            {
                specData.AddRow(new SpecRow(fastener));
            }
        }
    }

}
