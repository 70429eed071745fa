/*
 * Supplies the radiator browser's element filter: one field for the section parameter, with the
 * chosen fields stored under the radiator tree data file. A saved selection is loaded when
 * possible. Otherwise a default that selects only the section field is created and saved.
 */
using System.Collections.Generic;
using JalmeNia.Revit.Extentions.Common.Controls;
using Autodesk.Revit.UI;
using JalmeNia.Revit.Extentions.Common.Controls.DataSerializations;
using JalmeNia.Revit.RHeating.FamilyData;

namespace JalmeNia.Revit.RHeating.Balance
{
    public class RadiatorTreeControler : BidBrowserControler
    {
        /// <summary>
        /// Get filter for radiator selection
        /// </summary>
        public override void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            // Both outputs start null, so an exception below, swallowed by the outer catch, leaves
            // the caller with nulls or with a filter but no selection.
            filter = null;
            filterSelected = null;
            try
            {
                ElementFilter ff = new ElementFilter();
                ff.Fields = new List<JalmeNia.Revit.Extentions.Common.Controls.DataSerializations.Field>();
                ff.Groups = new List<JalmeNia.Revit.Extentions.Common.Controls.DataSerializations.Group>();
                ff.SerializationName = GlobalRadiatorParameters.RadiatorTreeControlerDataFile;

                JalmeNia.Revit.Extentions.Common.Controls.DataSerializations.Field f = new JalmeNia.Revit.Extentions.Common.Controls.DataSerializations.Field();
                f.Name = GlobalRadiatorParameters.Section_ParameterName;
                f.mlCode = "globalCaptionSection";
                ff.Fields.Add(f);
                filter = ff;
                try
                {
                    // A read failure is treated like an absent file and falls through to the
                    // default below.
                    filterSelected = ff.DeserializeSelected();
                }
                catch
                {
                    filterSelected = null;
                }
                if (filterSelected == null)
                {
                    filterSelected = new ElementFilterSelected();
                    filterSelected.Fields = new List<string>();
                    filterSelected.Groups = new List<string>();
                    filterSelected.Fields.Add(GlobalRadiatorParameters.Section_ParameterName);
                    // Saving the default means the next call finds it instead of rebuilding it.
                    filter.SerializeSelected(filterSelected);
                }
            }
            catch
            {
            }
        }
    }
}
