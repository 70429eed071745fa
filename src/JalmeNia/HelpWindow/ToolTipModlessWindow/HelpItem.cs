namespace JalmeNia.HelpWindow.ToolTipModlessWindow
{
    /// <summary>
    /// Only created by JalmeNia.Wpf.Preload.Preloader, so that this library is loaded before XAML needs it.
    /// </summary>
    public class HelpItem
    {
    }
}
