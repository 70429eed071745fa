using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalmeNia.Common.ExtensionMethods
{
    public static class DataGridExtensions
    {
        /// <summary>
        /// For a letter key, selects and scrolls to the next row after the selected one (wrapping round)
        /// whose first column's text starts with that letter, ignoring case. Other keys do nothing.
        /// </summary>
        public static void SelectRowByKeyPress(this DataGrid dataGrid, Key key)
        {
            if (key < Key.A || key > Key.Z)
            {
                return;
            }

            var letter = ((char)('A' + (key - Key.A))).ToString();
            var firstColumn = dataGrid.Columns.OrderBy(c => c.DisplayIndex).FirstOrDefault();
            var count = dataGrid.Items.Count;
            for (var i = 1; i <= count; i++)
            {
                var item = dataGrid.Items[(dataGrid.SelectedIndex + i) % count];
                // The column's text for an item, found through its binding even when the row is not shown.
                var text = Convert.ToString(firstColumn.OnCopyingCellClipboardContent(item));
                if (text.StartsWith(letter, StringComparison.OrdinalIgnoreCase))
                {
                    dataGrid.SelectedItem = item;
                    dataGrid.ScrollIntoView(item);
                    return;
                }
            }
        }
    }
}
