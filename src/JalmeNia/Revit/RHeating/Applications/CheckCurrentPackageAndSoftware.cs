using System;
using System.Linq;

namespace JalmeNia.Revit.RHeating.Applications
{
    /// <summary>
    /// Start-up check (no licence check): the installed package and this component are found in the package
    /// settings, and the host is one the add-in supports, a program that has loaded the Revit API.
    /// </summary>
    public static class CheckCurrentPackageAndSoftware
    {
        public static bool Check()
        {
            try
            {
                return CurrentPackage.Package != null && CurrentComponent.Component != null
                    && AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "RevitAPI");
            }
            catch
            {
                // No or unreadable package settings.
                return false;
            }
        }
    }
}
