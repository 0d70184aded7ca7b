/*
 * Collects grip positions for a block's connections. It locks the active document, opens a
 * transaction, builds and initializes the block with its connections, and adds one
 * ConnectionGripData per point connection and per line, points first.
 */
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Exception = System.Exception;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SoldeVan.Model.Connections;
using System;
using System.Collections.Generic;

namespace SoldeVan.Model
{
    internal static class ConnectionGripDataManager
    {
        internal static List<ConnectionGripData> GetGripsData(ObjectId idBlockRef)
        {
            List<ConnectionGripData> gripsData = new List<ConnectionGripData>();

            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            using (doc.LockDocument())
            {
                // The transaction is disposed without Commit, so it is rolled back; only reads
                // happen inside it.
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    AcadBlockWithConn connectionsContainer = AcadBlockWithConn.TryGetBlock(tr, idBlockRef, isInit: true);

                    foreach (ConnectionPoint point in connectionsContainer.PointConnections)
                    {
                        gripsData.Add(new ConnectionGripData(idBlockRef, point.GetPosition()));
                    }

                    foreach (ConnectionLine line in connectionsContainer.LinesConnection)
                    {
                        gripsData.Add(new ConnectionGripData(idBlockRef, line.GetPosition()));
                    }
                }
            }

            return gripsData;
        }
    }
}
