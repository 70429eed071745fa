/*
 * Builds the Revit ribbon entry for the radiator heating tools and prepares their shared data.
 * Create chooses the ribbon tab name and passes the component's id and display name to
 * CreateRibbon. CreateRibbon stops early unless CheckApplication accepts the host product, then
 * fills a single drop-down button with the commands, after an optional version check that can add
 * an update command. RHeatingInitialization, also called from the dockable menu, sets up the
 * application domain and makes sure a saved radiator parameter list exists, copying the metric
 * default when it does not.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Ac.Revit.Menu;
using JalmeNia.Revit.RHeating.Commands;
using JalmeNia.Revit.RHeating.Properties;
using System.Reflection;


namespace JalmeNia.Revit.RHeating.Menu
{
    /// <summary>
    /// Initialization create menu object
    /// </summary>
    internal class CreateMenu
    {
        /// <summary>
        /// Read only by CreateRibbon: while false, the version check is skipped, so the update
        /// command never appears and the main button is drawn as not needing an update.
        /// </summary>
        public static bool InitializedFromRevitStartUp = false;
        
        /// <summary>
        /// Create ribbon in Revit
        /// </summary>
        public static void Create(Autodesk.Revit.UI.UIControlledApplication application)
        {
            // The component's RibbonTabName wins when it is non-blank; an empty or whitespace
            // value falls back to the package's RibbonTabName.
            string ribbonTabName = !string.IsNullOrWhiteSpace(CurrentComponent.Component.Parameters.GetValue("RibbonTabName")) ? CurrentComponent.Component.Parameters.GetValue("RibbonTabName") : CurrentPackage.Package.Parameters.GetValue("RibbonTabName");

            CreateRibbon(application, ribbonTabName, CurrentComponent.Component.Definition.Id, CurrentComponent.Component.DisplayName);
        }
        /// <summary>
        /// Create ribbon in Revit
        /// </summary>
        public static void CreateRibbon(Autodesk.Revit.UI.UIControlledApplication application, string ribbonTabName, string panelId, string panelName)
        {
            // Unsupported products get no ribbon at all, and none of the initialization below runs
            // for them.
            if (!CheckApplication(application))
                return;
            
            // Every command below points at this same assembly and uses its class full name both
            // as its id and as the class to run.
            string dllPath = Assembly.GetExecutingAssembly().Location;
            Ac.Revit.Menu.Panel panel = new Ac.Revit.Menu.Panel(panelId, panelName);
            
            DropDownButton dropDownButton = new DropDownButton(panelId, panelName);
            // Both keep their defaults unless the startup flag triggers the version check, which
            // fills updateUrl through the ref argument.
            bool ifUpdateRequired = false;
            string updateUrl = "";
            if (InitializedFromRevitStartUp)
            {
                string shortName = "";
                // A failure reading AppShortName is ignored, and the check still runs with an
                // empty short name.
                try
                {
                    shortName = CurrentComponent.Component.Parameters.GetValue("AppShortName");
                }
                catch
                {
                }
                ifUpdateRequired = JalmeNia.Revit.Extentions.AppVerCheckUtils.VersionCheck.IsUpdateRequiredForCurrentBuild(shortName, ref updateUrl,CurrentPackage.Package.Definition.Id, CurrentPackage.Package.VersionMinor, CurrentPackage.Package.Definition.VersionMajor, CurrentPackage.Package.VersionBuild);
                // Stored statically on the update command type before that command is added to the
                // menu.
                commandUpdate.UpdateUrl = updateUrl;
            }
            // The main button's image depends on whether an update is required.
            CurrentComponent.SetBitmapForMainButton(dropDownButton, ifUpdateRequired);
            panel.Items.Add(dropDownButton);
            // Runs the shared setup before any command is registered, the same step the dockable
            // menu performs.
            RHeatingInitialization();
            // Items are added in a fixed order, with Separator entries splitting them into groups.
            dropDownButton.Items.Add(new Command(typeof(CommandCreateSharedParameters).FullName, Ac.Mui.Localization.GetString("commandCreateSharedParameters"), dllPath, typeof(CommandCreateSharedParameters).FullName, null));
            dropDownButton.Items.Add(new Separator());
            dropDownButton.Items.Add(new Command(typeof(CommandFamilyData).FullName, Ac.Mui.Localization.GetString("commandEditRadiatorData"), dllPath, typeof(CommandFamilyData).FullName, null));
            dropDownButton.Items.Add(new Separator());
            dropDownButton.Items.Add(new Command(typeof(cInsertElements).FullName, Ac.Mui.Localization.GetString("commandInsertElements"), dllPath, typeof(cInsertElements).FullName, null));
            dropDownButton.Items.Add(new Separator());
            dropDownButton.Items.Add(new Command(typeof(CommandModifyElements).FullName, Ac.Mui.Localization.GetString("commandModifyElements"), dllPath, typeof(CommandModifyElements).FullName, null));
            dropDownButton.Items.Add(new Command(typeof(CommandModifyConnectors).FullName, Ac.Mui.Localization.GetString("commandModifyConnectors"), dllPath, typeof(CommandModifyConnectors).FullName, null));
            dropDownButton.Items.Add(new Command(typeof(CommandAddPipes2BottomConnectors).FullName, Ac.Mui.Localization.GetString("commandAddPipes2BottomConnectors"), dllPath, typeof(CommandAddPipes2BottomConnectors).FullName, null));
            dropDownButton.Items.Add(new Separator());
            dropDownButton.Items.Add(new Command(typeof(CommandBalanceSystem).FullName, Ac.Mui.Localization.GetString("commandBalanceSystem"), dllPath, typeof(CommandBalanceSystem).FullName, null));
            dropDownButton.Items.Add(new Command(typeof(CommandDeleteBalanceData).FullName, Ac.Mui.Localization.GetString("commandDeleteBalanceData"), dllPath, typeof(CommandDeleteBalanceData).FullName, null));
            dropDownButton.Items.Add(new Separator());
            dropDownButton.Items.Add(new Command(typeof(CommandRefreshRadiators).FullName, Ac.Mui.Localization.GetString("commandRefreshRadiators"), dllPath, typeof(CommandRefreshRadiators).FullName, null));
            dropDownButton.Items.Add(new Command(typeof(cUpdateRadiatorsAll).FullName, Ac.Mui.Localization.GetString("commandRefreshRadiators1"), dllPath, typeof(cUpdateRadiatorsAll).FullName, null));
            dropDownButton.Items.Add(new Command(typeof(cUpdateRadiators).FullName, Ac.Mui.Localization.GetString("commandRefreshRadiators2"), dllPath, typeof(cUpdateRadiators).FullName, null));
            dropDownButton.Items.Add(new Separator());
            dropDownButton.Items.Add(new Command(typeof(CommandShowSystemElements).FullName, Ac.Mui.Localization.GetString("commandShowSystemElements"), dllPath, typeof(CommandShowSystemElements).FullName, null));
            dropDownButton.Items.Add(new Separator());
            dropDownButton.Items.Add(new Command(typeof(CommandProjectFamilyBrowser).FullName, Ac.Mui.Localization.GetString("commandProjectFamilyBrowser"), dllPath, typeof(CommandProjectFamilyBrowser).FullName, null));
            dropDownButton.Items.Add(new Separator());
            dropDownButton.Items.Add(new Command(typeof(EHelpWeb).FullName, Ac.Mui.Localization.GetString("commandHelp"), dllPath, typeof(EHelpWeb).FullName, Resources.icon_16x16_Help));
            dropDownButton.Items.Add(new Command(typeof(About).FullName, Ac.Mui.Localization.GetString("commandAbout"), dllPath, typeof(About).FullName, Resources.icon_16x16_about1));
            // The update command is appended last, and only when the check reported an update.
            if (ifUpdateRequired)
            {
                dropDownButton.Items.Add(new Command(typeof(commandUpdate).FullName, JalmeNia.Revit.Extentions.AppVerCheckUtils.VersionCheck.GetUpdateFunctionName(CurrentPackage.Package.Components.Count, CurrentPackage.Package.DisplayName), dllPath, typeof(commandUpdate).FullName, Resources.RecommendedUpdate));
            }
            // Creates the actual ribbon controls on the chosen tab from the panel model built
            // above.
            Ac.Revit.Menu.MenuCreator.Create(application, panel, ribbonTabName);
            try
            {
                // Help goes on CreatedButton and on each of its items, which are read only after
                // MenuCreator.Create has run; any exception is swallowed, leaving the ribbon
                // without contextual help.
                Autodesk.Revit.UI.ContextualHelp help = new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.ChmFile, JalmeNia.Revit.RHeating.Commands.EHelpWeb.GetHelpURL());
                dropDownButton.CreatedButton.SetContextualHelp(help);
                foreach (RibbonItem btn in dropDownButton.CreatedButton.GetItems())
                {
                    btn.SetContextualHelp(help);
                }
            }
            catch
            {
            }
        }
        public static void RHeatingInitialization()
        {
            // Passes the current UI language, the product identifiers and the help URL into the
            // shared application-domain setup.
            JalmeNia.Utilities.AppDomainUtils.ConfigAppDomain.InitAppDomain(Ac.Mui.Localization.Language, 
                Properties.Resources.ApplicationData_ProductG48, Properties.Resources.ApplicationData_SubProductG48,
                JalmeNia.Revit.RHeating.Commands.EHelpWeb.GetHelpURL());
            // Default file path: the Metric subfolder of the program data folder plus the
            // selected-parameters file name.
            string metricParametersFile = System.IO.Path.Combine(CurrentComponent.ProgramDataFolder, "Metric" ) + "\\" + JalmeNia.Revit.RHeating.FamilyData.GlobalRadiatorParameters.SelectedParametersRadiatorsDataFile;
            List<JalmeNia.ElementExtentions.ParameterInfo> paramList = null;
            try
            {
                // Reads from the application data store; any exception is treated the same as
                // finding nothing.
                paramList = (List<JalmeNia.ElementExtentions.ParameterInfo>)JalmeNia.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(List<JalmeNia.ElementExtentions.ParameterInfo>), JalmeNia.Revit.RHeating.FamilyData.GlobalRadiatorParameters.SelectedParametersRadiatorsDataFile);
            }
            catch 
            {
                paramList = null;
            }
            if (paramList == null)
            {
                // Resolves where the list would live in application data; the copy below
                // overwrites any file already at that path.
                string fullName = JalmeNia.Utilities.AppDomainUtils.ApplicationData.GetFileName(JalmeNia.Revit.RHeating.FamilyData.GlobalRadiatorParameters.SelectedParametersRadiatorsDataFile, JalmeNia.Utilities.AppDomainUtils.ApplicationData.FileExistsAction.None);
                // If the metric default is missing too, nothing happens and the list stays absent.
                if (System.IO.File.Exists(metricParametersFile))
                {
                    try
                    {
                        System.IO.File.Copy(metricParametersFile, fullName, true);
                    }
                    catch (System.Exception ex)
                    {
                        // A failed copy is reported in a message box with the component name as
                        // its caption, and startup continues.
                        System.Windows.Forms.MessageBox.Show(ex.Message, JalmeNia.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    }
                }
            }
        }
        /// <summary>
        /// Function to check for the product type to add menu
        /// </summary>
        internal static bool CheckApplication(UIControlledApplication application)
        {
            // Delegates to the product-type overload with the host product of the running
            // application.
            return CheckApplication(application.ControlledApplication.Product);
        }
        /// <summary>
        /// Check if the product type supports the menu
        /// </summary>
        /// <param name="productType">Product type</param>
        internal static bool CheckApplication(Autodesk.Revit.ApplicationServices.ProductType productType)
        {
            // Only the PPC and MEP product types are accepted; every other product returns false.
            if (productType == Autodesk.Revit.ApplicationServices.ProductType.PPC
                || productType == Autodesk.Revit.ApplicationServices.ProductType.MEP
                )
            {
                return true;
            }
            return false;
        }
    }
}
