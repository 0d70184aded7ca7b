/*
 * Opens the bundled drawing of dynamic blocks as a document, either from the registered command or
 * from a ribbon button. Both routes call Open on the single lazily created instance. Open checks
 * that the fixed path exists first and shows a message box when the file is missing.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using SoldeVan.Extension;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using SoldeVan.Model;
using SoldeVan.AutocadManager;


namespace SoldeVan.Commands
{
    internal class OpenBlockFile
    {
        #region Singleton

        private static OpenBlockFile _instance;
        public static OpenBlockFile Instance 
        {
            get 
            {
                if (_instance == null)
                    _instance = new OpenBlockFile();

                    return _instance; 
            }
        }

        #endregion


        /// <summary>
        /// Absolute path inside the plugin bundle's Resources folder; Open uses it unchanged, so
        /// the command only finds the file when the bundle is installed at that location.
        /// </summary>
        private string _pathToBlockFile = @"C:\ProgramData\Autodesk\ApplicationPlugins\SoldeVan.bundle\Resources\Динамические_блоки SYNONIX.dwg";


        private OpenBlockFile()
        {
        }

        #region Command

        public System.Windows.Input.ICommand OpenBlockFileCommand
        {
            get
            {
                return new Model.DelegateCommand((obj) => Open());
            }
        }

        [CommandMethod("SoldeVanOpenBlockFile")]
        public void Open()
        {
            Autodesk.AutoCAD.ApplicationServices.DocumentCollection docs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;

            if (System.IO.File.Exists(_pathToBlockFile))
            {
                // The second argument, false, opens the drawing for editing rather than read-only.
                docs.Open(_pathToBlockFile, false);
            }
            else
            {
                MessageBox.Show("Файл блоков не найден");
            }
        }



        #endregion

        #region Buttons

        /// <summary>
        /// Uses the same layout as the other ribbon buttons: large, vertical, with text and icon
        /// shown. Unlike them, its Id has no leading underscore and matches the command name.
        /// </summary>
        public static RibbonButton GetButton()
        {
            RibbonButton btn = new RibbonButton();
            btn.Id = "SoldeVanOpenBlockFile";
            btn.Name = "Открыть файл блоков";
            btn.Text = "Открыть файл\nблоков";
            btn.ShowText = true;
            btn.LargeImage = Properties.Resources.OpenBlockFile.GetBitmapSource();
            btn.ShowImage = true;
            btn.Orientation = System.Windows.Controls.Orientation.Vertical;
            btn.Size = RibbonItemSize.Large;
            btn.CommandHandler = OpenBlockFile.Instance.OpenBlockFileCommand;
            return btn;
        }

        #endregion
    }
}
