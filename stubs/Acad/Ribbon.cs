// Stand-in for the CAD host's ribbon types: plain holders of what the plug-in sets. There is no
// ribbon in a console, so ComponentManager.Ribbon is null and ItemInitialized is never raised.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public enum RibbonItemSize { Standard, Large }

    public class RibbonButton
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public ImageSource LargeImage { get; set; }
        public bool ShowImage { get; set; }
        public Orientation Orientation { get; set; }
        public RibbonItemSize Size { get; set; }
        public bool IsActive { get; set; }
        public ICommand CommandHandler { get; set; }
    }

    public class RibbonToggleButton : RibbonButton
    {
        public bool IsChecked { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        /// <summary>
        /// Takes only buttons here; the host's panel source takes any ribbon item.
        /// </summary>
        public List<RibbonButton> Items { get; } = new List<RibbonButton>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public static class ComponentManager
    {
        public static RibbonControl Ribbon => null;

        public static event EventHandler ItemInitialized { add { } remove { } }
    }
}
