using System.Windows;

namespace JalmeNia.Wpf.Controls
{
    public partial class SharedResourceDictionary : ResourceDictionary
    {
        public SharedResourceDictionary()
        {
            // Loads the XAML content; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
