using Autodesk.Revit.DB;

namespace JalmeNia.ElementUtils
{
    public static class BeamUtils
    {
        /// <summary>
        /// The instance's width (its "Width", else its "Length": the run along its host) and "Height", its own or its
        /// type's, in internal units; a size the instance has no parameter for is left as it is.
        /// </summary>
        public static void GetWidthAndHeight(FamilyInstance familyInstance, ref double width, ref double height)
        {
            Parameter widthParameter = familyInstance.GetParameter("Width") ?? familyInstance.GetParameter("Length");
            Parameter heightParameter = familyInstance.GetParameter("Height");
            if (widthParameter != null)
            {
                width = widthParameter.AsDouble();
            }
            if (heightParameter != null)
            {
                height = heightParameter.AsDouble();
            }
        }
    }
}
