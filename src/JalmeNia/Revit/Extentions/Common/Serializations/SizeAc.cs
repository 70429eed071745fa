namespace JalmeNia.Revit.Extentions.Common.Serializations
{
    /// <summary>
    /// A size that XML serialization keeps (System.Drawing.Size has no public setters there).
    /// </summary>
    public class SizeAc
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public SizeAc()
        {
        }

        public SizeAc(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
