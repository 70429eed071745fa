using System.Windows;

namespace JalmeNia.Wpf.Styles
{
    public partial class CommonTheme : ResourceDictionary, IThemeResources
    {
        public CommonTheme()
        {
            // Loads the common theme's XAML resources into this dictionary.
            InitializeComponent();
        }
    }
}
