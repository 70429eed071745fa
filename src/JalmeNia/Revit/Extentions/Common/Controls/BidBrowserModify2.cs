using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Keeps a sorted grid's rows in place while cells are changed one by one (else each change
    /// re-sorts and the remaining selected cells point at other rows), and sorts them afterwards.
    /// </summary>
    public static class BidBrowserModify2
    {
        /// <summary>
        /// When the grid is sorted: remembers the sort in orderBy and the rows in their shown order
        /// in rowOrders, and holds them in edit so that changes do not move them.
        /// </summary>
        public static void IfColumnSortedBeforeChange(DataGridView dataGridView, ref string orderBy, ref List<Tuple<DataRow, string>> rowOrders)
        {
            var table = dataGridView.DataSource as DataTable;
            if (table == null || string.IsNullOrEmpty(table.DefaultView.Sort))
                return;
            orderBy = table.DefaultView.Sort;
            rowOrders = new List<Tuple<DataRow, string>>();
            for (int i = 0; i < table.DefaultView.Count; i++)
            {
                rowOrders.Add(Tuple.Create(table.DefaultView[i].Row, i.ToString()));
                table.DefaultView[i].BeginEdit();
            }
        }

        /// <summary>
        /// Ends the edits, so the rows take their places in the sort.
        /// </summary>
        public static void IfColumnSortedAfterChange(DataGridView dataGridView, string orderBy, List<Tuple<DataRow, string>> rowOrders)
        {
            var table = dataGridView.DataSource as DataTable;
            if (table == null || string.IsNullOrEmpty(orderBy) || rowOrders == null)
                return;
            foreach (var order in rowOrders)
                order.Item1.EndEdit();
        }
    }
}
