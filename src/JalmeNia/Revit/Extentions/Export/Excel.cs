/*
 * Writes a DataGridView to a new .xlsx workbook after the user picks a file name. Errors while
 * saving are shown in a message box, and cancelling the dialog writes nothing. Save puts the
 * visible columns, in display order, into row 1 and each visible data row below it. CellValue
 * turns each raw cell value into a typed Excel value.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;
using ClosedXML.Excel;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.Extentions.Export
{
    public static class Excel
    {
        /// <summary>
        /// Writes the grid's visible columns and rows, as shown, to an .xlsx file the user names.
        /// </summary>
        public static void ExportToExcel(DataGridView dataGridView)
        {
            var dialog = new SaveFileDialog { Filter = "Excel files (*.xlsx)|*.xlsx", FilterIndex = 1, RestoreDirectory = true };
            if (dialog.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                Save(dataGridView, dialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void Save(DataGridView dataGridView, string fileName)
        {
            // Sorting by DisplayIndex keeps the order of columns the user dragged around, not the
            // order in which they were added.
            var columns = dataGridView.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.Worksheets.Add(Localization.GetString("sheetData", "Data"));
                for (int c = 0; c < columns.Count; c++)
                    sheet.Cell(1, c + 1).Value = columns[c].HeaderText;
                // Excel rows and columns start at 1. The headers take row 1, so data starts at row
                // 2 and r only grows for rows that were written.
                int r = 2;
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    if (row.IsNewRow || !row.Visible)
                        continue;
                    for (int c = 0; c < columns.Count; c++)
                        sheet.Cell(r, c + 1).Value = CellValue(row.Cells[columns[c].Index].Value);
                    r++;
                }
                sheet.Row(1).Style.Font.Bold = true;
                workbook.SaveAs(fileName);
            }
        }

        private static XLCellValue CellValue(object value)
        {
            // A null or DBNull cell gives an empty Excel cell rather than the text "".
            if (value == null || value == DBNull.Value)
                return Blank.Value;
            if (value is bool)
                return (bool)value;
            // Every numeric type listed becomes a double, the one number type the cell takes here;
            // decimal and long values may lose precision. Any other type is written as its string.
            if (value is double || value is float || value is int || value is long || value is decimal)
                return Convert.ToDouble(value);
            return Convert.ToString(value);
        }
    }
}
