/*
 * WPF user control with no code-behind logic; its layout and bindings live in the XAML markup.
 */
using System.Windows.Controls;

namespace JalmeNia.BimTreeCore.UI.ParametersSelection
{
    /// <summary>
    /// Interaction logic for OrderItemsControlHorizontalView.xaml
    /// </summary>
    public partial class OrderItemsControlHorizontalView : UserControl
    {
        public OrderItemsControlHorizontalView()
        {
            InitializeComponent();
        }
    }
}
