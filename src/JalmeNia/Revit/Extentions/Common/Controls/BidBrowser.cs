/*
 * Builds a Windows Forms control in code: a split panel holding a group tree and a data grid, a
 * five-column button bar below them, and a context menu on the grid. Init takes the table and asks
 * the controler for the fields that can be grouped on and the ones the user chose. Refresh builds
 * the tree from those fields. ShowRows then binds a fresh copy of the rows that belong to the
 * selected node and pass rowFilter. Menu filters set rowFilter and rebind; selecting a node or
 * refreshing clears it. Grid edits reach DataTable through the copy table's ColumnChanged handler
 * and newOldRows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Ac.Mui;
using JalmeNia.Revit.Extentions.Common.Controls.DataSerializations;
using JalmeNia.Revit.Extentions.Export;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Grid over a DataTable with a tree that groups its rows by the group fields of the
    /// controler, row filters from the context menu and a button bar (tableLayoutPanel4) that the
    /// host form may add its own buttons to (column 4). The grid shows copies of the rows of
    /// DataTable (NewOldRows maps each copy to its row); edits of a copy are written to its row.
    /// </summary>
    public class BidBrowser : UserControl
    {
        public TableLayoutPanel tableLayoutPanel4;
        private readonly SplitContainer splitContainer;
        private readonly TreeView treeViewGroups;
        private readonly DataGridView dataGridView;
        private readonly ContextMenuStrip contextMenu;
        private readonly Button buttonGroups;
        /// <summary>
        /// Keys are the copy rows of the table bound now. ShowRows clears and refills it on every
        /// call, so a copy from an earlier binding is no longer found.
        /// </summary>
        private readonly Dictionary<DataRow, DataRow> newOldRows = new Dictionary<DataRow, DataRow>();
        /// <summary>
        /// Both objects come from the controler in Init. filter offers the fields that can be
        /// grouped on, and filterSelected holds the names the user chose. buttonGroups_Click saves
        /// a new choice through filter.
        /// </summary>
        private ElementFilter filter;
        private ElementFilterSelected filterSelected;
        /// <summary>
        /// Holds original DataTable rows, not copies; null means no row filter. Selecting a tree
        /// node, Refresh and Remove All Filters set it back to null.
        /// </summary>
        private HashSet<DataRow> rowFilter;

        public BidBrowser()
        {
            // Users cannot add or delete rows in the grid; rows are only removed through
            // DeleteRows, which works on DataTable.
            dataGridView = new DataGridView { Dock = DockStyle.Fill, Name = "dataGridView", AllowUserToAddRows = false, AllowUserToDeleteRows = false };
            treeViewGroups = new TreeView { Dock = DockStyle.Fill, Name = "treeViewGroups", HideSelection = false };
            // Choosing another group drops any row filter, so the grid shows the whole group.
            treeViewGroups.AfterSelect += (s, e) => { rowFilter = null; ShowRows(); };
            // The tree starts hidden; Refresh shows it only when there is at least one group
            // field.
            splitContainer = new SplitContainer { Dock = DockStyle.Fill, Panel1Collapsed = true };
            splitContainer.Panel1.Controls.Add(treeViewGroups);
            splitContainer.Panel2.Controls.Add(dataGridView);

            GenericButton = NewButton("GenericButton", "");
            GenericButton.Visible = false;
            GenericButton1 = NewButton("GenericButton1", Localization.GetString("buttonExcel", "Export to Excel"));
            GenericButton1.Click += (s, e) => Excel.ExportToExcel(dataGridView);
            buttonGroups = NewButton("buttonGroups", Localization.GetString("buttonGroups", "Group By..."));
            // Init shows this button only when filter offers at least one field.
            buttonGroups.Visible = false;
            buttonGroups.Click += buttonGroups_Click;
            tableLayoutPanel4 = new TableLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, ColumnCount = 5, RowCount = 1, Name = "tableLayoutPanel4" };
            // Column 3 takes all spare width, so the three built-in buttons sit at the left and a
            // host button placed in column 4 sits at the right edge.
            for (int i = 0; i < 5; i++)
                tableLayoutPanel4.ColumnStyles.Add(i == 3 ? new ColumnStyle(SizeType.Percent, 100F) : new ColumnStyle());
            tableLayoutPanel4.Controls.Add(GenericButton, 0, 0);
            tableLayoutPanel4.Controls.Add(GenericButton1, 1, 0);
            tableLayoutPanel4.Controls.Add(buttonGroups, 2, 0);

            var main = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2 };
            main.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            main.RowStyles.Add(new RowStyle());
            main.Controls.Add(splitContainer, 0, 0);
            main.Controls.Add(tableLayoutPanel4, 0, 1);
            Controls.Add(main);

            contextMenu = new ContextMenuStrip { Name = "GridContextMenu" };
            AddMenuItem("menuItemChangeValue", "Change Value", ChangeValue);
            // The item is created hidden, and its Visible flag is never changed here.
            // contextMenu_Opening still sets its Enabled state, so the item works as soon as a
            // host makes it visible through GridContextMenu.
            AddMenuItem("menuItemDeleteRows", "Delete Rows", DeleteRows).Visible = false;
            contextMenu.Items.Add(new ToolStripSeparator());
            AddMenuItem("menuItemSelectColumn", "Select Column", SelectColumn);
            AddMenuItem("menuItemfilterBySelectedData", "Filter by Selected Data", (s, e) => FilterByCells(dataGridView.SelectedCells.Cast<DataGridViewCell>().ToList()));
            AddMenuItem("menuItemdistinctValuesInColumn", "Distinct Values in Column", DistinctValues);
            // Only the row filter is dropped; the selected group stays.
            AddMenuItem("menuItemRemoveAllFilters", "Remove All Filters", (s, e) => { rowFilter = null; ShowRows(); });
            contextMenu.Items.Add(new ToolStripSeparator());
            AddMenuItem("menuItemCopyToClipboard", "Copy to Clipboard", CopyToClipboard);
            contextMenu.Opening += contextMenu_Opening;
            dataGridView.ContextMenuStrip = contextMenu;
        }

        /// <summary>
        /// The rows the browser shows (the designer sets it null until Init).
        /// </summary>
        public DataTable DataTable { get; set; }
        public DataGridView DataGridView => dataGridView;
        public ContextMenuStrip GridContextMenu => contextMenu;
        /// <summary>
        /// Hidden until the host gives it a text and a click handler.
        /// </summary>
        public Button GenericButton { get; }
        public Button GenericButton1 { get; }
        /// <summary>
        /// Names of the chosen group fields that are columns of DataTable, in grouping order.
        /// </summary>
        public List<string> GroupFields { get; } = new List<string>();
        /// <summary>
        /// Row shown in the grid → its row in DataTable.
        /// </summary>
        public IDictionary<DataRow, DataRow> NewOldRows => newOldRows;

        /// <summary>
        /// Both filter fields are reset before the controler is asked for new values. A null
        /// controler, or one that returns nulls, therefore gives a browser with no grouping and no
        /// group button.
        /// </summary>
        public void Init(UIApplication uiApp, DataTable dataTable, BidBrowserControler controler)
        {
            DataTable = dataTable;
            filter = null;
            filterSelected = null;
            controler?.GetFilter(out filter, out filterSelected);
            buttonGroups.Visible = filter != null && filter.Fields != null && filter.Fields.Count > 0;
            // SetGroupFields must run before Refresh, because Refresh builds the tree from
            // GroupFields.
            SetGroupFields();
            Refresh();
        }

        /// <summary>
        /// Rebuilds the group tree and the grid from DataTable; row filters are dropped.
        /// </summary>
        public new void Refresh()
        {
            // The selected node's path is made of its captions. It is kept so the same group is
            // selected again after the rebuild if it still exists; otherwise the root is selected.
            string path = treeViewGroups.SelectedNode?.FullPath;
            treeViewGroups.BeginUpdate();
            treeViewGroups.Nodes.Clear();
            if (DataTable != null)
            {
                // The root "All" node has no Tag, so ShowRows takes every row of DataTable for it.
                var root = treeViewGroups.Nodes.Add(Localization.GetString("nodeAll", "All"));
                // The root's children are built level by level from GroupFields.
                AddGroupNodes(root.Nodes, DataTable.Rows.Cast<DataRow>().ToList(), 0);
                root.Expand();
                treeViewGroups.SelectedNode = FindNode(treeViewGroups.Nodes, path) ?? root;
            }
            treeViewGroups.EndUpdate();
            splitContainer.Panel1Collapsed = GroupFields.Count == 0;
            rowFilter = null;
            ShowRows();
        }

        /// <summary>
        /// Keeps, of the rows now shown, those the predicate passes (it gets the shown DataRow).
        /// </summary>
        public void FilterRows(Predicate<object> showRow)
        {
            // The predicate sees only the rows shown now, so filters stack. Each kept copy is
            // mapped back to its DataTable row through newOldRows. A null predicate keeps nothing,
            // which empties the grid.
            var kept = new HashSet<DataRow>();
            foreach (DataGridViewRow r in dataGridView.Rows)
            {
                // The grid is bound to a DataTable, so each bound item is a DataRowView over a
                // copy row.
                var row = ((DataRowView)r.DataBoundItem).Row;
                if (showRow != null && showRow(row))
                    kept.Add(newOldRows[row]);
            }
            rowFilter = kept;
            ShowRows();
        }

        private void SetGroupFields()
        {
            GroupFields.Clear();
            // A chosen name is kept only if it is a column of DataTable and a field of filter;
            // duplicates are removed. Example: chosen [Level, Level, Mark] with no Mark column
            // gives [Level]. Because of this rule, buttonGroups_Click can look up every entry by
            // name.
            if (filterSelected?.Fields != null && DataTable != null)
                GroupFields.AddRange(filterSelected.Fields.Where(f => DataTable.Columns.Contains(f) && filter.Fields.Any(x => x.Name == f)).Distinct());
        }

        private void AddGroupNodes(TreeNodeCollection nodes, List<DataRow> rows, int level)
        {
            // Recursion stops after the last group field, so the tree below the root is as deep as
            // GroupFields is long.
            if (level >= GroupFields.Count)
                return;
            string fieldName = GroupFields[level];
            // The caption is the localized text for the field's mlCode; the field name is the
            // fallback.
            string caption = Localization.GetString(filter.Fields.First(f => f.Name == fieldName).mlCode, fieldName);
            // Rows are grouped by the text of the value, and null or DBNull both group under an
            // empty key. Groups are sorted as text, so "10" comes before "9".
            foreach (var group in rows.GroupBy(r => Convert.ToString(r[fieldName])).OrderBy(g => g.Key))
            {
                var node = nodes.Add(caption + ": " + group.Key);
                // The Tag holds exactly the group's rows, which ShowRows displays. The child nodes
                // split these rows again by the next field. Example: with fields [Level, Type], a
                // path is All > Level: L1 > Type: A.
                node.Tag = group.ToList();
                AddGroupNodes(node.Nodes, (List<DataRow>)node.Tag, level + 1);
            }
        }

        /// <summary>
        /// Searches depth first and returns the first node with that path. A null path matches no
        /// node, so Refresh falls back to the root.
        /// </summary>
        private static TreeNode FindNode(TreeNodeCollection nodes, string path)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.FullPath == path)
                    return node;
                var found = FindNode(node.Nodes, path);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Binds to the grid a copy of the rows of the selected group that pass the row filter,
        /// keeping the grid's sort.
        /// </summary>
        private void ShowRows()
        {
            // The sort of the currently bound table is read before it is replaced, so the user's
            // column sort survives the rebinding.
            string sort = (dataGridView.DataSource as DataTable)?.DefaultView.Sort;
            newOldRows.Clear();
            if (DataTable == null)
            {
                dataGridView.DataSource = null;
                return;
            }
            // With no selection, or with the root selected, there is no row list, so every row of
            // DataTable is a candidate.
            var groupRows = treeViewGroups.SelectedNode?.Tag as List<DataRow>;
            var inGroup = groupRows == null ? null : new HashSet<DataRow>(groupRows);
            // Clone copies the columns but not the rows.
            var shown = DataTable.Clone();
            foreach (DataRow row in DataTable.Rows)
            {
                // A row must pass both tests: it belongs to the selected group (if any) and to
                // rowFilter (if any).
                if ((inGroup != null && !inGroup.Contains(row)) || (rowFilter != null && !rowFilter.Contains(row)))
                    continue;
                var copy = shown.NewRow();
                // Only the values are copied; the copy row is a separate DataRow in the shown
                // table.
                copy.ItemArray = row.ItemArray;
                shown.Rows.Add(copy);
                newOldRows[copy] = row;
            }
            // The copies are marked unchanged, so the shown table starts with no pending changes.
            shown.AcceptChanges();
            // The handler is attached only after the copies are filled, so filling them writes
            // nothing back. From here on, each edit of a copy is written to its original with the
            // proposed value.
            shown.ColumnChanged += (s, e) =>
            {
                DataRow old;
                // A copy from an earlier binding is not in the map and is ignored, as is a column
                // the original table no longer has.
                if (newOldRows.TryGetValue(e.Row, out old) && old.Table.Columns.Contains(e.Column.ColumnName))
                    old[e.Column.ColumnName] = e.ProposedValue;
            };
            if (!string.IsNullOrEmpty(sort))
                try { shown.DefaultView.Sort = sort; } catch { }
            dataGridView.DataSource = shown;
        }

        private void buttonGroups_Click(object sender, EventArgs e)
        {
            // Every field of filter is offered as a ParameterInfo keyed by its name and captioned
            // with its localized text. The current GroupFields are passed as the preselection, in
            // their grouping order.
            var fields = filter.Fields.ToDictionary(f => f.Name, f => new JalmeNia.ElementExtentions.ParameterInfo(f.Name, false, Localization.GetString(f.mlCode, f.Name)));
            var selected = GroupFields.Select(f => fields[f]).ToList();
            var form = new SelectElementsForm(fields, fields, selected);
            if (form.ShowDialog() != DialogResult.OK)
                return;
            // A selection object is created the first time the user chooses fields.
            if (filterSelected == null)
                filterSelected = new ElementFilterSelected();
            // The order of the returned parameters becomes the grouping order.
            filterSelected.Fields = form.SelectedParameters.Select(p => p.Name).ToList();
            // If saving fails, the error is shown, but the new choice is still applied by the
            // steps below for the rest of the session.
            try
            {
                filter.SerializeSelected(filterSelected);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            SetGroupFields();
            Refresh();
        }

        private Button NewButton(string name, string text)
        {
            // Buttons are at least 80 pixels wide and grow to fit longer text.
            return new Button { Name = name, Text = text, AutoSize = true, MinimumSize = new System.Drawing.Size(80, 0), UseVisualStyleBackColor = true };
        }

        private ToolStripMenuItem AddMenuItem(string name, string text, EventHandler click)
        {
            // The item's name is also its localization key, and the given text is the fallback.
            // The item is returned so that a caller can hide it.
            var item = new ToolStripMenuItem(Localization.GetString(name, text)) { Name = name };
            item.Click += click;
            contextMenu.Items.Add(item);
            return item;
        }

        private List<DataGridViewColumn> SelectedColumns()
        {
            // Returns each column of the selected cells once, in the order they first occur.
            return dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningColumn).Distinct().ToList();
        }

        private void contextMenu_Opening(object sender, CancelEventArgs e)
        {
            var columns = SelectedColumns();
            var cells = dataGridView.SelectedCells.Cast<DataGridViewCell>();
            // Change Value is enabled only when the selected cells lie in one column and none of
            // the grid, that column or those cells is read-only. Example: cells from two columns
            // disable it.
            contextMenu.Items["menuItemChangeValue"].Enabled = columns.Count == 1 && !dataGridView.ReadOnly && !columns[0].ReadOnly && !cells.Any(c => c.ReadOnly);
            contextMenu.Items["menuItemSelectColumn"].Enabled = columns.Count == 1;
            contextMenu.Items["menuItemfilterBySelectedData"].Enabled = columns.Count > 0;
            contextMenu.Items["menuItemdistinctValuesInColumn"].Enabled = columns.Count > 0;
            // Delete Rows is enabled as soon as any cell is selected; columns.Count > 0 means the
            // same thing here.
            contextMenu.Items["menuItemDeleteRows"].Enabled = columns.Count > 0;
        }

        /// <summary>
        /// Gives every writable selected cell the value asked from the user.
        /// </summary>
        private void ChangeValue(object sender, EventArgs e)
        {
            if (dataGridView.SelectedCells.Count == 0)
                return;
            // The dialog is given the first selected cell.
            var form = new FormGetValue(Localization.GetString("globalCaptionChangeValue", "Change Value"), dataGridView.SelectedCells[0]);
            if (form.ShowDialog() != DialogResult.OK)
                return;
            string orderBy = "";
            var rowOrders = new List<Tuple<DataRow, string>>();
            // The sort state is captured before the edit and restored after it, so both calls must
            // get the same orderBy and rowOrders.
            BidBrowserModify2.IfColumnSortedBeforeChange(dataGridView, ref orderBy, ref rowOrders);
            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
                if (!cell.ReadOnly)
                    cell.Value = form.ReturnValue;
            BidBrowserModify2.IfColumnSortedAfterChange(dataGridView, orderBy, rowOrders);
        }

        /// <summary>
        /// Removes the rows of the selected cells from DataTable.
        /// </summary>
        private void DeleteRows(object sender, EventArgs e)
        {
            // Each selected cell is mapped to its DataTable row through newOldRows. Several cells
            // in one row give that row only once.
            var rows = dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => newOldRows[((DataRowView)c.OwningRow.DataBoundItem).Row]).Distinct().ToList();
            // Refresh clears rowFilter, so the filter is saved here and applied again afterwards.
            // Deleted rows in it are no longer in DataTable, so they are not shown.
            var kept = rowFilter;
            foreach (var row in rows)
                DataTable.Rows.Remove(row);
            // The tree is rebuilt because deleting rows can empty a group or change its rows.
            Refresh();
            if (kept != null)
            {
                rowFilter = kept;
                ShowRows();
            }
        }

        private void SelectColumn(object sender, EventArgs e)
        {
            // The first visible column among the selected ones is used. Its cell in every shown
            // row is added to the current selection.
            var column = SelectedColumns().FirstOrDefault(c => c.Visible);
            if (column != null)
                foreach (DataGridViewRow row in dataGridView.Rows)
                    row.Cells[column.Index].Selected = true;
        }

        private void CopyToClipboard(object sender, EventArgs e)
        {
            // The clipboard is cleared first, so an empty selection leaves it empty instead of
            // holding older content.
            Clipboard.Clear();
            if (dataGridView.SelectedCells.Count > 0)
                Clipboard.SetDataObject(dataGridView.GetClipboardContent());
        }

        /// <summary>
        /// Keeps the rows that, in each column of the cells, equal one of that column's cells.
        /// </summary>
        private void FilterByCells(List<DataGridViewCell> cells)
        {
            // Cells are grouped by the DataPropertyName of their column and compared with the
            // row's value in that field. Matching is OR within one column and AND across columns.
            // Example: selecting Level L1, Level L2 and Type A keeps the rows on L1 or L2 that are
            // of type A.
            var byColumn = cells.GroupBy(c => c.OwningColumn.DataPropertyName).ToList();
            // Equals compares the values as objects, so a value of a different type does not match
            // even if it prints the same.
            FilterRows(o => byColumn.All(g => g.Any(c => Equals(((DataRow)o)[g.Key], c.Value))));
        }

        private void DistinctValues(object sender, EventArgs e)
        {
            // Hidden columns are left out.
            var columns = SelectedColumns().Where(c => c.Visible).ToList();
            var table = new DataTable();
            foreach (var column in columns)
            {
                table.Columns.Add(column.DataPropertyName, column.ValueType ?? typeof(object));
                // Values come from the rows shown now. Null and DBNull are skipped, and each value
                // appears once, in sorted order.
                var values = dataGridView.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[column.Index].Value)
                    .Where(v => v != null && v != DBNull.Value).Distinct().OrderBy(v => v).ToList();
                // The columns are filled side by side: row i holds the i-th value of each column,
                // and rows are added as the longest list needs them. Example: Level with 3 values
                // and Type with 5 give 5 rows, and the last 2 rows have no Level value.
                for (int i = 0; i < values.Count; i++)
                {
                    if (i == table.Rows.Count)
                        table.Rows.Add(table.NewRow());
                    table.Rows[i][column.DataPropertyName] = values[i];
                }
            }
            var form = new DistinctValuesForm(table);
            if (form.ShowDialog() != DialogResult.OK)
                return;
            // Empty cells, including the padding, are ignored, and the remaining cells are matched
            // as in FilterByCells. If only empty cells are chosen, no groups remain, All is true,
            // and every shown row stays.
            var chosen = form.SelectedCells.Cast<DataGridViewCell>().Where(c => c.Value != null && c.Value != DBNull.Value)
                .GroupBy(c => c.OwningColumn.DataPropertyName).ToList();
            FilterRows(o => chosen.All(g => g.Any(c => Equals(((DataRow)o)[g.Key], c.Value))));
        }
    }
}
