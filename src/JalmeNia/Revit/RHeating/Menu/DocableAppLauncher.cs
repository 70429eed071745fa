/*
 * Builds the menu model for a dockable panel hosting the radiator heating commands, as an
 * alternative to the ribbon drop-down. It first runs the same shared initialization as the ribbon.
 * It then creates one item per command, each loaded from this assembly by class name, and sorts
 * them into localized groups, adding a Help group at the end. Unlike the ribbon path, it checks
 * neither the host product nor available updates, so no update command appears here.
 */
using System;
using Autodesk.Revit.UI;
using Ac.Products;
using Ac.Mui;
using Ac.AppApi.Controllers.Interfaces;
using Autodesk.Revit.ApplicationServices;
using Ac.AppApi.Models.Menu;
using Ac.AppApi.Models;
using JalmeNia.Revit.RHeating.Commands;
using JalmeNia.Revit.RHeating.Properties;
using System.Reflection;

namespace JalmeNia.Revit.RHeating.Menu
{
    /// <summary>
    /// Class used to show Docable application in Revit
    /// </summary>
    [Serializable]//Used if NGEN used.
    public class DocableAppLauncher : MarshalByRefObject, IDocableMenuCreator //MarshalByRefObject used to allow comunication if ngen is used.
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DocableAppLauncher()
        {
        }
        /// <summary>
        /// Builds a fresh menu tree on each call and returns it; nothing is kept between calls.
        /// </summary>
        public DocableMenu CreateDocableAplicationMenus(UIApplication uiApp)
        {
            // Every item below uses this assembly path together with its class full name as both
            // its id and the class to run.
            string dllPath = Assembly.GetExecutingAssembly().Location;
            DocableMenu menuRoot = new DocableMenu();
            
            // Ensures the application domain is configured and the saved radiator parameter list
            // exists before any command item is created.
            CreateMenu.RHeatingInitialization();

            //Create menus
            DockableMenuItem commandCreateSharedParameters = new DockableMenuItem(typeof(CommandCreateSharedParameters).FullName, Ac.Mui.Localization.GetString("commandCreateSharedParameters"), dllPath, typeof(CommandCreateSharedParameters).FullName, null);
            // Each item mirrors a ribbon command and uses the same localization key for its label.
            DockableMenuItem commandFamilyData = new DockableMenuItem(typeof(CommandFamilyData).FullName, Ac.Mui.Localization.GetString("commandEditRadiatorData"), dllPath, typeof(CommandFamilyData).FullName, null);
            DockableMenuItem commandInsertElements = new DockableMenuItem(typeof(cInsertElements).FullName, Ac.Mui.Localization.GetString("commandInsertElements"), dllPath, typeof(cInsertElements).FullName, null);
            DockableMenuItem commandModifyElements = new DockableMenuItem(typeof(CommandModifyElements).FullName, Ac.Mui.Localization.GetString("commandModifyElements"), dllPath, typeof(CommandModifyElements).FullName, null);
            DockableMenuItem commandModifyConnectors = new DockableMenuItem(typeof(CommandModifyConnectors).FullName, Ac.Mui.Localization.GetString("commandModifyConnectors"), dllPath, typeof(CommandModifyConnectors).FullName, null);
            DockableMenuItem commandAddPipes2BottomConnectors = new DockableMenuItem(typeof(CommandAddPipes2BottomConnectors).FullName, Ac.Mui.Localization.GetString("commandAddPipes2BottomConnectors"), dllPath, typeof(CommandAddPipes2BottomConnectors).FullName, null);
            DockableMenuItem commandBalanceSystem = new DockableMenuItem(typeof(CommandBalanceSystem).FullName, Ac.Mui.Localization.GetString("commandBalanceSystem"), dllPath, typeof(CommandBalanceSystem).FullName, null);
            DockableMenuItem commandDeleteBalanceData = new DockableMenuItem(typeof(CommandDeleteBalanceData).FullName, Ac.Mui.Localization.GetString("commandDeleteBalanceData"), dllPath, typeof(CommandDeleteBalanceData).FullName, null);
            DockableMenuItem commandRefreshRadiators = new DockableMenuItem(typeof(CommandRefreshRadiators).FullName, Ac.Mui.Localization.GetString("commandRefreshRadiators"), dllPath, typeof(CommandRefreshRadiators).FullName, null);
            DockableMenuItem commandRefreshRadiatorsAll = new DockableMenuItem(typeof(cUpdateRadiatorsAll).FullName, Ac.Mui.Localization.GetString("commandRefreshRadiators1"), dllPath, typeof(cUpdateRadiatorsAll).FullName, null);
            DockableMenuItem commandRefreshRadiatorsSelected = new DockableMenuItem(typeof(cUpdateRadiators).FullName, Ac.Mui.Localization.GetString("commandRefreshRadiators2"), dllPath, typeof(cUpdateRadiators).FullName, null);
            DockableMenuItem commandShowSystemElements = new DockableMenuItem(typeof(CommandShowSystemElements).FullName, Ac.Mui.Localization.GetString("commandShowSystemElements"), dllPath, typeof(CommandShowSystemElements).FullName, null);
            DockableMenuItem commandProjectFamilyBrowser = new DockableMenuItem(typeof(CommandProjectFamilyBrowser).FullName, Ac.Mui.Localization.GetString("commandProjectFamilyBrowser"), dllPath, typeof(CommandProjectFamilyBrowser).FullName, null);
            
            //Add to groups
            DocableMenuGroup cCreateModifyGroup = new DocableMenuGroup();
            // Group headings are localized, and items join a group in the order they are added.
            cCreateModifyGroup.Definition.Text = Ac.Mui.Localization.GetString("labelCreateModify", "Create/Modify");
            // This first group holds only the shared-parameter command.
            cCreateModifyGroup.MenuItems.Add(commandCreateSharedParameters);
            
            DocableMenuGroup cModifyInsertRadiatorsGroup = new DocableMenuGroup();
            cModifyInsertRadiatorsGroup.Definition.Text = Ac.Mui.Localization.GetString("labelInsertModifyRadiators", "Insert/Modify Radiators");
            cModifyInsertRadiatorsGroup.MenuItems.Add(commandFamilyData);
            cModifyInsertRadiatorsGroup.MenuItems.Add(commandInsertElements);
            cModifyInsertRadiatorsGroup.MenuItems.Add(commandModifyElements);
            cModifyInsertRadiatorsGroup.MenuItems.Add(commandModifyConnectors);
            cModifyInsertRadiatorsGroup.MenuItems.Add(commandAddPipes2BottomConnectors);
            // Here the all and selected radiator updates come before the general refresh, the
            // reverse of the ribbon, where the general refresh is listed first.
            cModifyInsertRadiatorsGroup.MenuItems.Add(commandRefreshRadiatorsAll);
            cModifyInsertRadiatorsGroup.MenuItems.Add(commandRefreshRadiatorsSelected);
            cModifyInsertRadiatorsGroup.MenuItems.Add(commandRefreshRadiators);

            DocableMenuGroup cBalanceSystemGroup = new DocableMenuGroup();
            cBalanceSystemGroup.Definition.Text = Ac.Mui.Localization.GetString("labelBalanceSystem", "Balance system");
            // The system elements command is grouped with balancing here, whereas the ribbon gives
            // it a section of its own.
            cBalanceSystemGroup.MenuItems.Add(commandBalanceSystem);
            cBalanceSystemGroup.MenuItems.Add(commandDeleteBalanceData);
            cBalanceSystemGroup.MenuItems.Add(commandShowSystemElements);
            
            DocableMenuGroup cFamilyBrowserGroup = new DocableMenuGroup();
            cFamilyBrowserGroup.Definition.Text = Ac.Mui.Localization.GetString("labelProjectFamilyBrowser", "Project family browser");
            cFamilyBrowserGroup.MenuItems.Add(commandProjectFamilyBrowser);

            //Add to root Menu
            menuRoot.MenuGroups.Add(cCreateModifyGroup);
            // Groups are kept in the order added: create/modify, radiators, balancing, family
            // browser, then Help.
            menuRoot.MenuGroups.Add(cModifyInsertRadiatorsGroup);
            menuRoot.MenuGroups.Add(cBalanceSystemGroup);
            menuRoot.MenuGroups.Add(cFamilyBrowserGroup);

            //Help menu
            DockableMenuItem cHelp = new DockableMenuItem(typeof(EHelpWeb).FullName, Ac.Mui.Localization.GetString("commandHelp"), dllPath, typeof(EHelpWeb).FullName, Resources.icon_16x16_Help);
            // Help and About are the only items given icons, the same ones the ribbon uses.
            DockableMenuItem cAbout = new DockableMenuItem(typeof(About).FullName, Ac.Mui.Localization.GetString("commandAbout"), dllPath, typeof(About).FullName, Resources.icon_16x16_about1);
            DocableMenuGroup cHelpGroup = new DocableMenuGroup();
            cHelpGroup.Definition.Text = Ac.Mui.Localization.GetString("labelHelp", "Help");
            cHelpGroup.MenuItems.Add(cHelp);
            cHelpGroup.MenuItems.Add(cAbout);
            // Help goes last, after the four functional groups.
            menuRoot.MenuGroups.Add(cHelpGroup);
            return menuRoot;
        }
    }
}
