using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Ac.AppApi.Controllers.Interfaces
{
    /// <summary>
    /// A command that Revit runs (Execute) and that the maker's menus start directly (Start).
    /// </summary>
    public interface ISmartRevitAppWithResult : IExternalCommand
    {
        Result Start(UIApplication uiApp);
    }
}
