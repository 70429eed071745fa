using System;
using System.IO;
using Ac.Products;

namespace JalmeNia.Revit.RHeating
{
    /// <summary>
    /// The package this add-in is installed with, read once from the package settings file next to the add-in.
    /// </summary>
    public static class CurrentPackage
    {
        public const string SettingsFileName = "PackageSettings.xml";

        private static Package package;

        /// <summary>
        /// The folder the add-in was loaded from (its code base, also when the assembly runs from a shadow copy).
        /// </summary>
        private static string AddInFolder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(CurrentPackage).Assembly.CodeBase).LocalPath); }
        }

        public static Package Package
        {
            get
            {
                if (package == null)
                {
                    package = Package.Load(Path.Combine(AddInFolder, SettingsFileName));
                }
                return package;
            }
        }
    }
}
