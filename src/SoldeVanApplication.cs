/*
 * Adds a ribbon tab with one panel of the plug-in's seven buttons when the host loads the plug-in.
 * If the ribbon does not exist yet at Initialize, the tab is built later from the ItemInitialized
 * handler. That handler unhooks itself on the first call that finds the ribbon.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using SoldeVan.Commands;
using System;

namespace SoldeVan
{
    /// <summary>
    /// The plug-in's start: the host calls Initialize when it loads the DLL, and the plug-in's
    /// ribbon tab is built as soon as the ribbon exists.
    /// </summary>
    public class SoldeVanApplication : IExtensionApplication
    {
        public void Initialize()
        {
            // CreateRibbonTab adds to ComponentManager.Ribbon, so without a ribbon the build waits
            // for ItemInitialized.
            if (ComponentManager.Ribbon != null)
                CreateRibbonTab();
            else
                ComponentManager.ItemInitialized += OnItemInitialized;
        }

        public void Terminate()
        {
        }

        private void OnItemInitialized(object sender, EventArgs e)
        {
            if (ComponentManager.Ribbon == null)
                return;

            // Unhooking before the build keeps later ItemInitialized events from adding the same
            // tab a second time.
            ComponentManager.ItemInitialized -= OnItemInitialized;
            CreateRibbonTab();
        }

        private static void CreateRibbonTab()
        {
            RibbonPanelSource panelSource = new RibbonPanelSource();
            panelSource.Title = "SYNONIX";
            panelSource.Items.Add(OpenBlockFile.GetButton());
            panelSource.Items.Add(ChangeTracking.GetButton());
            panelSource.Items.Add(CreateSpec.GetButton());
            panelSource.Items.Add(CheckerConnectionBlock.GetButton());
            panelSource.Items.Add(DivideLongBlocks.GetButton());
            panelSource.Items.Add(Callout.GetHideButton());
            panelSource.Items.Add(Callout.GetShowButton());

            RibbonTab tab = new RibbonTab();
            tab.Id = "SoldeVan";
            tab.Title = "SoldeVan";
            tab.Panels.Add(new RibbonPanel { Source = panelSource });

            ComponentManager.Ribbon.Tabs.Add(tab);
        }
    }
}
