using System.Windows;

namespace JalmeNia.Wpf.Styles
{
    public partial class DarkTheme : ResourceDictionary, IThemeResources
    {
        public DarkTheme()
        {
            // Loads the dark theme's XAML resources into this dictionary.
            InitializeComponent();
        }
    }
}
