/*
 * Makes the current thread's culture use "." as the decimal separator and "," as the group
 * separator for numbers, currency and percentages, while keeping the culture name.
 */
using System.Globalization;
using System.Threading;

namespace JalmeNia.Revit.RHeating.Common
{
	public class NumberFormat
	{

        public static void FixDecimalSymbols()
        {
            CultureInfo cultureInfo = new CultureInfo(Thread.CurrentThread.CurrentCulture.Name);
            // A new NumberFormatInfo starts from culture-independent defaults, so the culture's
            // other number settings are replaced too. Only the current thread is affected.
            NumberFormatInfo numberFormatInfo = new NumberFormatInfo();

            numberFormatInfo.CurrencyDecimalSeparator = ".";
            numberFormatInfo.CurrencyGroupSeparator = ",";
            numberFormatInfo.NumberDecimalSeparator = ".";
            numberFormatInfo.NumberGroupSeparator = ",";
            numberFormatInfo.PercentDecimalSeparator = ".";
            numberFormatInfo.PercentGroupSeparator = ",";

            cultureInfo.NumberFormat = numberFormatInfo;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
        }

    }
}
