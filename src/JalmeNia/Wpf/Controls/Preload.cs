namespace JalmeNia.Wpf.Controls
{
    /// <summary>
    /// Created by JalmeNia.Wpf.Preload.Preloader so that this library is loaded before XAML needs it.
    /// </summary>
    public class Preload
    {
    }
}
