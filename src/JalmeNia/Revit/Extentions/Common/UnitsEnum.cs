namespace JalmeNia.Revit.Extentions.Common
{
    public static class UnitsEnum
    {
        /// <summary>
        /// Distance in feet under which two points count as the same.
        /// </summary>
        public const double EPS_XYZ = 1.0e-6;
    }
}
