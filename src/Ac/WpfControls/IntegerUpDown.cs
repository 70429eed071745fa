using System.Windows.Controls;

namespace Ac.WpfControls
{
    /// <summary>
    /// A WPF control; only created by JalmeNia.Wpf.Preload.Preloader, so that this library is loaded
    /// before XAML needs it.
    /// </summary>
    public class IntegerUpDown : Control
    {
    }
}
