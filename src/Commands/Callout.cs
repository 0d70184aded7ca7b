/*
 * Lets the user switch the callout on or off on selected dynamic blocks, either from an AutoCAD
 * command or from two ribbon buttons. Both routes go through one lazily created instance. A ribbon
 * button's handler, or the registered command, calls HideCallout or ShowCallout. That method locks
 * the active document and passes a flag to SetVisibleCallout. SetVisibleCallout maps the flag to
 * one of two values, asks the user for a selection, and writes the value to the callout parameter
 * of every selected object through AttributesWorker.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using SoldeVan.AutocadManager;
using SoldeVan.Extension;
using SoldeVan.Model;
using System.Linq;

namespace SoldeVan.Commands
{
    internal class Callout
    {
        #region Singleton

        /// <summary>
        /// Created on the first read of Instance and then kept, so the ribbon handlers and the
        /// command methods share one object.
        /// </summary>
        private static Callout _instance;
        public static Callout Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Callout();
                }
                return _instance;
            }
        }


        #endregion

        /// <summary>
        /// Name of the parameter that SetVisibleCallout writes to; the two constants below are the
        /// only values it ever writes there.
        /// </summary>
        private const string _nameParameterCallout = "Выноска";
        private const string _valueForHideCollout = "Без выноски";
        private const string _valueForShowCollout = "С выноской";

        private Callout() { }

        public System.Windows.Input.ICommand HideCalloutCommand
        {
            get
            {
                // A new DelegateCommand is built on every read, and the parameter the ribbon
                // passes in is ignored.
                return new Model.DelegateCommand((obj) => HideCallout());
            }
        }

        [CommandMethod("SoldeVanHideCallout")]
        public void HideCallout()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // The lock is held while the user picks objects and until every value is written, so
            // the edits also run under a lock when started from the ribbon rather than the command
            // line.
            using (doc.LockDocument())
            {
                SetVisibleCallout(false);
            }

        }

        public System.Windows.Input.ICommand ShowCalloutCommand
        {
            get
            {
                return new Model.DelegateCommand((obj) => ShowCallout());
            }
        }

        [CommandMethod("SoldeVanShowCallout")]
        public void ShowCallout()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            using (doc.LockDocument())
            {
                SetVisibleCallout(true);
            }
        }

        private void SetVisibleCallout(bool isVisible)
        {
            // true picks the show value and false picks the hide value.
            string value = isVisible ? _valueForShowCollout : _valueForHideCollout;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            Autodesk.AutoCAD.EditorInput.PromptEntityOptions entOpts = new Autodesk.AutoCAD.EditorInput.PromptEntityOptions("\nВыберите динамические блоки SYNONIX : ");

            // The selection uses default options, so objects of any type can be picked, and every
            // id is passed on unfiltered.
            Autodesk.AutoCAD.EditorInput.PromptSelectionResult res = ed.GetSelection();

            // Cancel, an empty pick or any other non-OK status ends the method before anything is
            // written.
            if (res.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                ed.WriteMessage("\nНичего не выбрано!");
                return;
            }

            var listIds = res.Value.GetObjectIds().ToList();

            // Each selected object is handled on its own; what happens to an object that lacks the
            // parameter is decided inside AttributesWorker.
            foreach (var item in listIds)
            {
                AttributesWorker.SetValueForAttributes(item, _nameParameterCallout, value);
            }

        }

        /// <summary>
        /// Builds a large vertical button with both text and icon; its handler runs HideCallout
        /// through the shared instance. GetShowButton differs only in id, labels, icon and handler.
        /// </summary>
        public static RibbonButton GetHideButton()
        {
            RibbonButton btn = new RibbonButton();
            btn.Id = "_SYNONIXHideCallout";
            btn.Name = "Скрыть выноски";
            btn.Text = "Скрыть\nвыноски";
            btn.ShowText = true;
            btn.LargeImage = Properties.Resources.HideCallout.GetBitmapSource();
            btn.ShowImage = true;
            btn.Orientation = System.Windows.Controls.Orientation.Vertical;
            btn.Size = RibbonItemSize.Large;
            btn.CommandHandler = Callout.Instance.HideCalloutCommand;
            return btn;
        }

        public static RibbonButton GetShowButton()
        {
            RibbonButton btn = new RibbonButton();
            btn.Id = "_SYNONIXShowCallout";
            btn.Name = "Показать выноски";
            btn.Text = "Показать\nвыноски";
            btn.ShowText = true;
            btn.Orientation = System.Windows.Controls.Orientation.Vertical;
            btn.Size = RibbonItemSize.Large;
            btn.LargeImage = Properties.Resources.ShowCallout.GetBitmapSource();
            btn.ShowImage = true;
            btn.CommandHandler = Callout.Instance.ShowCalloutCommand;
            return btn;
        }

    }
}
