using System.Windows;

namespace JalmeNia.Wpf.Styles
{
    public partial class LightTheme : ResourceDictionary, IThemeResources
    {
        public LightTheme()
        {
            // Loads the light theme's XAML resources into this dictionary.
            InitializeComponent();
        }
    }
}
