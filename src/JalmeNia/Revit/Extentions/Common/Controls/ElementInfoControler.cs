/*
 * Offers Family and Type as grouping fields and restores the user's saved choice. When nothing
 * usable is stored, it falls back to grouping by Family and saves that default.
 */
using System.Collections.Generic;
using JalmeNia.Revit.Extentions.Common.Controls.DataSerializations;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Groups element rows by family and type (Revit's "Family" and "Type" parameters); the choice
    /// is kept under the configuration file name.
    /// </summary>
    public class ElementInfoControler : BidBrowserControler
    {
        private readonly string configurationDataFile;

        public ElementInfoControler(string configurationDataFile)
        {
            this.configurationDataFile = configurationDataFile;
        }

        public override void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            // The choice is stored under the configuration file name given to the constructor.
            filter = new ElementFilter { SerializationName = configurationDataFile };
            filter.Fields.Add(new Field { Name = "Family", mlCode = "globalCaptionFamily" });
            filter.Fields.Add(new Field { Name = "Type", mlCode = "globalCaptionType" });
            try
            {
                // An unreadable file counts as no saved choice.
                filterSelected = filter.DeserializeSelected();
            }
            catch
            {
                filterSelected = null;
            }
            if (filterSelected == null)
            {
                filterSelected = new ElementFilterSelected { Fields = new List<string> { "Family" } };
                try
                {
                    // Saving the default lets later calls read it back; a failed save is ignored
                    // and the default is still returned.
                    filter.SerializeSelected(filterSelected);
                }
                catch { }
            }
        }
    }
}
