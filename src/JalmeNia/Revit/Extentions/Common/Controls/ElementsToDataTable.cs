/*
 * Turns a list of Revit elements into a DataTable for the element browser, with one row per
 * element and one typed column per parameter name. BuildTable first collects each element's
 * instance and type parameters and settles one column type per name. It then creates the columns
 * in name order while recording parameter info, and fills the rows with values in display units.
 * ValueType and GetValue keep column types and cell values consistent, with Yes/No parameters as
 * bool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using JalmeNia.ElementExtentions;
using JalmeNia.ElementUtils;
using JalmeNia.Revit.UnitUtilities;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// A table of elements: one row per element, one column per parameter (display units; Yes/No
    /// as bool), plus the hidden columns of the row's ElementInfoCS and of the names of its
    /// writable instance parameters.
    /// </summary>
    public class ElementsToDataTable
    {
        public const string ElementColumnName = "AGAElementHid";
        public const string ParametersColumnName = "AGAElementHIDParameters";
        public const string DocumentColumnName = "Document";

        private readonly bool onlyInstanceParameters;

        public ElementsToDataTable(bool onlyInstanceParameters)
        {
            this.onlyInstanceParameters = onlyInstanceParameters;
        }

        /// <summary>
        /// Fills allParameters with every parameter name met and commonParameters with those every
        /// element has; adds the two hidden column names to hiddenColumns. With more than one
        /// document a column names each row's document.
        /// </summary>
        public DataTable BuildTable(List<ElementInfoCS> elements, HashSet<string> hiddenColumns, ref Dictionary<string, ParameterInfo> allParameters, ref Dictionary<string, ParameterInfo> commonParameters, List<Document> documents)
        {
            var rows = elements.Select(e => new KeyValuePair<ElementInfoCS, Dictionary<string, Parameter>>(e, GetParameters(e.Element))).ToList();
            // Names of the element's own parameters only, used to tell instance parameters from
            // those that come from the type.
            var instanceNames = elements.Select(e => new HashSet<string>(GetNames(e.Element))).ToList();
            var table = new DataTable();
            table.Columns.Add(ElementColumnName, typeof(ElementInfoCS));
            table.Columns.Add(ParametersColumnName, typeof(HashSet<string>));
            hiddenColumns.Add(ElementColumnName);
            hiddenColumns.Add(ParametersColumnName);
            if (documents != null && documents.Count > 1)
                table.Columns.Add(DocumentColumnName, typeof(string));

            var types = new Dictionary<string, Type>();
            foreach (var row in rows)
                foreach (var p in row.Value)
                {
                    Type type, t = ValueType(p.Value);
                    // A name whose values have different types on different elements becomes a
                    // string column and stays one. For example, double on one element and int on
                    // another gives string, and a third element's double still compares unequal to
                    // string.
                    types[p.Key] = types.TryGetValue(p.Key, out type) && type != t ? typeof(string) : t;
                }
            foreach (var name in types.Keys.OrderBy(n => n).ToList())
            {
                // A parameter whose name clashes with an existing column, such as one called
                // Document when that column was added, is dropped from types so its values are
                // skipped when rows are filled.
                if (table.Columns.Contains(name))
                {
                    types.Remove(name);
                    continue;
                }
                table.Columns.Add(name, types[name]);
                if (!allParameters.ContainsKey(name))
                    allParameters.Add(name, new ParameterInfo(name, !instanceNames[rows.FindIndex(r => r.Value.ContainsKey(name))].Contains(name), ""));
                if (!commonParameters.ContainsKey(name) && rows.All(r => r.Value.ContainsKey(name)))
                    commonParameters.Add(name, allParameters[name]);
            }

            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                var dataRow = table.NewRow();
                dataRow[ElementColumnName] = row.Key;
                // The editable set read by ElementBrowser: the element's own parameters that are
                // not read-only and do not store an ElementId.
                dataRow[ParametersColumnName] = new HashSet<string>(row.Value.Where(p => instanceNames[i].Contains(p.Key) && !p.Value.IsReadOnly && p.Value.StorageType != StorageType.ElementId).Select(p => p.Key));
                if (table.Columns.Contains(DocumentColumnName))
                    dataRow[DocumentColumnName] = Path.GetFileName(row.Key.Element.Document.PathName);
                foreach (var p in row.Value)
                {
                    if (!types.ContainsKey(p.Key))
                        continue;
                    object value = GetValue(p.Value);
                    // Missing values become DBNull; in a mixed-type column every value is written
                    // as its string form.
                    dataRow[p.Key] = value == null ? DBNull.Value : types[p.Key] == typeof(string) ? Convert.ToString(value) : value;
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }

        /// <summary>
        /// The element's parameters by name, its type's added unless only instance ones are asked
        /// for; an instance parameter wins over a type one of the same name.
        /// </summary>
        private Dictionary<string, Parameter> GetParameters(Element element)
        {
            var parameters = new Dictionary<string, Parameter>();
            var type = onlyInstanceParameters ? null : element.GetObjectTypeAsElement();
            foreach (var source in new[] { element, type })
                if (source != null)
                    foreach (Parameter p in source.Parameters)
                        if (p.Definition != null && !parameters.ContainsKey(p.Definition.Name))
                            parameters.Add(p.Definition.Name, p);
            return parameters;
        }

        private static IEnumerable<string> GetNames(Element element)
        {
            foreach (Parameter p in element.Parameters)
                if (p.Definition != null)
                    yield return p.Definition.Name;
        }

        private static bool IsYesNo(Parameter p)
        {
            // Yes/No parameters are stored as integers and told apart by their spec type.
            return p.StorageType == StorageType.Integer && p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo;
        }

        private static Type ValueType(Parameter p)
        {
            if (IsYesNo(p))
                return typeof(bool);
            // ElementId and other storage types become string columns, matching the text GetValue
            // returns for them.
            switch (p.StorageType)
            {
                case StorageType.Double: return typeof(double);
                case StorageType.Integer: return typeof(int);
                default: return typeof(string);
            }
        }

        private static object GetValue(Parameter p)
        {
            // A non-string parameter without a value gives null, hence DBNull; a string parameter
            // is read even without a value.
            if (!p.HasValue && p.StorageType != StorageType.String)
                return null;
            if (IsYesNo(p))
                return p.AsInteger() == 1;
            switch (p.StorageType)
            {
                // Internal units are converted to display units for the grid.
                case StorageType.Double: return p.AsDouble().Parameter_DUT_FromApi(p);
                case StorageType.Integer: return p.AsInteger();
                case StorageType.String: return p.AsString();
                default: return p.AsValueString();
            }
        }
    }
}
