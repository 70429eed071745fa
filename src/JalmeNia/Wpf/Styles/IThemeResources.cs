namespace JalmeNia.Wpf.Styles
{
    /// <summary>
    /// The resource dictionary of one theme (or of the resources common to all themes).
    /// </summary>
    public interface IThemeResources
    {
    }
}
