using Autodesk.Revit.DB;

namespace JalmeNia.Revit.UnitUtilities
{
    /// <summary>
    /// Named units to Revit internal units.
    /// </summary>
    public static class UnitsToApiConversionExtensionMethods
    {
        public static double DUT_MILLIMETERS_ToApi(this double value) => value / 1000 / UnitsFromApiConversionExtensionMethods.Foot;

        public static double DUT_PASCALS_ToApi(this double value) => value * UnitsFromApiConversionExtensionMethods.Foot;

        public static double DUT_CELSIUS_ToApi(this double value) => value + UnitsFromApiConversionExtensionMethods.ZeroCelsiusInKelvin;

        public static double DUT_LITERS_PER_SECOND_ToApi(this double value) => value / 1000 / UnitsFromApiConversionExtensionMethods.CubicFoot;

        /// <summary>
        /// A value in the parameter's display unit (unitless parameters: as it is) to internal units.
        /// </summary>
        public static double Parameter_DUT_ToApi(this double value, Parameter parameter)
        {
            ForgeTypeId unit = parameter.GetUnitTypeId();
            return unit == null || !UnitUtils.IsUnit(unit) ? value : UnitUtils.ConvertToInternalUnits(value, unit);
        }
    }
}
