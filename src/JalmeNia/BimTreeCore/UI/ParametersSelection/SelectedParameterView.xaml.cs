/*
 * Parameter-selection view whose two data-grid key handlers each forward the pressed key to the
 * SelectRowByKeyPress extension.
 */
using JalmeNia.Common.ExtensionMethods;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalmeNia.BimTreeCore.UI.ParametersSelection
{
    /// <summary>
    /// Interaction logic for SelectedParameterView.xaml
    /// </summary>
    public partial class SelectedParameterView : UserControl
    {
        public SelectedParameterView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs in the preview phase, before the grid handles the key; e.Handled is never set, so
        /// normal grid key handling still follows.
        /// </summary>
        private void AvailableParametersDatagrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (sender is DataGrid dt)
                {
                    dt.SelectRowByKeyPress(e.Key);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Works like the handler above; any exception thrown while selecting is discarded, and the
        /// key press goes on.
        /// </summary>
        private void SelectedParametersDatagrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (sender is DataGrid dt)
                {
                    
                    dt.SelectRowByKeyPress(e.Key);
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
