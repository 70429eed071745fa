/*
 * A modal dialog that lists the table of distinct values it is given in a read-only grid. The user
 * picks cells and closes with OK or Cancel, and the caller reads the picks through SelectedCells
 * after ShowDialog returns.
 */
using System.Data;
using System.Windows.Forms;
using Ac.Mui;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Shows the distinct values of some columns; the user selects those to filter by.
    /// </summary>
    public class DistinctValuesForm : Form
    {
        /// <summary>
        /// The grid is read-only with multi-cell selection, so it only serves to pick any number of
        /// values across its columns.
        /// </summary>
        private readonly DataGridView dataGridView = new DataGridView
        {
            Dock = DockStyle.Fill, Name = "dataGridView", ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            SelectionMode = DataGridViewSelectionMode.CellSelect, MultiSelect = true
        };

        public DistinctValuesForm(DataTable distinctValues)
        {
            Name = "DistinctValuesForm";
            Text = Localization.GetString("DistinctValuesForm", "Distinct Values");
            Size = new System.Drawing.Size(400, 400);
            StartPosition = FormStartPosition.CenterParent;
            dataGridView.DataSource = distinctValues;
            var ok = new Button { Text = "OK", Name = "buttonOK", AutoSize = true, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = Localization.GetString("buttonCancel", "Cancel"), Name = "buttonCancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // The Fill grid is added before the bottom-docked button panel so that the panel is
            // docked first and the grid takes the space left above it.
            Controls.Add(dataGridView);
            Controls.Add(buttons);
        }

        public DataGridViewSelectedCellCollection SelectedCells => dataGridView.SelectedCells;
    }
}
