/*
 * Restyles every block definition used by block references in model space and then refreshes those
 * references. Each definition is visited once, and inside it curves get lineweight ByBlock and
 * single-line texts get the GostCommon style when that style exists. Both reference queries are
 * deferred, so objects are opened only when the loops enumerate them. Everything runs in one
 * open-close transaction that commits at the end.
 */
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;

namespace SoldeVan.Commands
{
    public class SYNONIXReplaceCommand
    {
        [CommandMethod("SYNONIXReplaceCommand")]
        public void Replace()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (var tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                // Находим все динамические блоки в чертеже
                BlockTableRecord btr = tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead) as BlockTableRecord;
                // The comparison is an exact class match, so subclasses of BlockReference are not
                // selected.
                RXClass brclass = RXObject.GetClass(typeof(BlockReference));
                // This query is deferred: each reference is opened for write, even on locked
                // layers, only when the loop at the end enumerates it, after the definitions have
                // been changed.
                var dynBlocks =
                    (from id in btr.Cast<ObjectId>().Where(id => id.ObjectClass == brclass)
                     select tr.GetObject(id, OpenMode.ForWrite, false, true) as BlockReference);
                // Группируем определения динамических блоков по имени
                var dynBlockDefs = btr.Cast<ObjectId>()
                    .Where(id => id.ObjectClass == brclass)
                    .Select(id => tr.GetObject(id, OpenMode.ForRead) as BlockReference)
                    .Select(br => tr.GetObject(br.DynamicBlockTableRecord, OpenMode.ForWrite) as BlockTableRecord)
                    .GroupBy(brt => brt.Name);

                // Получить ID стиля текста GostCommon
                TextStyleTable textStyleTable = tr.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;
                // Stays Null when no style named GostCommon exists, and then text styles are left
                // unchanged.
                ObjectId gostCommonStyleId = ObjectId.Null;
                foreach (ObjectId styleId in textStyleTable)
                {
                    TextStyleTableRecord styleRecord = tr.GetObject(styleId, OpenMode.ForRead) as TextStyleTableRecord;
                    if (styleRecord.Name == "GostCommon")
                    {
                        gostCommonStyleId = styleRecord.Id;
                        break;
                    }
                }

                foreach (var dynBlockDefGroup in dynBlockDefs)
                {
                   // Every item in a group is the same definition, so the first one is enough.
                   var dynBlockDef = dynBlockDefGroup.First();
                    // Enumerating a BlockTableRecord yields the ids of the entities it contains.
                    foreach (ObjectId id in dynBlockDef)
                    {
                        Entity ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                        if (ent == null) continue; // Если объект не является сущностью, пропускаем его
                        Curve curve = ent as Curve;
                        if (curve != null)
                        {
                            // Меняем вес линии для объекта Curve
                            curve.LineWeight = LineWeight.ByBlock;
                        }
                        // AttributeDefinition derives from DBText, so attribute definitions are
                        // restyled as well; MText is not touched.
                        DBText text = ent as DBText;
                        if (text != null)
                        {
                            if (gostCommonStyleId != ObjectId.Null)
                            {
                                text.TextStyleId = gostCommonStyleId;
                            }
                        }
                    }
                    // Regenerates the anonymous blocks that dynamic references display; any
                    // exception is swallowed so one definition cannot stop the others.
                    try
                    {
                        dynBlockDef.UpdateAnonymousBlocks();
                    }
                    catch
                    {
                    }
                }
                foreach (var br in dynBlocks)
                {
                    // Flags each reference as graphically changed so the edited definitions show
                    // up on it.
                    br.RecordGraphicsModified(true);
                }

                tr.Commit();
            }
        }
    }
}
