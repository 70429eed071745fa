/*
 * Builds the filter definition for the family data browser and the set of fields chosen in it.
 * GetFilter first fills the filter with ten fields, each pairing a radiator parameter name with a
 * caption code. It then tries to read a saved selection through that filter. If the read throws or
 * returns null, it builds a default selection of five fields and writes it back through the same
 * filter. Because the outer catch swallows everything, a failure before the filter is complete
 * leaves both outputs null.
 */
using JalmeNia.Revit.Extentions.Common.Controls;
using JalmeNia.Revit.Extentions.Common.Controls.DataSerializations;
using JalmeNia.Revit.RHeating;
using System.Collections.Generic;

namespace JalmeNia.Revit.RHeating.FamilyData {
    class FamilyDataFormControler : BidBrowserControler {
        public override void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected) {
            // Out parameters must be assigned before the try, so both start as null and keep that
            // value if construction fails early.
            filter = null;
            filterSelected = null;
            try {
                ElementFilter defaulFilter = new ElementFilter();
                defaulFilter.Fields = new List<Field>();
                defaulFilter.Groups = new List<Group>();
                // The serialization name is set before DeserializeSelected and SerializeSelected
                // are called below, which run on this filter object.
                defaulFilter.SerializationName = GlobalRadiatorParameters.FamilyDataConfigurationDataFile;

                // Each Field pairs a parameter name with a caption code. The fields are added in
                // this order, and the same variable is reused for each new Field.
                Field field = new Field();
                field.Name = GlobalRadiatorParameters.Type_ParameterName;
                field.mlCode = "globalCaptionType";
                defaulFilter.Fields.Add(field);

                field = new Field();
                field.Name = GlobalRadiatorParameters.TypeComments_ParameterName;
                field.mlCode = "globalCaptionTypeComments";
                defaulFilter.Fields.Add(field);

                field = new Field();
                field.Name = GlobalRadiatorParameters.Model_ParameterName;
                field.mlCode = "globalCaptionModel";
                defaulFilter.Fields.Add(field);

                field = new Field();
                field.Name = GlobalRadiatorParameters.ValveMark_ParameterName;
                field.mlCode = "globalCaptionValveMark";
                defaulFilter.Fields.Add(field);

                field = new Field();
                field.Name = GlobalRadiatorParameters.Manufacturer_ParameterName;
                field.mlCode = "globalCaptionManufacturer";
                defaulFilter.Fields.Add(field);

                field = new Field();
                field.Name = GlobalRadiatorParameters.Length_ParameterName;
                field.mlCode = "globalCaptionLength";
                defaulFilter.Fields.Add(field);

                field = new Field();
                field.Name = GlobalRadiatorParameters.Depth_ParameterName;
                field.mlCode = "globalCaptionDepth";
                defaulFilter.Fields.Add(field);

                field = new Field();
                field.Name = GlobalRadiatorParameters.Height_ParameterName;
                field.mlCode = "globalCaptionHeight";
                defaulFilter.Fields.Add(field);

                field = new Field();
                field.Name = GlobalRadiatorParameters.Power_ParameterName;
                field.mlCode = "globalCaptionPower";
                defaulFilter.Fields.Add(field);

                field = new Field();
                field.Name = GlobalRadiatorParameters.TypeNumber_ParameterName;
                field.mlCode = "globalCaptionTypeNumber";
                defaulFilter.Fields.Add(field);
                // The filter is published before the selection step, so a later exception still
                // returns the full ten-field filter, with only filterSelected possibly left null.
                filter = defaulFilter;

                try {
                    filterSelected = filter.DeserializeSelected();
                }
                catch {
                    filterSelected = null;
                }
                if (filterSelected == null) {
                    // The default selection holds five of the ten fields and no groups. It is
                    // saved at once, so a later call can find a stored selection instead of
                    // rebuilding it.
                    filterSelected = new ElementFilterSelected();
                    filterSelected.Fields = new List<string>();
                    filterSelected.Groups = new List<string>();
                    filterSelected.Fields.Add(GlobalRadiatorParameters.Manufacturer_ParameterName);
                    filterSelected.Fields.Add(GlobalRadiatorParameters.TypeComments_ParameterName);
                    filterSelected.Fields.Add(GlobalRadiatorParameters.Type_ParameterName);
                    filterSelected.Fields.Add(GlobalRadiatorParameters.TypeNumber_ParameterName);
                    filterSelected.Fields.Add(GlobalRadiatorParameters.ValveMark_ParameterName);
                    filter.SerializeSelected(filterSelected);
                }
            }
            catch {

            }
        }
    }
}
