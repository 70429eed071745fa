/*
 * Shows a grid of the source grid's visible columns, in display order, with a width for each, plus
 * one row height; OK then writes the table into the Revit model. The constructor builds the width
 * grid from VisibleColumns, and Draw calls VisibleColumns again, so row i of the width grid gives
 * the width of column i of the drawn table. buttonOK_Click opens a transaction around Draw unless
 * one is already open. The form closes with OK only when drawing succeeds; on an error it stays
 * open and shows the message.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.Mui;
using JalmeNia.Revit.UnitUtilities;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.Extentions.DrawDataTable
{
    /// <summary>
    /// Asks the column widths and row height (mm) of a grid's visible columns and rows, then
    /// draws them as text notes in the active view (under the title, when given).
    /// </summary>
    public class TableDataFormatForm : System.Windows.Forms.Form
    {
        private readonly DataGridView source;
        private readonly UIApplication uiApp;
        private readonly string title;
        private readonly DataGridView columns = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, Name = "dataGridViewColumns" };
        private readonly NumericUpDown rowHeight = new NumericUpDown { Minimum = 1, Maximum = 100, Value = 8, DecimalPlaces = 1, Name = "numericRowHeight" };

        public TableDataFormatForm(DataGridView dataGridView, UIApplication uiApp, string title)
        {
            source = dataGridView;
            this.uiApp = uiApp;
            this.title = title;
            Name = "TableDataFormatForm";
            Text = Localization.GetString("TableDataFormatForm", "Draw Table");
            Size = new System.Drawing.Size(360, 400);
            StartPosition = FormStartPosition.CenterParent;
            columns.Columns.Add("Column", Localization.GetString("columnColumn", "Column"));
            columns.Columns.Add(new DataGridViewTextBoxColumn { Name = "Width", HeaderText = Localization.GetString("columnWidth", "Width [mm]"), ValueType = typeof(double) });
            columns.Columns[0].ReadOnly = true;
            // Each starting width is the column's pixel width divided by 4, rounded to 0.1; for
            // example, a column 100 pixels wide is offered as 25.
            foreach (var column in VisibleColumns())
                columns.Rows.Add(column.HeaderText, Math.Round(column.Width / 4.0, 1));

            var ok = new Button { Text = "OK", Name = "buttonOK", AutoSize = true };
            ok.Click += buttonOK_Click;
            var cancel = new Button { Text = Localization.GetString("buttonCancel", "Cancel"), Name = "buttonCancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            CancelButton = cancel;
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            bottom.Controls.AddRange(new Control[] { cancel, ok, rowHeight, new Label { Text = Localization.GetString("labelRowHeight", "Row height [mm]"), AutoSize = true } });
            Controls.Add(columns);
            Controls.Add(bottom);
        }

        private System.Collections.Generic.List<DataGridViewColumn> VisibleColumns()
        {
            return source.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            var document = uiApp.ActiveUIDocument.Document;
            // A document that is already modifiable is inside a transaction the caller opened, so
            // the notes join that one; otherwise the form opens its own, named after the form
            // caption.
            var transaction = document.IsModifiable ? null : new Transaction(document, Text);
            try
            {
                transaction?.Start();
                Draw(document);
                transaction?.Commit();
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // Rolls back only a transaction that this method started and that is still open,
                // so the caller's transaction and a finished commit are left untouched.
                if (transaction != null && transaction.GetStatus() == TransactionStatus.Started)
                    transaction.RollBack();
                MessageBox.Show(ex.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void Draw(Document document)
        {
            var view = document.ActiveView;
            var typeId = document.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
            // Every line moves down by the same step: the row height from the up-down box,
            // converted with DUT_MILLIMETERS_ToApi.
            double height = ((double)rowHeight.Value).DUT_MILLIMETERS_ToApi();
            // Rows grow downward from y = 0. With a title and a height of 8, the title sits at 0,
            // the header at -8, and the first data row at -16, in converted units.
            double y = 0;
            if (!string.IsNullOrEmpty(title))
            {
                TextNote.Create(document, view.Id, new XYZ(0, y, 0), title, typeId);
                y -= height;
            }
            var visible = VisibleColumns();
            // The header texts come first, then one array per visible row, skipping the new-row
            // placeholder. Cells hold the formatted text in visible-column order, so the notes
            // show what the grid displays.
            var rows = new[] { visible.Select(c => c.HeaderText).ToArray() }.Concat(source.Rows.Cast<DataGridViewRow>()
                .Where(r => r.Visible && !r.IsNewRow).Select(r => visible.Select(c => Convert.ToString(r.Cells[c.Index].FormattedValue)).ToArray()));
            foreach (var cells in rows)
            {
                double x = 0;
                for (int i = 0; i < cells.Length; i++)
                {
                    TextNote.Create(document, view.Id, new XYZ(x, y, 0), cells[i], typeId);
                    // Each cell starts where the previous width ended. An emptied width cell
                    // converts to 0, so the next note starts at the same x.
                    x += Convert.ToDouble(columns.Rows[i].Cells["Width"].Value).DUT_MILLIMETERS_ToApi();
                }
                y -= height;
            }
        }
    }
}
