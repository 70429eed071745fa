/*
 * Revit external application entry point. On startup it resets the culture, returns Failed if the
 * package and software check fails, sets the language and an English decimal format, then builds
 * the menu. Shutdown does nothing.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using JalmeNia.Revit.RHeating.Menu;
using JalmeNia.Revit.RHeating.Applications;
using Ac.Mui;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.RHeating.Applications;
[Regeneration(RegenerationOption.Manual)][Transaction(TransactionMode.Manual)]
public class StartUp : IExternalApplication
{
    public Result OnStartup(UIControlledApplication application)
    {
        Ac.Mui.Utils.Culture.ResetCurrentCultureToOriginal();

        #region Check Current Package and Software
        // Returning Failed here skips the language setup and menu creation.
        if (!Applications.CheckCurrentPackageAndSoftware.Check()) { return Result.Failed; }
        #endregion
        Localization.Language = ConfigAppDomain.GetDesiredLanguage("en");
        // The culture is reset first, and only the decimal number format is forced to English
        // after that.
        Ac.Mui.Utils.Culture.SetEnglishDecimalNumberFormat();

        CreateMenu.InitializedFromRevitStartUp = true;
        CreateMenu.Create(application);

        return Result.Succeeded;
    }
    public Result OnShutdown(UIControlledApplication application)
    {
        return Result.Succeeded;
    }
}
