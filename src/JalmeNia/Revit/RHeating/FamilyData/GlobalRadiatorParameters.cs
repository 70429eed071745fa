namespace JalmeNia.Revit.RHeating.FamilyData
{
    /// <summary>
    /// Names of the add-in's parameters (its shared parameters, the radiator catalogue columns and the Revit
    /// parameters it reads by name), of its data files, and the markers of supply and return system types.
    /// </summary>
    public static class GlobalRadiatorParameters
    {
        // Contained in the system type name of a supply / return system; set to the Russian words on Russian Revit.
        public static string supplyDirection = "Supply";
        public static string returnDirection = "Return";

        // Value of the type's classification description that marks a radiator.
        public const string descriptionRadiators = "Radiator";

        public const string SelectedParametersRadiatorsDataFile = "RHeatingSelectedParameters.xml";
        public const string RadiatorTreeControlerDataFile = "RHeatingRadiatorTreeFilter";
        public const string FamilyDataConfigurationDataFile = "RHeatingFamilyDataFilter";
        public const string RadiatorsModifyConfigurationDataFile = "RHeatingRadiatorsModifyFilter";
        public const string treeParentNodeName = "System";

        // Hidden grid columns (the row's element, the row's editable parameters); the element browser's names.
        public const string AGAElementHid_ParameterName = "AGAElementHid";
        public const string AGAElementHIDParameters_ParameterName = "AGAElementHIDParameters";

        // Pressure drops: the radiator's total, the balancing valve's (B), the radiator's (R) and the valve's at kv (V).
        // "Pressure Drop" is also the name of a pipe's own pressure drop, which balancing reads the same way.
        public const string PressureDrop_ParameterName = "Pressure Drop";
        public const string PressureDropB_ParameterName = "PressureDropB";
        public const string PressureDropR_ParameterName = "PressureDropR";
        public const string PressureDropV_ParameterName = "PressureDropV";
        public const string TotalPressureDrop_ParameterName = "TotalPressureDrop";
        public const string SupplyLinePressureDrop_ParameterName = "SupplyLinePressureDrop";
        public const string ReturnLinePressureDrop_ParameterName = "ReturnLinePressureDrop";
        public const string SupplyAndReturnLinePressureDrop_ParameterName = "SupplyAndReturnLinePressureDrop";
        public const string Balanced_ParameterName = "Balanced";
        public const string Section_ParameterName = "Section";

        public const string Flow_ParameterName = "Flow";
        public const string helpFlow_ParameterName = "HelpFlow";
        public const string helpPressure_ParameterName = "HelpPressure";
        public const string helpLength_ParameterName = "HelpLength";
        public const string IntegratedData_ParameterName = "IntegratedData";
        public const string kv_ParameterName = "kv";
        public const string kvValue_ParameterName = "kvValue";
        public const string KCoefficient_ParameterName = "KCoefficient";
        public const string Factora_ParameterName = "FactorA";
        public const string Factorb_ParameterName = "FactorB";
        public const string n_ParameterName = "n";
        public const string FSL_ParameterName = "FSL";
        public const string FactorFSL_ParameterName = "FactorFSL";
        public const string Factor_ParameterName = "Factor";
        public const string FactorTC_ParameterName = "FactorTC";
        public const string Power_ParameterName = "Power";
        public const string PowerCalculated_ParameterName = "PowerCalculated";
        // Text "ts;tr;troom", e.g. "75;65;20".
        public const string TemperatureValues_ParameterName = "TemperatureValues";

        public const string Length_ParameterName = "Length";
        public const string Depth_ParameterName = "Depth";
        public const string Height_ParameterName = "Height";
        // Also the names of these parameters in Revit's elbow families.
        public const string NominalDiameter_ParameterName = "Nominal Diameter";
        public const string NominalDiameterValues_ParameterName = "NominalDiameterValues";
        public const string CenterRadius_ParameterName = "Center Radius";
        // Supply and return connection positions; the connection types offered, text "12;24;".
        public const string SCP_ParameterName = "SCP";
        public const string RCP_ParameterName = "RCP";
        public const string ConnectionType_ParameterName = "ConnectionType";

        public const string Type_ParameterName = "Type";
        public const string TypeComments_ParameterName = "Type Comments";
        public const string TypeNumber_ParameterName = "TypeNumber";
        public const string Model_ParameterName = "Model";
        public const string Manufacturer_ParameterName = "Manufacturer";
        public const string ValveMark_ParameterName = "ValveMark";
    }
}
