/*
 * Lets the multi-configuration interface rename and read the pipe rule parameter set held by a
 * FormRuleParameterSetSet. Changes are saved under the serialization name given at construction.
 * Renaming first refreshes the form's sets, then sets the name and serializes through UpdateXml.
 */
using JalmeNia.Revit.Extentions.Common.Interfaces;
using JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters;
using JalmeNia.Revit.Extentions.Common.Forms;
using System;

namespace JalmeNia.Revit.RHeating.Controllers
{
    internal class PipesMulticonfigurationController : IMulticonfigurationController
    {
        private FormRuleParameterSetSet _formRuleParameterSetSet;
        private string _serializationName;
        /// <summary>
        /// Reachable only through the explicit interface property, and null until a caller assigns
        /// it.
        /// </summary>
        private IDefaultConfigurationControler _defaultConfigurationControler;

        public PipesMulticonfigurationController(FormRuleParameterSetSet formRuleParameterSetSet, string serializationName)
        {
            _formRuleParameterSetSet = formRuleParameterSetSet;
            _serializationName=serializationName;
        }
        /// <summary>
        /// Returns false instead of throwing when refreshing, renaming or serializing fails. If
        /// serializing fails after the name is set, the new name stays in memory unsaved.
        /// </summary>
        public bool ChangeConfigurationName(string newName)
        {
            try
            {
                _formRuleParameterSetSet.RefreshSets();

                UpdateXml(_formRuleParameterSetSet.RuleParameterSetSet, true, newName, true);

               return true;
            }
            catch (Exception ex) { }

            return false;
        }

        /// <summary>
        /// Returns an empty string if the set cannot be read, for example when it is null.
        /// </summary>
        public string GetConfigurationName()
        {
            try
            {
                return _formRuleParameterSetSet.RuleParameterSetSet.Name;
            }
            catch (Exception ex)
            {

            }

            return string.Empty;
        }

        /// <summary>
        /// init decides whether the name is overwritten, and serialize decides whether the set is
        /// written under _serializationName; with both false, nothing happens.
        /// </summary>
        public void UpdateXml(RuleParameterSetSet ruleParameterSetSet, bool init = false, string name = "Default", bool serialize = true)
        {
            if (init)
            {
                ruleParameterSetSet.Name = name;
            }

            if (serialize)
            {
                ruleParameterSetSet.Serialize(_serializationName);
            }
        }

        IDefaultConfigurationControler IMulticonfigurationController.DefaultConfiguration
        {
            get
            {
                return _defaultConfigurationControler;
            }

            set
            {
                _defaultConfigurationControler = value;
            }
        }
    }
}
