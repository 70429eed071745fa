using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Autodesk.Revit.DB;

namespace JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters
{
    /// <summary>
    /// A named group of rule parameters, shown as one box of a configuration form.
    /// </summary>
    public class RuleParameterSet
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public int CaptionWidth { get; set; }
        public int ValueWidth { get; set; }
        public SizeAc VisualisationSize { get; set; }
        public List<RuleParameter> RuleParameters { get; set; }

        /// <summary>
        /// A choice among the rows of table: shown by displayMember, stored by keyMember, handing
        /// back objectMember; an empty defaultKey chooses the first row.
        /// </summary>
        public void AddRuleParameter(string name, string caption, DataTable table, string displayMember, string valueMember, string keyMember, string objectMember, string defaultKey)
        {
            RuleParameter p = new RuleParameter { Name = name, Caption = caption, Table = table, TableName = table.TableName, DisplayMember = displayMember, KeyMember = keyMember, ObjectMember = objectMember, ValueString = defaultKey };
            if (string.IsNullOrEmpty(defaultKey) && table.Rows.Count > 0)
            {
                p.ValueString = p.GetKey(table.Rows[0]);
            }
            RuleParameters.Add(p);
        }

        /// <summary>
        /// A number of the given spec, kept in the document's display unit; defaultValue is in
        /// internal units.
        /// </summary>
        public void AddRuleParameter(Document doc, string name, string caption, ForgeTypeId specTypeId, double defaultValue, bool readOnly, bool hidden)
        {
            double value = UnitUtils.ConvertFromInternalUnits(defaultValue, doc.GetUnits().GetFormatOptions(specTypeId).GetUnitTypeId());
            RuleParameter p = new RuleParameter { Name = name, Caption = caption, ValueString = value.ToString(CultureInfo.InvariantCulture), ReadOnly = readOnly, Hidden = hidden };
            p.SetDataType(typeof(double));
            RuleParameters.Add(p);
        }

        public RuleParameter GetRuleParameter(string name)
        {
            return RuleParameters?.Find(p => p.Name == name);
        }

        /// <summary>
        /// The object of the chosen lookup row (e.g. a PipeType or FamilySymbol); null for a row
        /// without one or a value no longer in the table.
        /// </summary>
        public object GetValueObject(string name)
        {
            RuleParameter p = GetRuleParameter(name);
            object value = p?.GetRow()?[p.ObjectMember];
            return value is DBNull ? null : value;
        }

        /// <summary>
        /// A length parameter in internal units; defaultValue when it is missing or not a number.
        /// </summary>
        public double GetLenghtValueDouble(Document doc, string name, double defaultValue)
        {
            double value;
            if (!double.TryParse(GetValueString(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return defaultValue;
            }
            return UnitUtils.ConvertToInternalUnits(value, doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId());
        }

        public string GetValueString(string name)
        {
            return GetRuleParameter(name)?.ValueString;
        }
    }
}
