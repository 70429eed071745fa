/*
 * Code-behind with no logic of its own; the control's content comes from its XAML.
 */
using System.Windows.Controls;

namespace JalmeNia.BimTreeCore.UI.Model
{
    /// <summary>
    /// フィルタタブで表示するツリービュー
    /// </summary>
    public partial class NavigationTreeView : UserControl
    {
        public NavigationTreeView()
        {
            // Loads the XAML markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
