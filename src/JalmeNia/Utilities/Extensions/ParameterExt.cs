using Autodesk.Revit.DB;
using JalmeNia.ElementUtils;

namespace JalmeNia.Utilities.Extensions
{
    public static class ParameterExt
    {
        public static void SetParameterValue(Element element, BuiltInParameter builtInParameter, ElementId value)
        {
            element.GetParameter(builtInParameter).Set(value);
        }
    }
}
