using Autodesk.Revit.UI;

namespace Ac.Revit.Menu
{
    public static class MenuCreator
    {
        /// <summary>
        /// Puts the panel on the ribbon tab (made when missing) with its pull-down buttons and their
        /// commands and separators, and fills each DropDownButton.CreatedButton.
        /// </summary>
        public static void Create(UIControlledApplication application, Panel panel, string ribbonTabName)
        {
            try
            {
                application.CreateRibbonTab(ribbonTabName);
            }
            catch
            {
                // The tab is there already (made by another of the maker's add-ins).
            }
            RibbonPanel ribbonPanel = application.CreateRibbonPanel(ribbonTabName, panel.Name);
            foreach (DropDownButton dropDown in panel.Items)
            {
                PulldownButtonData data = new PulldownButtonData(dropDown.Id, dropDown.Text);
                data.LargeImage = dropDown.LargeImage;
                PulldownButton button = (PulldownButton)ribbonPanel.AddItem(data);
                foreach (MenuItem item in dropDown.Items)
                {
                    Command command = item as Command;
                    if (command == null)
                    {
                        button.AddSeparator();
                        continue;
                    }
                    PushButtonData commandData = new PushButtonData(command.Name, command.Text, command.AssemblyPath, command.ClassName);
                    commandData.Image = command.Image;
                    button.AddPushButton(commandData);
                }
                dropDown.CreatedButton = button;
            }
        }
    }
}
