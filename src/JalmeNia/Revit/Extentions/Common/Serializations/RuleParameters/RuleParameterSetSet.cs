using System.Collections.Generic;
using System.Data;
using Autodesk.Revit.DB;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters
{
    /// <summary>
    /// One named configuration: the parameter sets of a form, stored as XML in the application
    /// data folder under a serialization name.
    /// </summary>
    public class RuleParameterSetSet
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public List<RuleParameterSet> Items { get; set; }

        public void Serialize(string serializationName)
        {
            ApplicationData.SerializeXml(this, serializationName + ".xml");
        }

        /// <summary>
        /// The stored configuration (only if named configurationName, when one is given), or null
        /// when nothing is stored. With a template, the template takes the stored values of its
        /// parameters and is returned, so parameters the file lacks keep their defaults. Lookup
        /// parameters are bound to the tables of lookupTables; a stored key no longer in its table
        /// falls back to the table's first row.
        /// </summary>
        public static RuleParameterSetSet Deserialize(string serializationName, string configurationName, DataSet lookupTables, Document doc, RuleParameterSetSet template)
        {
            RuleParameterSetSet stored;
            try
            {
                stored = ApplicationData.DeserializeXml(typeof(RuleParameterSetSet), serializationName + ".xml") as RuleParameterSetSet;
            }
            catch
            {
                return null;
            }
            if (stored == null || stored.Items == null || (configurationName != null && stored.Name != configurationName))
            {
                return null;
            }

            RuleParameterSetSet result = stored;
            if (template != null)
            {
                result = template;
                result.Name = stored.Name;
                foreach (RuleParameterSet set in result.Items)
                {
                    foreach (RuleParameter p in set.RuleParameters)
                    {
                        RuleParameter storedParameter = stored.GetRuleParameterSet(set.Name)?.GetRuleParameter(p.Name);
                        if (storedParameter != null)
                        {
                            p.ValueString = storedParameter.ValueString;
                        }
                    }
                }
            }

            foreach (RuleParameterSet set in result.Items)
            {
                foreach (RuleParameter p in set.RuleParameters)
                {
                    if (p.TableName == null || lookupTables == null || !lookupTables.Tables.Contains(p.TableName))
                    {
                        continue;
                    }
                    p.Table = lookupTables.Tables[p.TableName];
                    if (p.GetRow() == null && p.Table.Rows.Count > 0)
                    {
                        p.ValueString = p.GetKey(p.Table.Rows[0]);
                    }
                }
            }
            return result;
        }

        public RuleParameterSet GetRuleParameterSet(string name)
        {
            return Items.Find(s => s.Name == name);
        }
    }
}
