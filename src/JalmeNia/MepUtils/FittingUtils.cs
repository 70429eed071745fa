using Autodesk.Revit.DB;

namespace JalmeNia.MepUtils
{
    public static class FittingUtils
    {
        /// <summary>
        /// An elbow joining two pipe ends that meet at one point (the routing preferences' elbow).
        /// </summary>
        public static FamilyInstance NewElbowFitting(Document document, Connector connector1, Connector connector2)
        {
            return document.Create.NewElbowFitting(connector1, connector2);
        }
    }
}
