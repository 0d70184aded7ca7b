/*
 * Builds a specification table for objects the user selects and places it in model space at a
 * picked point. Command first collects the selection and then the insertion point, stopping with a
 * message if either prompt is not completed. It then locks the document and asks SpecManager for
 * the spec data of the selected ids. It gets a Table from that data, positions it, lays it out and
 * appends it to model space inside a transaction. Any exception in that part is shown in a message
 * box rather than passed on.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using SoldeVan.Extension;
using SoldeVan.Model;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SoldeVan.Commands
{
    internal class CreateSpec
    {
        #region Singleton

        private static CreateSpec _instance;
        public static CreateSpec Instance 
        {
            get 
            {
                if (_instance == null) 
                    _instance = new CreateSpec(); 

                return _instance;
            }
        
        }

        #endregion

        private CreateSpec() { }

        #region Commands

        public System.Windows.Input.ICommand CreateSpecCommand
        {
            get
            {
                // The ribbon's command parameter is ignored, and a fresh DelegateCommand is
                // returned on each read.
                return new Model.DelegateCommand((obj) => Command());
            }
        }

        [CommandMethod("SoldeVanCreateSpec")]
        public void Command()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            PromptEntityOptions entOpts = new PromptEntityOptions("\nВыберите детали : ");

            // The selection uses default options, so any entity types can be picked, and the ids
            // go to SpecManager unfiltered.
            PromptSelectionResult res = ed.GetSelection();

            if (res.Status != PromptStatus.OK)
            {
                ed.WriteMessage("\nНичего не выбрано!");
                return;
            }

            List<ObjectId> listIds = res.Value.GetObjectIds().ToList();

            PromptPointOptions promtPointOpt = new PromptPointOptions("\nВыберите точку вставки спецификации : ");

            PromptPointResult ppr = ed.GetPoint(promtPointOpt);

            if (ppr.Status != PromptStatus.OK)
            {
                ed.WriteMessage("\nОперация отменена!");
                return;
            }

            try
            {
                // Both prompts finish before the lock is taken, so only building the table and
                // writing it to the database run under the lock.
                using (doc.LockDocument())
                {
                    Model.SpecData specData = Model.SpecManager.GetSpecData(listIds);

                    Table table = specData.GetTable();

                    table.Position = ppr.Value;


                    // The layout is generated while the table is still outside the database,
                    // before AppendEntity is called.
                    table.GenerateLayout();

                    using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = trans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;

                        // Model space is opened for write because the table is appended to it; the
                        // block table itself is only read.
                        BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                        btr.AppendEntity(table);

                        // Registers the new table with the transaction so it is saved on Commit;
                        // if an exception skips Commit, disposing the transaction rolls back the
                        // append.
                        trans.AddNewlyCreatedDBObject(table, true);

                        trans.Commit();
                    }
                }
            }
            catch(Exception ex)
            {
                // The caught type is System.Exception, so failures from SpecManager, the table or
                // the transaction all end in this message box, and the command then returns
                // normally.
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        #endregion


        #region Buttons

        public static RibbonButton GetButton()
        {
            RibbonButton btn = new RibbonButton();
            btn.Id = "_SYNONIXSpec";
            btn.Name = "Создать спецификацию";
            btn.Orientation = System.Windows.Controls.Orientation.Vertical;
            btn.Size = RibbonItemSize.Large;
            btn.Text = "Создать\nспецификацию";
            btn.ShowText = true;
            btn.LargeImage = Properties.Resources.Spec.GetBitmapSource();
            btn.ShowImage = true;
            btn.CommandHandler = CreateSpec.Instance.CreateSpecCommand;
            return btn;
        }

        #endregion
    }
}
