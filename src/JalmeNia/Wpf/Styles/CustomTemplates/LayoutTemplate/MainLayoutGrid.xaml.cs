/*
 * Code-behind for a WPF user control whose content is defined in markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalmeNia.Wpf.Styles.CustomTemplates.LayoutTemplate
{
    public partial class MainLayoutGrid : System.Windows.Controls.UserControl
    {
        public MainLayoutGrid()
        {
            // Builds the markup-defined content; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
