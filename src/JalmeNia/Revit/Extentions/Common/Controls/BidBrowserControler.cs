using JalmeNia.Revit.Extentions.Common.Controls.DataSerializations;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Tells a BidBrowser which fields it may group its rows by and which of them the user chose.
    /// </summary>
    public class BidBrowserControler
    {
        /// <summary>
        /// Both null: the browser offers no grouping.
        /// </summary>
        public virtual void GetFilter(out ElementFilter filter, out ElementFilterSelected filterSelected)
        {
            filter = null;
            filterSelected = null;
        }
    }
}
