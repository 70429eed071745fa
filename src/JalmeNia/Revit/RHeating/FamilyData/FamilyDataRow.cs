/*
 * Wraps one line of text values together with a shared map from parameter names to column
 * positions. Values can be read by position, by name, or converted to a number or a flag using the
 * current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace JalmeNia.Revit.RHeating.FamilyData {
    public class FamilyDataRow {
        string[] dataLine;
        Dictionary<string, int> parameterIndex;
        bool replaceDecimalSeparator;

        internal FamilyDataRow(string[] dataLine, Dictionary<string, int> parameterIndex) {
            this.dataLine = dataLine;
            this.parameterIndex = parameterIndex;
            // The culture check runs once, when the row is built; later reads reuse this flag.
            replaceDecimalSeparator = (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator != ".");
        }
        public string this[int key] {
            get {
                return dataLine[key];
            }
        }
        public string this[string key] {
            get {
                // An unknown name makes the dictionary throw KeyNotFoundException.
                return dataLine[parameterIndex[key]];
            }
        }

        public double GetAsDouble(string key) {
            string val = dataLine[parameterIndex[key]];
            // For example, in a comma-decimal culture "12.5" becomes "12,5", so Double.Parse with
            // the current culture reads 12.5.
            if (replaceDecimalSeparator) {
                val = val.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            }
            return Double.Parse(val);
        }
        /// <summary>
        /// Any value above zero gives true, and zero or a negative value gives false. Text that
        /// cannot be parsed throws instead of giving false.
        /// </summary>
        public bool GetAsBool(string key) {
            if (GetAsDouble(key) > 0)
                return true;
            else
                return false;
        }
    }
}
