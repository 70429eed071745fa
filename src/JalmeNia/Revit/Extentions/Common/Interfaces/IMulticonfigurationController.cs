using JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters;

namespace JalmeNia.Revit.Extentions.Common.Interfaces
{
    /// <summary>
    /// Names and stores the configuration that a multiconfiguration control shows.
    /// </summary>
    public interface IMulticonfigurationController
    {
        bool ChangeConfigurationName(string newName);

        string GetConfigurationName();

        void UpdateXml(RuleParameterSetSet ruleParameterSetSet, bool init = false, string name = "Default", bool serialize = true);

        IDefaultConfigurationControler DefaultConfiguration { get; set; }
    }
}
