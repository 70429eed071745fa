using Autodesk.Revit.DB;

namespace JalmeNia.Revit.UnitUtilities
{
    /// <summary>
    /// Revit internal units (ft, ft³/s, kg/(ft·s²), K, kg·ft²/s³, kg/ft³, ft/s) to named units.
    /// </summary>
    public static class UnitsFromApiConversionExtensionMethods
    {
        internal const double Foot = 0.3048;
        internal const double CubicFoot = Foot * Foot * Foot;
        internal const double ZeroCelsiusInKelvin = 273.15;

        public static double DUT_METERS_FromApi(this double value) => value * Foot;

        public static double DUT_METERS_PER_SECOND_FromApi(this double value) => value * Foot;

        public static double DUT_LITERS_PER_SECOND_FromApi(this double value) => value * CubicFoot * 1000;

        public static double DUT_KILOGRAMS_PER_CUBIC_METER_FromApi(this double value) => value / CubicFoot;

        public static double DUT_CELSIUS_FromApi(this double value) => value - ZeroCelsiusInKelvin;

        public static double DUT_WATTS_FromApi(this double value) => value * Foot * Foot;

        /// <summary>
        /// A pressure in the document's display unit for piping pressure.
        /// </summary>
        public static double Document_Pressure_DUT_FromApi(this double value, Document document)
        {
            return UnitUtils.ConvertFromInternalUnits(value, document.GetUnits().GetFormatOptions(SpecTypeId.PipingPressure).GetUnitTypeId());
        }

        /// <summary>
        /// Watts from a value in the parameter's display unit.
        /// </summary>
        public static double Parameter_Dut_To_DUT_WATTS(this double value, Parameter parameter)
        {
            return value.Parameter_DUT_ToApi(parameter).DUT_WATTS_FromApi();
        }

        /// <summary>
        /// A flow in litres per second expressed in the parameter's display unit.
        /// </summary>
        public static double Parameter_Dut_To_DUT_LITERS_PER_SECOND(this double value, Parameter parameter)
        {
            return value.DUT_LITERS_PER_SECOND_ToApi().Parameter_DUT_FromApi(parameter);
        }

        internal static double Parameter_DUT_FromApi(this double value, Parameter parameter)
        {
            ForgeTypeId unit = parameter.GetUnitTypeId();
            return unit == null || !UnitUtils.IsUnit(unit) ? value : UnitUtils.ConvertFromInternalUnits(value, unit);
        }
    }
}
