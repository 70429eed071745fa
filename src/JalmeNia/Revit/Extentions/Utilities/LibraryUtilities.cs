using System;
using System.IO;
using Autodesk.Revit.DB;

namespace JalmeNia.Revit.Extentions.Utilities
{
    /// <summary>
    /// Where the shipped family library lies: a metric and an imperial folder under the installed
    /// library location.
    /// </summary>
    public static class LibraryUtilities
    {
        public static string GetLibraryName(DisplayUnit displayUnit)
        {
            return displayUnit == DisplayUnit.IMPERIAL ? "Imperial Library" : "Metric Library";
        }

        /// <summary>
        /// The component's library location with its environment variables expanded; without one,
        /// the folder the library is installed with (beside this assembly).
        /// </summary>
        public static string GetInstalledLibraryLocation(string componentLibraryLocation)
        {
            if (string.IsNullOrEmpty(componentLibraryLocation))
            {
                return Path.GetDirectoryName(typeof(LibraryUtilities).Assembly.Location);
            }
            return Environment.ExpandEnvironmentVariables(componentLibraryLocation);
        }

        public static string GetLibraryLocation(DisplayUnit displayUnit, string installedLibraryLocation)
        {
            return Path.Combine(installedLibraryLocation, GetLibraryName(displayUnit));
        }
    }
}
