/*
 * Stress-tests block insertion by copying one selected block reference 1000 times into model space
 * at random positions. It takes the first object of the user's selection and stops if that object
 * is not a block reference. Each copy is deep-cloned and moved inside one transaction, so all
 * copies are saved together by the single commit at the end.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace SoldeVan.Commands
{
    class TestCommand
    {
        [CommandMethod("TestInsertManyDynBl")]
        public static void TestInsertManyDynBl()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            var rnd = new Random();

            using (DocumentLock dLock = doc.LockDocument())
            {
                PromptEntityOptions peo = new PromptEntityOptions("\nВыберите детали для проверки: ");
                // The selection is made without options, and any object type can be picked.
                var res = ed.GetSelection();
                if (res.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("\nНичего не выбрано!");
                    return;
                }

                // Start a transaction
                using (Transaction acTrans = db.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl;
                    acBlkTbl = acTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                    // Open the Block table record Model space for write
                    BlockTableRecord acBlkTblRec;
                    acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                    OpenMode.ForWrite) as BlockTableRecord;

                    // An OK status means the selection is non-empty, so First cannot fail here;
                    // only this first object is checked and copied.
                    var brefId = res.Value.GetObjectIds().First();
                    if (!(acTrans.GetObject(brefId, OpenMode.ForRead) is BlockReference))
                    {
                        ed.WriteMessage("\nВыбранный объект не является блоком!");
                        return;
                    }
                    var brefIds = new ObjectIdCollection();
                    brefIds.Add(brefId);

                    for (int i = 0; i < 1000; i++)
                    {
                        var map = new IdMapping();
                        // Clones the reference into model space; the mapping records the id of the
                        // copy under the original's id.
                        db.DeepCloneObjects(brefIds, acBlkTblRec.Id, map, false);

                        var bref = acTrans.GetObject(map[brefId].Value, OpenMode.ForWrite) as BlockReference;

                        // Next(10000) gives integers from 0 to 9999, so copies fall inside a 10000
                        // by 10000 square with Z set to 0.
                        var point = new Point3d(rnd.Next(10000), rnd.Next(10000), 0);
                        // Moves the copy by the vector from its current position to the target.
                        // For example, a copy at (5,5,0) with target (100,200,0) is moved by
                        // (95,195,0) and ends up at (100,200,0).
                        bref.TransformBy(Matrix3d.Displacement(bref.Position.GetVectorTo(point)));
                    }

                    // Save the new objects to the database
                    acTrans.Commit();
                }
            }
        }
    }
}
