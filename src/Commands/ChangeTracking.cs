/*
 * Turns the connection grip overrule on or off from a ribbon toggle button or a registered
 * command, and keeps the button's label and icon in step with that state. GetButton must run
 * first, because it stores the toggle in the static _button field. Command and SetButtonText do
 * nothing while that field is null. Command reads the toggle's IsChecked state, starts or stops
 * ConnectionGripOverrule to match, and then refreshes the button.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using SoldeVan.Extension;
using SoldeVan.Test;
using System.Windows.Controls;


namespace SoldeVan.Commands
{
    internal class ChangeTracking
    {
        #region Singleton

        private static ChangeTracking _instance;
        public static ChangeTracking Instance 
        {
            get 
            {
                if(_instance == null) _instance = new ChangeTracking();

                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Holds the most recently created toggle; each GetButton call replaces it, so only that
        /// button's state drives the overrule.
        /// </summary>
        public static RibbonToggleButton _button;

        private ChangeTracking() { }

        #region Commands

        public System.Windows.Input.ICommand ChangeTrackingCommand
        {
            get
            {
                return new Model.DelegateCommand((obj) => Command());
            }
        }

        [CommandMethod("SoldeVanChangeTracking")]
        public void Command()
        {
            if (_button == null)
                return;

            // IsChecked is the only input here: when checked, StartIfNotStarted is called; when
            // unchecked, Stop is called.
            if (_button.IsChecked)
            {
                ConnectionGripOverrule.StartIfNotStarted();
            }
            else
            {
                ConnectionGripOverrule.Stop();
            }

            SetButtonText();
        }
        #endregion

        #region Buttons

        //Метод, изменяющий текст на кнопке
        private void SetButtonText()
        {
            if (_button == null)
                return;

            // The checked branch and the unchecked branch each set their own label and icon, so
            // the button always reflects the state Command just acted on.
            if(_button.IsChecked)
            {
                _button.Text = "Откл\nпривязку деталей";
                _button.LargeImage = Properties.Resources.TrackingOn.GetBitmapSource();
            }
            else
            {
                _button.Text = "Вкл\nпривязку деталей";
                _button.LargeImage = Properties.Resources.TrackingOff.GetBitmapSource();
            }
        }

        //Метод создающий кнопку
        public static RibbonButton GetButton()
        {
            // The initial text and icon are the same ones the unchecked branch of SetButtonText
            // sets.
            _button = new RibbonToggleButton();
            _button.Id = "_SYNONIXTracker";
            _button.Name = "Включение и отключение привзяки деталей";

            _button.Text = "Вкл\nпривязку деталей";
            _button.ShowText = true;

            _button.Orientation = System.Windows.Controls.Orientation.Vertical;
            _button.Size = RibbonItemSize.Large;

            _button.LargeImage = Properties.Resources.TrackingOff.GetBitmapSource();
            _button.ShowImage = true;


            _button.IsActive = false;


            _button.CommandHandler = ChangeTracking.Instance.ChangeTrackingCommand;
            return _button;
        }
        #endregion
    }
}
