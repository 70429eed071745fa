using System.Globalization;
using System.Threading;

namespace Ac.Mui.Utils
{
    /// <summary>
    /// The culture of the current thread.
    /// </summary>
    public static class Culture
    {
        /// <summary>
        /// The thread's culture when this class was first used (the host program's).
        /// </summary>
        private static readonly CultureInfo original = Thread.CurrentThread.CurrentCulture;

        public static void ResetCurrentCultureToOriginal()
        {
            Thread.CurrentThread.CurrentCulture = original;
        }

        /// <summary>
        /// Keeps the thread's culture but formats and parses numbers as English does (decimal point, comma groups).
        /// </summary>
        public static void SetEnglishDecimalNumberFormat()
        {
            CultureInfo culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            culture.NumberFormat = CultureInfo.GetCultureInfo("en-US").NumberFormat;
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
