using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace JalmeNia.ElementUtils
{
    /// <summary>
    /// Parameter access: an element's own (instance) parameter first, then the one of its type.
    /// </summary>
    public static class ParameterUtilsAc
    {
        public static Parameter GetParameter(this Element element, string name)
        {
            return element.LookupParameter(name) ?? element.GetObjectTypeAsElement()?.LookupParameter(name);
        }

        public static Parameter GetParameter(this Element element, BuiltInParameter builtInParameter)
        {
            return element.get_Parameter(builtInParameter) ?? element.GetObjectTypeAsElement()?.get_Parameter(builtInParameter);
        }

        /// <summary>
        /// Name of the type parameter whose text classifies a family type (e.g. as a radiator).
        /// </summary>
        public static string GetClassificationDescription()
        {
            return "OmniClass Title";
        }

        public static void SetParameterValue(this Element element, BuiltInParameter builtInParameter, double value)
        {
            element.GetParameter(builtInParameter).Set(value);
        }

        public static void SetParameterValue(this Element element, string name, double value)
        {
            element.GetParameter(name).Set(value);
        }

        public static IEnumerable<Parameter> ParametersSet(this Element element)
        {
            return element.Parameters.Cast<Parameter>();
        }

        /// <summary>
        /// The value as stored (internal units for doubles), by storage type.
        /// </summary>
        public static object GetParameterValue(this Parameter parameter)
        {
            switch (parameter.StorageType)
            {
                case StorageType.Double: return parameter.AsDouble();
                case StorageType.Integer: return parameter.AsInteger();
                case StorageType.String: return parameter.AsString();
                case StorageType.ElementId: return parameter.AsElementId();
                default: return null;
            }
        }

        public static double GetParameterValueAsDoubleNotNullable(this Element element, string name)
        {
            return element.GetParameter(name)?.AsDouble() ?? 0;
        }

        public static double GetParameterValueAsDoubleNotNullable(this Element element, BuiltInParameter builtInParameter)
        {
            return element.GetParameter(builtInParameter)?.AsDouble() ?? 0;
        }

        /// <summary>
        /// Null when the element has no such parameter or it holds no value.
        /// </summary>
        public static double? GetParameterValueAsDoubleNullable(this Element element, BuiltInParameter builtInParameter)
        {
            Parameter parameter = element.GetParameter(builtInParameter);
            if (parameter == null || !parameter.HasValue)
            {
                return null;
            }
            return parameter.AsDouble();
        }
    }
}
