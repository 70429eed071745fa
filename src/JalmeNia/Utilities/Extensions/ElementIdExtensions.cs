using Autodesk.Revit.DB;

namespace JalmeNia.Utilities.Extensions
{
    public static class ElementIdExtensions
    {
        /// <summary>
        /// The id's number, whatever the width the Revit version stores it in.
        /// </summary>
        public static long IntOrLong(this ElementId id)
        {
            return id.Value;
        }
    }

    public static class ElementIdWrapper
    {
        public static ElementId Create(long id)
        {
            return new ElementId(id);
        }
    }
}
