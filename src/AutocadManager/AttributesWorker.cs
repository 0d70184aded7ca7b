/*
 * Writes a text value into one named dynamic property of a block reference in the active drawing
 * and reports the outcome on the command line. The method locks the document and opens the
 * reference for write inside one transaction. It commits only after a successful assignment; every
 * other exit disposes the transaction uncommitted, so nothing is saved.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace SoldeVan.AutocadManager
{
    static class AttributesWorker
    {
        internal static void SetValueForAttributes(ObjectId blocReferenceId, string nameProp, string value)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;
            using (DocumentLock dLock = doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var obj = tr.GetObject(blocReferenceId, OpenMode.ForWrite);
                    // Returning here leaves the transaction uncommitted, which is harmless because
                    // nothing has been changed yet.
                    if (!(obj is BlockReference))
                        return; // Если объект не является ссылкой на блок, выходим
                    var blocref = (BlockReference)obj;
                    //получем набор Свойств блока обычного и динамического
                    DynamicBlockReferencePropertyCollection props = blocref.DynamicBlockReferencePropertyCollection;

                    foreach (DynamicBlockReferenceProperty entry in props)
                    {
                        // CompareTo is culture-sensitive and case-sensitive, so the name must
                        // match exactly apart from culture rules.
                        if (entry.PropertyName.CompareTo(nameProp) == 0)
                        {
                            try
                            {
                                // The assignment throws when the property rejects the value, for
                                // example because it is read-only or expects another type; the
                                // catch then reports the failure.
                                entry.Value = value;
                                ed.WriteMessage("\nДля атрибута " + nameProp +
                                                " элемента " + blocref.Name +
                                                " установлено значение " + value);
                                // Commit sits inside the try, so a failed assignment is never
                                // committed.
                                tr.Commit();
                            }
                            catch
                            {
                                ed.WriteMessage("\nДля атрибута " + nameProp +
                                                " элемента " + blocref.Name +
                                                " невозможно задать значение " + value);
                            }
                            // Returns after the first matching property whether or not the
                            // assignment succeeded, so later properties with the same name are
                            // never set.
                            return; // Если нашли атрибут, выходим из цикла
                        }
                    }
                    // Если не нашли атрибут, сообщаем об этом
                    ed.WriteMessage("\nДля элемента " + blocref.Name +
                                    " не найден атрибут " + nameProp);
                }
            }
        }
    }
}
