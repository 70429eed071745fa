namespace JalmeNia.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// How a form was left (Cancel, OK, Reset), or which connector of a fitting goes onto the
    /// host connector (Single: its first, Second: its second).
    /// </summary>
    public enum FormExitCodes
    {
        Cancel,
        OK,
        Reset,
        Single,
        Second
    }
}
