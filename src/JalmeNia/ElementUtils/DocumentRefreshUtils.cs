/*
 * Regenerates the active document and then redraws its active view, so that model changes made in
 * code appear on screen. The UIApplication overload passes its active UI document to the first
 * overload.
 */
using Autodesk.Revit.UI;

namespace JalmeNia.ElementUtils
{
    public static class DocumentRefreshUtils
    {
        public static void RegenerateWithRefreshActiveView(UIDocument uiDocument)
        {
            uiDocument.Document.Regenerate();
            uiDocument.RefreshActiveView();
        }

        public static void RegenerateWithRefreshActiveView(UIApplication uiApplication)
        {
            RegenerateWithRefreshActiveView(uiApplication.ActiveUIDocument);
        }
    }
}
