/*
 * Reads the contents of AutoCAD block references and edits their placement and dynamic properties,
 * all through a transaction the caller supplies. The read methods open the reference, go to its
 * definition record, and filter what they find there. GetDrawables builds on GetVisibleElements
 * and calls itself on nested references to gather world-placed copies of the geometry. The write
 * methods open objects for write in the same transaction. SetNewPosition commits that transaction
 * itself; the other methods leave committing to the caller.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace SoldeVan.AutocadManager
{
    static class BlockReferenceManager
    {
        /// <summary>
        /// Получить список элементов шкафа
        /// </summary>
        public static List<ObjectId> GetVisibleElements(Transaction tr, ObjectId id)
        {
            List<ObjectId> idEntitys = new List<ObjectId>();
            // Any id that isn't a block reference gives an empty list, not an error. The same
            // holds if the reference's definition can't be opened as a record.
            if (!(tr.GetObject(id, OpenMode.ForRead) is BlockReference block)) return idEntitys;

            if (!(tr.GetObject(block.BlockTableRecord, OpenMode.ForRead) is BlockTableRecord blockTableRecord))
                return idEntitys;

            // цикл по всем элементам внутри блока
            foreach (var idEnt in blockTableRecord)
            {
                if (!(tr.GetObject(idEnt, OpenMode.ForRead) is Entity entity)) continue;

                // Visibility is read from the entity inside the definition. The state of the
                // reference itself is not checked.
                if (!entity.Visible) continue;
                idEntitys.Add(entity.Id);
            }

            return idEntitys;
        }

        /// <summary>
        /// Получить список динамических блоков шкафа
        /// </summary>
        public static List<ObjectId> GetInputDynamicBlock(Transaction tr, ObjectId id)
        {
            List<ObjectId> idEntitys = new List<ObjectId>();
            if (!(tr.GetObject(id, OpenMode.ForRead) is BlockReference block)) return idEntitys;

            if (!(tr.GetObject(block.BlockTableRecord, OpenMode.ForRead) is BlockTableRecord blockTableRecord))
                return idEntitys;

            // цикл по всем элементам внутри блока
            foreach (var idEnt in blockTableRecord)
            {
                // Only direct children are scanned. Plain entities are skipped, and nested blocks
                // inside these children are not searched.
                if (!(tr.GetObject(idEnt, OpenMode.ForRead) is BlockReference blockRef)) continue;

                if (!blockRef.Visible) continue;
                if (!blockRef.IsDynamicBlock) continue;

                idEntitys.Add(idEnt);
            }

            return idEntitys;
        }


        /// <summary>
        /// Получить все атрибуты входящие в состав блока
        /// </summary>
        public static List<AttributeReference> GetAttributeReference(Transaction tr, ObjectId idBlockRef)
        {
            var res = new List<AttributeReference>();

            if (!(tr.GetObject(idBlockRef, OpenMode.ForRead) is BlockReference br))
                return res;

            var ac = br.AttributeCollection;

            foreach (object arId in ac)
            {
                // Enumerating the attribute collection yields boxed ObjectIds, so the pattern
                // match both unboxes the id and skips any other item.
                if (!(arId is ObjectId objId)) continue;
                var dbObj = tr.GetObject(objId, OpenMode.ForRead);
                if (dbObj is AttributeReference atRef)
                {
                    res.Add(atRef);
                }
            }

            return res;
        }


        /// <summary>
        /// Получить все свойства входящие в состав блока
        /// </summary>
        public static List<DynamicBlockReferenceProperty> GetProprties(Transaction tr, ObjectId idBlockRef)
        {
            var res = new List<DynamicBlockReferenceProperty>();

            if (!(tr.GetObject(idBlockRef, OpenMode.ForRead) is BlockReference br))
                return res;

            var pc = br.DynamicBlockReferencePropertyCollection;


            // The collection is copied into a list so callers can filter it with LINQ or index it.
            // Setting Value on these items still writes to the reference, so it must be open for
            // write.
            foreach (DynamicBlockReferenceProperty item in pc)
            {
                res.Add(item);
            }

            return res;
        }


        /// <summary>
        /// Получить список Drawable за исключением атрибутов
        /// </summary>
        public static List<Entity> GetDrawables(Transaction tr, ObjectId idBlockRef)
        {
            var res = new List<Entity>();
            // Получаем список id всех вложенных примитивов
            var visibleElementIds = GetVisibleElements(tr, idBlockRef);

            // Меняем на локальные координаты с учетом смещения блока
            var block = tr.GetObject(idBlockRef, OpenMode.ForRead) as BlockReference;
            // The outer reference's transform is applied to every gathered entity. This maps
            // definition coordinates to the space that holds the reference.
            var matrix = block.BlockTransform;

            foreach (ObjectId itemId in visibleElementIds)
            {
                if (!(tr.GetObject(itemId, OpenMode.ForRead) is Entity ent)) continue;

                if (ent is AttributeDefinition) continue;

                //Если у нас вложенный блок, добавляем еще один уровень иерархии
                if (ent is BlockReference)
                {
                    // The recursive call has already applied the nested reference's own transform.
                    // Applying the outer matrix after it gives outer times inner, so two levels of
                    // nesting are placed correctly.
                    List<Entity> drawablesFromInnerBlock = GetDrawables(tr, itemId);
                    foreach (Entity itemFromInner in drawablesFromInnerBlock)
                    {
                        itemFromInner.TransformBy(matrix);
                    }

                    res.AddRange(drawablesFromInnerBlock);
                }
                else
                {
                    // Cloning leaves the definition's entity, opened for read, unchanged while the
                    // copy is moved.
                    var newEnt = ent.Clone() as Entity;
                    newEnt.TransformBy(matrix);
                    res.Add(newEnt);
                }
            }

            return res;
        }

        /// <summary>
        /// Установить новую позицию блоку
        /// </summary>
        public static void SetNewPosition(Transaction tr, ObjectId blockId, Matrix3d newMatrix)
        {
            var block = tr.GetObject(blockId, OpenMode.ForWrite) as BlockReference;

            if (block != null)
            {
                var matrix = block.BlockTransform;
                // The step is newMatrix times the inverse of the current transform. TransformBy
                // then composes it onto the current transform, so BlockTransform ends up equal to
                // newMatrix. Example: current translation (10,0,0) and target (30,0,0) give a step
                // of (20,0,0).
                var dispMatrix = newMatrix.PostMultiplyBy(matrix.Inverse());
                block.TransformBy(dispMatrix);

                // The caller's transaction is committed only when the reference was found. After
                // that, the caller must not go on working through tr.
                tr.Commit();
            }
        }


        /// <summary>
        /// Установить значение свойства блока
        /// </summary>
        public static void SetProp(Transaction tr, ObjectId blockId, string nameProp, object newValue)
        {
            var block = tr.GetObject(blockId, OpenMode.ForWrite) as BlockReference;

            var pc = block.DynamicBlockReferencePropertyCollection;

            // Names are compared with ==, which is exact and case-sensitive. Only the first match
            // is set, and an unknown name changes nothing.
            foreach (DynamicBlockReferenceProperty pr in pc)
            {
                if (pr.PropertyName == nameProp)
                {
                    pr.Value = newValue;
                    break;
                }
            }
        }

        /// <summary>
        /// СКопировать блок и сместить на указанный вектор
        /// </summary>
        /// <returns> id новосозданного блока </returns>
        public static ObjectId CopyBlockAndMove(Transaction tr
            , ObjectId mainBlockId
            , Matrix3d displascement)
        {
            // The database comes from the active document rather than from the transaction.
            Autodesk.AutoCAD.ApplicationServices.Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            var m = new IdMapping();
            var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            var btrMS = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            ObjectIdCollection list = new ObjectIdCollection();
            list.Add(mainBlockId);
            // The copy is always owned by model space, wherever the original was. With
            // deferTranslation false, references are translated during the clone.
            db.DeepCloneObjects(list, btrMS.Id, m, false);

            // The mapping pairs the source id with the new copy's id. The copy is then moved by
            // the given matrix.
            var copyBlock = tr.GetObject(m[mainBlockId].Value, OpenMode.ForWrite) as BlockReference;
            copyBlock.TransformBy(displascement);
            return copyBlock.Id;
        }
    }
}
