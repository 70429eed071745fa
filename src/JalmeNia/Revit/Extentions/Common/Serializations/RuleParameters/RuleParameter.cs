using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;

namespace JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters
{
    /// <summary>
    /// One named value of a configuration, kept as text. Its choices come from fixed key/caption
    /// pairs or from a lookup table whose rows are found by KeyMember; the table itself is not
    /// serialized and is bound again on deserialization by TableName.
    /// </summary>
    public class RuleParameter
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public string ValueString { get; set; }
        public string DataType { get; set; }
        public List<RuleParameterKeyValue> KeyValues { get; set; } = new List<RuleParameterKeyValue>();
        public string TableName { get; set; }
        public string DisplayMember { get; set; }
        public string KeyMember { get; set; }
        public string ObjectMember { get; set; }
        public bool ReadOnly { get; set; }
        public bool Hidden { get; set; }

        [XmlIgnore]
        public DataTable Table { get; set; }

        public void AddKeyValue(string key, string caption)
        {
            KeyValues.Add(new RuleParameterKeyValue { Key = key, Caption = caption });
        }

        public void SetDataType(Type type)
        {
            DataType = type.FullName;
        }

        /// <summary>
        /// The row of the lookup table whose key is the value, or null.
        /// </summary>
        internal DataRow GetRow()
        {
            if (Table == null)
            {
                return null;
            }
            foreach (DataRow row in Table.Rows)
            {
                if (Convert.ToString(row[KeyMember]) == ValueString)
                {
                    return row;
                }
            }
            return null;
        }

        internal string GetKey(DataRow row)
        {
            return Convert.ToString(row[KeyMember]);
        }
    }

    public class RuleParameterKeyValue
    {
        public string Key { get; set; }
        public string Caption { get; set; }
    }
}
