using JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters;

namespace JalmeNia.Revit.RHeating.Common
{
    /// <summary>
    /// The "add pipes to radiator connectors" configuration of this session and the document it was made for.
    /// </summary>
    public static class GlobalConstantsHeating
    {
        public static RuleParameterSetSet AddPipes2BottomConnectors_RuleParameterSetSet;
        public static string AddPipes2BottomConnectors_DocumentPathName;

        // Names of the configuration's three parameter sets.
        public const string PipesConfigurationGroup_Supply = "Supply";
        public const string PipesConfigurationGroup_Return = "Return";
        public const string PipesConfigurationGroup_Common = "Common";
    }
}
