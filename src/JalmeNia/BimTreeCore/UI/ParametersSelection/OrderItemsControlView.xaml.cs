/*
 * WPF user control whose code-behind only loads its XAML-defined layout and adds no logic of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalmeNia.BimTreeCore.UI.ParametersSelection
{
    /// <summary>
    /// Interaction logic for OrderItemsControlView.xaml
    /// </summary>
    public partial class OrderItemsControlView : UserControl
    {
        public OrderItemsControlView()
        {
            InitializeComponent();
        }
    }
}
