using System.Drawing;

namespace JalmeNia.Revit.RHeating.Properties
{
    /// <summary>
    /// The add-in's resources: the folder names of its application data, and the menu images (blank placeholders).
    /// </summary>
    internal static class Resources
    {
        internal const string ApplicationData_ProductG48 = "JalmeNia";
        internal const string ApplicationData_SubProductG48 = "RHeating";

        internal static Bitmap icon_16x16_Help => new Bitmap(16, 16);
        internal static Bitmap icon_16x16_about1 => new Bitmap(16, 16);
        internal static Bitmap RecommendedUpdate => new Bitmap(16, 16);
    }
}
