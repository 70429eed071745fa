/*
 * WPF user control whose content and behavior come entirely from its XAML markup.
 */
using System.Windows.Controls;

namespace JalmeNia.BimTreeCore.UI.ParametersSelection
{
    /// <summary>
    /// Interaction logic for AddRemoveItemsControlView.xaml
    /// </summary>
    public partial class AddRemoveItemsControlView : UserControl
    {
        public AddRemoveItemsControlView()
        {
            InitializeComponent();
        }
    }
}
