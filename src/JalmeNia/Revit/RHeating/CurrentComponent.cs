using System.Drawing;
using Ac.Products;

namespace JalmeNia.Revit.RHeating
{
    /// <summary>
    /// This add-in as a component of the current package (the component whose id is the add-in's assembly name).
    /// </summary>
    public static class CurrentComponent
    {
        public static Component Component
        {
            get { return CurrentPackage.Package.Components.Find(c => c.Definition.Id == typeof(CurrentComponent).Assembly.GetName().Name); }
        }

        public static InstalledComponent InstalledComponent
        {
            get { return Component?.Installed; }
        }

        /// <summary>
        /// Root of the data shipped with the add-in (the Metric defaults, the family libraries).
        /// </summary>
        public static string ProgramDataFolder
        {
            get { return InstalledComponent?.ProgramDataFolder; }
        }

        /// <summary>
        /// Gives the main ribbon button its image: a blank one, or one with a mark when an update is available.
        /// </summary>
        public static void SetBitmapForMainButton(Ac.Revit.Menu.DropDownButton button, bool updateRequired)
        {
            Bitmap image = new Bitmap(32, 32);
            if (updateRequired)
            {
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.FillEllipse(Brushes.OrangeRed, 20, 0, 12, 12);
                }
            }
            button.LargeImage = image;
        }
    }
}
