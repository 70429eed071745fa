/*
 * Shows a tree of elements, each labelled with its category and two pressure values, next to a
 * grid of parameter values for every element under the chosen node. Init loads the saved column
 * list, adds two special columns and builds the tree. It then selects the root, which fires
 * treeViewIn_AfterSelect: that gathers the subtree's elements, builds a full DataTable, projects
 * it onto the chosen columns through GetTmpTable and binds it with ShowTmpTable. Unless the form
 * is read-only, grid edits are written back to Revit parameters, and grid selection is copied to
 * the Revit selection. Filters bind a reduced copy of the current table, and choosing a node again
 * brings back the full table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalmeNia.ElementUtils;
using JalmeNia.Utilities;
using Ac.Mui;
using JalmeNia.Revit.RHeating.FamilyData;
using JalmeNia.Revit.Extentions;
using JalmeNia.ElementExtentions;
using JalmeNia.Revit.Extentions.Common.Controls;
using JalmeNia.Revit.Extentions.DrawDataTable;
using JalmeNia.Revit.Extentions.Export;
using JalmeNia.Revit.Extentions.Utilities;
using JalmeNia.Revit.UnitUtilities;
using Form = System.Windows.Forms.Form;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;

namespace JalmeNia.Revit.RHeating.Balance
{
    public partial class BalancingForm : Form, IF1Help
    {
        /// <summary>
        /// Column names that DataSourceChanged keeps hidden. The set is replaced on every node
        /// selection and filled by BuildTable.
        /// </summary>
        private HashSet<string> hiddenColumns;
        /// <summary>
        /// Every parameter found by the last BuildTable call, keyed by name. It is offered in the
        /// parameter-selection dialog.
        /// </summary>
        Dictionary<string, ParameterInfo> allParameters;
        /// <summary>
        /// Starts each node selection as a copy of the still-empty allParameters, then BuildTable
        /// fills it by ref.
        /// </summary>
        Dictionary<string, ParameterInfo> commonParameters;
        /// <summary>
        /// Last width of each column, keyed by name. It lasts for the form's lifetime, so widths
        /// survive rebinding and filtering.
        /// </summary>
        Dictionary<string, int> columnsWidths = new Dictionary<string, int>();
        /// <summary>
        /// Ordered names of the columns to show. GetTmpTable follows this order, and after
        /// AddSpecialColumns it always ends with the two special columns.
        /// </summary>
        List<string> selectedParameters;

        /// <summary>
        /// Source of the active document, used for unit conversion, element selection and view
        /// refresh.
        /// </summary>
        private Autodesk.Revit.UI.UIApplication uiApp;

        /// <summary>
        /// When readOnly is true the whole grid is read-only and none of the three edit handlers is
        /// attached. A null or empty text keeps the designer caption.
        /// </summary>
        public BalancingForm(Autodesk.Revit.UI.UIApplication uiApp, bool readOnly, string text)
        {
            InitializeComponent();

            try
            {
                // The Draw Table button starts hidden, though its click handler stays wired.
                if (buttonDrawTable != null)
                    buttonDrawTable.Visible = false;
            }
            catch { }

            Localization.SetControlsText(this);

            // The context-menu items are localized one by one, each with a key equal to its
            // designer name.
            menuItemChangeValue.Text = Localization.GetString("menuItemChangeValue");
            menuItemDeleteRows.Text = Localization.GetString("menuItemDeleteRows");
            menuItemSelectColumn.Text = Localization.GetString("menuItemSelectColumn");
            menuItemfilterBySelectedData.Text = Localization.GetString("menuItemfilterBySelectedData");
            menuItemdistinctValuesInColumn.Text = Localization.GetString("menuItemdistinctValuesInColumn");
            menuItemRemoveAllFilters.Text = Localization.GetString("menuItemRemoveAllFilters");
            menuItemCopyToClipboard.Text = Localization.GetString("menuItemCopyToClipboard");

            if (!string.IsNullOrEmpty(text))
                Text = text;

            this.uiApp = uiApp;

            if (readOnly)
            {
                dataGridView.ReadOnly = true;
            }
            else
            {
                // CellFormatting locks cells, CellBeginEdit blocks edits, and CellValueChanged
                // writes accepted values back to Revit.
                dataGridView.CellValueChanged += DataGridView_CellValueChanged;
                dataGridView.CellFormatting += DataGridView_CellFormatting;
                dataGridView.CellBeginEdit += DataGridView_CellBeginEdit;
            }
        }



        /// <summary>
        /// Writes one edited cell back to its element. The element comes from the row's special
        /// element-info cell, and the parameter is found by the column name.
        /// </summary>
        void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            var row = dataGridView.Rows[e.RowIndex];
            var eInfo = (ElementInfoCS)row.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;
            if (eInfo.ReadOnly) return;
            var element = eInfo.Element;
            string colName = dataGridView.Columns[e.ColumnIndex].Name;
            var p = ParameterUtilsAc.GetParameter(element, colName);
            // A cleared cell holds DBNull: a text parameter is emptied, a number keeps its value.
            if (p == null || (row.Cells[e.ColumnIndex].Value is DBNull && p.StorageType != StorageType.String))
                return;

            // ElementId and other storage types are left unchanged.
            switch (p.StorageType)
            {
                case StorageType.Double:
                    // The grid holds values in display units, so they are converted to API units
                    // first.
                    double val = ((double)(row.Cells[e.ColumnIndex].Value)).Parameter_DUT_ToApi(p);
                    p.Set(val);
                    break;
                case StorageType.Integer:
                    // Yes/No parameters appear as bool in the grid and are stored as 1 or 0.
                    if (p.Definition.GetDataType() == (SpecTypeId.Boolean.YesNo))
                    {
                        bool v = (bool)(row.Cells[e.ColumnIndex].Value);
                        p.Set(v ? 1 : 0);
                    }
                    else
                        p.Set((int)row.Cells[e.ColumnIndex].Value);
                    break;
                case StorageType.String:
                    p.Set(Convert.ToString(row.Cells[e.ColumnIndex].Value));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Cancels the edit when the column is not in the row's set of editable parameter names, or
        /// when the element is read-only.
        /// </summary>
        void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            var dgv = (DataGridView)sender;
            var eInfo = (ElementInfoCS)dgv.Rows[e.RowIndex].Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;
            var eHIDParameters = (HashSet<string>)dgv.Rows[e.RowIndex].Cells[GlobalRadiatorParameters.AGAElementHIDParameters_ParameterName].Value;
            if (!eHIDParameters.Contains(dgv.Columns[e.ColumnIndex].Name) || eInfo.ReadOnly)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Greys out a cell and marks it read-only under the same test as CellBeginEdit. Cells are
        /// locked as the grid formats them, and cmGrid_Opening and Change Value rely on that
        /// ReadOnly flag.
        /// </summary>
        void DataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var dgv = (DataGridView)sender;
            var eInfo = (ElementInfoCS)dgv.Rows[e.RowIndex].Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;
            var eHIDParameters = (HashSet<string>) dgv.Rows[e.RowIndex].Cells[GlobalRadiatorParameters.AGAElementHIDParameters_ParameterName].Value;
            if (!eHIDParameters.Contains(dgv.Columns[e.ColumnIndex].Name) || eInfo.ReadOnly)
            {
                // A column already read-only as a whole is skipped, so its cells keep their normal
                // colour.
                if (!dgv.Columns[e.ColumnIndex].ReadOnly)
                {
                    e.CellStyle.BackColor = Color.LightGray;
                    dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Must be called once after construction with the root of the tree, before the form is
        /// shown.
        /// </summary>
        public void Init(TreeElement te)
        {
            // A null result means no saved list could be read.
            var lst = LoadSelectedParameters();
            if (lst != null)
            {
                selectedParameters = new List<string>(lst.Select(x => x.Name));
            }
            else
            {
                // The null list passed in is ignored. The default contains only the Mark parameter
                // and is saved at once.
                lst = DefaultColumnsInitialization(lst);
                SaveSelectedParameters(lst);
                selectedParameters = new List<string>(lst.Select(x => x.Name));
            }
            AddSpecialColumns();

           // The pressure drop is converted to the document's pressure units and rounded to one
           // decimal, e.g. 1234.567 becomes 1234.6.
           var pd = Math.Round(te.PressureDrop.Document_Pressure_DUT_FromApi(uiApp.ActiveUIDocument.Document), 1);
            var TLD = Math.Round(te.TotalLineDrop.Document_Pressure_DUT_FromApi(uiApp.ActiveUIDocument.Document), 1);

            TreeNode node = null;
            // A root without an element gets a fixed label. Its children are still shown.
            if (te.Element != null)
                node = treeViewIn.Nodes.Add(te.Element.Category.Name + ": PD=" + pd.ToString() + ";  LPD=" + TLD.ToString());
            else
                node = treeViewIn.Nodes.Add(GlobalRadiatorParameters.treeParentNodeName);
            node.Tag = te;

            BuildTree(node, te);
            // Selecting the node raises AfterSelect, which binds the first table.
            treeViewIn.SelectedNode = node;

            // This is attached after the first table is bound, so opening the form does not clear
            // the Revit selection. ShowTmpTable has attached the width handler once the first
            // table's widths were set.
            dataGridView.SelectionChanged += dataGridView_SelectionChanged;
        }

        /// <summary>
        /// Only records user or layout changes. ShowTmpTable detaches this handler while it rebinds
        /// and restores widths.
        /// </summary>
        void dataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            columnsWidths[e.Column.Name] = e.Column.Width;
        }


        /// <summary>
        /// if columns (Parameters) not saved
        /// no significance for now,because done only by Mark Parameter
        /// </summary>
        private List<ParameterInfo> DefaultColumnsInitialization(List<ParameterInfo> list)
        {
            // The incoming argument is discarded, and a new one-item list is returned.
            list = new List<ParameterInfo>();

            list.Add(ParameterInfo.GetMarkParameterInfo());
            return list;
        }

        /// <summary>
        /// Replaces the Revit selection with the elements of every row that has at least one
        /// selected cell. When no valid id is collected, the Revit selection stays cleared.
        /// </summary>
        void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            var rows = ((DataGridView)sender).SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.OwningRow).Distinct();

            var uidoc = uiApp.ActiveUIDocument;
            SelectionUtils.ClearSelection(uidoc);
            List<ElementId> ids = new List<ElementId>();
            foreach (var r in rows)
            {
                // A row whose element info can't be read is skipped by the empty catch.
                var eInfo = (ElementInfoCS)r.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;
                try
                {
                    if (eInfo != null && eInfo.Element != null && eInfo.Element.Id != ElementId.InvalidElementId)
                        ids.Add(eInfo.Element.Id);

                    
                }
                catch { }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(ids))
                uidoc.Selection.SetElementIds(ids);

            // Refreshing shows the new selection highlight in the view.
            uidoc.RefreshActiveView();
        }

        /// <summary>
        /// Adds one node per child, depth-first, with the same label format as the root. Each Tag
        /// holds the TreeElement that AfterSelect reads back.
        /// </summary>
        void BuildTree(TreeNode rootNode, TreeElement e)
        {
            foreach (var te in e.Childs)
            {
                var pd = Math.Round(te.PressureDrop.Document_Pressure_DUT_FromApi(uiApp.ActiveUIDocument.Document), 1);
                var TLD = Math.Round(te.TotalLineDrop.Document_Pressure_DUT_FromApi(uiApp.ActiveUIDocument.Document), 1);
                var s = rootNode.Nodes.Add(te.Element.Category.Name + ": PD=" + pd.ToString() + ";  LPD=" + TLD.ToString());
                s.Tag = te;
                
                BuildTree(s, te);
            }
        }


        /// <summary>
        /// Rebuilds everything for the chosen node: parameter dictionaries, hidden columns and the
        /// full table. Any row filter is lost.
        /// </summary>
        void treeViewIn_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var te = (TreeElement)e.Node.Tag;

            ElementsToDataTable el2Dt = new ElementsToDataTable(false);
            allParameters = new Dictionary<string, ParameterInfo>();
            hiddenColumns = new HashSet<string>();
            // allParameters is empty here, so this starts empty too.
            commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
            // Only the active document is passed as the document list.
            List<Document> linkedDocs = new List<Document>();
            linkedDocs.Add(uiApp.ActiveUIDocument.Document);

            List<ElementInfoCS> elements = new List<ElementInfoCS>();
            CollectElements(elements, te);
            // Returns the full table and fills hiddenColumns, allParameters and commonParameters.
            var dt = el2Dt.BuildTable(elements, hiddenColumns, ref allParameters, ref commonParameters, linkedDocs);
            ShowTmpTable(GetTmpTable(dt, true));
        }

        /// <summary>
        /// Binds a table and restores remembered column widths. The width handler stays detached
        /// meanwhile, so widths set by the binding are not recorded.
        /// </summary>
        void ShowTmpTable(DataTable dt)
        {
            dataGridView.ColumnWidthChanged -= dataGridView_ColumnWidthChanged;
            // Clearing the source first makes the grid drop its old generated columns before the
            // new table's columns are made.
            dataGridView.DataSource = null;
            dataGridView.DataSource = dt;

            // Widths are restored only for names present in the new table.
            foreach (var w_key in columnsWidths.Keys)
                if (dataGridView.Columns.Contains(w_key))
                    dataGridView.Columns[w_key].Width = columnsWidths[w_key];
            dataGridView.ColumnWidthChanged += dataGridView_ColumnWidthChanged;
        }

        /// <summary>
        /// Copies the source's columns that are named in selectedParameters, in that order and with
        /// their data types. E.g. with Mark, Comments and the two special columns selected and no
        /// Comments in the source, the result has three columns. withData false gives an empty
        /// table with the same columns, as the filters need.
        /// </summary>
        DataTable GetTmpTable(DataTable table, bool withData)
        {
            DataTable tableTmp = new DataTable();
            foreach (var sp in selectedParameters)
            {
                if (table.Columns.Contains(sp))
                    tableTmp.Columns.Add(sp, table.Columns[sp].DataType);
            }

            if (withData)
                foreach (DataRow row in table.Rows)
                {
                    DataRow newRow = tableTmp.NewRow();
                    foreach (DataColumn col in tableTmp.Columns)
                        newRow[col] = row[col.ColumnName];
                    tableTmp.Rows.Add(newRow);
                }

            return tableTmp;
        }

        /// <summary>
        /// The special columns are appended at the end when missing. The edit, format and selection
        /// handlers look up those cells by name.
        /// </summary>
        private void AddSpecialColumns()
        {
            if (!selectedParameters.Contains(GlobalRadiatorParameters.AGAElementHid_ParameterName))
                selectedParameters.Add(GlobalRadiatorParameters.AGAElementHid_ParameterName);
            if (!selectedParameters.Contains(GlobalRadiatorParameters.AGAElementHIDParameters_ParameterName))
                selectedParameters.Add(GlobalRadiatorParameters.AGAElementHIDParameters_ParameterName);
        }

        /// <summary>
        /// Walks the tree depth-first. A node is added before its children, and a node without an
        /// element adds nothing itself.
        /// </summary>
        private void CollectElements(List<ElementInfoCS> elements, TreeElement e)
        {
            if (e.Element != null)
                elements.Add(new ElementInfoCS(e.Element, true));

            foreach (var te in e.Childs)
            {
                CollectElements(elements, te);
            }
        }

        /// <summary>
        /// A column is shown only when it is selected and not in hiddenColumns. This runs on every
        /// rebinding.
        /// </summary>
        void dataGridView_DataSourceChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewColumn col in ((DataGridView)sender).Columns)
            {
                col.Visible = !hiddenColumns.Contains(col.Name) && selectedParameters.Contains(col.Name);
            }
        }

        /// <summary>
        /// Reads the saved list from an XML file in application data. Any failure, including a
        /// missing file, gives null.
        /// </summary>
        private List<ParameterInfo> LoadSelectedParameters()
        {
            try
            {

                var file = GlobalRadiatorParameters.SelectedParametersRadiatorsDataFile;
                return (List<ParameterInfo>)JalmeNia.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), file);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Errors are shown in a message box and not thrown.
        /// </summary>
        private void SaveSelectedParameters(List<ParameterInfo> selectedParameters)
        {
            try
            {
                JalmeNia.Utilities.AppDomainUtils.ApplicationData.SerializeXml(selectedParameters,
                    GlobalRadiatorParameters.SelectedParametersRadiatorsDataFile);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, JalmeNia.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentName(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// After new columns are chosen and saved, the table is rebuilt. The new table is then
        /// reduced to the elements that were on screen, so an active filter survives the change.
        /// </summary>
        void btSelectParameters_Click(object sender, EventArgs e)
        {
            var sp = new SelectElementsForm(allParameters, commonParameters, LoadSelectedParameters());
            sp.ShowDialog();
            if (sp.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                SaveSelectedParameters(sp.SelectedParameters);
                selectedParameters = new List<string>(sp.SelectedParameters.Select(x => x.Name));
                AddSpecialColumns();


                if (treeViewIn.SelectedNode != null)
                {
                    var shownElements = new HashSet<ElementInfoCS>();

                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        // Without the element-info column no row can be matched, and the rebuilt
                        // table ends up empty.
                        if (dataGridView.Columns.Contains(GlobalRadiatorParameters.AGAElementHid_ParameterName))
                        {
                            var eInfo = (ElementInfoCS)row.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;
                            shownElements.Add(eInfo);
                        }

                    }
                    treeViewIn_AfterSelect(treeViewIn, new TreeViewEventArgs(treeViewIn.SelectedNode));
                    // The rebuilt table holds new ElementInfoCS instances, so matching depends on
                    // how that type defines equality.
                    FilterRows((x) => { return shownElements.Contains((ElementInfoCS)((DataRow)x)[GlobalRadiatorParameters.AGAElementHid_ParameterName]); });
                }
            }
        }

        /// <summary>
        /// Row predicate used by FilterRows. It receives the bound DataRow.
        /// </summary>
        private delegate bool ShowRow<T>(T x);

        /// <summary>
        /// Binds a new table holding the rows for which the predicate is true, in the grid's
        /// current row order. A null predicate gives an empty table.
        /// </summary>
        private void FilterRows(ShowRow<Object> showRow)
        {
            DataTable tableTmp = GetTmpTable((DataTable)dataGridView.DataSource, false);
            foreach (DataGridViewRow r in dataGridView.Rows)
            {
                var db = ((DataRowView)r.DataBoundItem).Row;
                if (showRow != null && showRow(db))
                {
                    DataRow newRow = tableTmp.NewRow();
                    foreach (DataColumn col in tableTmp.Columns)
                        newRow[col.ColumnName] = db[col.ColumnName];
                    tableTmp.Rows.Add(newRow);
                }
            }

            ShowTmpTable(tableTmp);
        }

        void btOk_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        void btExcel_Click(object sender, EventArgs e)
        {
            Excel.ExportToExcel(dataGridView);
        }

        /// <summary>
        /// Opens the table-format dialog on the current grid, with new-row entry switched off
        /// first.
        /// </summary>
        void btDrawTable_Click(object sender, EventArgs e)
        {
            dataGridView.AllowUserToAddRows = false;
            Form f = new TableDataFormatForm(dataGridView, uiApp, null);
            f.ShowDialog();
        }

        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The clipboard is cleared even when no cell is selected.
            System.Windows.Forms.Clipboard.Clear();
            if (dataGridView.SelectedCells.Count > 0)
            {
                System.Windows.Forms.Clipboard.SetDataObject(dataGridView.GetClipboardContent());
            }
        }

        /// <summary>
        /// Selects every cell of the first visible column among the selected cells, and keeps cells
        /// already selected. SelectionChanged is detached meanwhile, so the Revit selection is not
        /// updated cell by cell, nor afterwards.
        /// </summary>
        private void selectColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var column = dataGridView.SelectedCells.Cast<DataGridViewCell>().Where(cell => cell.OwningColumn.Visible).Select(cell => cell.OwningColumn).Distinct().FirstOrDefault();
            if (column != null)
            {
                dataGridView.SelectionChanged -= dataGridView_SelectionChanged;
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    row.Cells[column.Index].Selected = true;
                }
                dataGridView.SelectionChanged += dataGridView_SelectionChanged;
            }
        }

        /// <summary>
        /// Asks for one value, seeded from the first selected cell, and writes it to every selected
        /// cell that is not read-only. Each write raises CellValueChanged and so sets the Revit
        /// parameter.
        /// </summary>
        private void changeValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridView.SelectedCells.Count > 0)
            {
                FormGetValue fgw = new FormGetValue(Localization.GetString("globalCaptionChangeValue"), dataGridView.SelectedCells[0]);
                fgw.ShowDialog();
                if (fgw.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    string orderBy = "";
                    List<Tuple<DataRow, string>> rowOrders = new List<Tuple<DataRow, string>>();
                    // Records any active sort so it can be restored after the values change.
                    BidBrowserModify2.IfColumnSortedBeforeChange(dataGridView, ref orderBy, ref rowOrders);

                    foreach (DataGridViewCell c in dataGridView.SelectedCells)
                    {
                        if (!c.ReadOnly)
                            c.Value = fgw.ReturnValue;
                    }

                    BidBrowserModify2.IfColumnSortedAfterChange(dataGridView, orderBy, rowOrders);
                    buttonExcel.Focus();
                }
            }
        }

        /// <summary>
        /// Filters on every selected cell. See FilterByCells for the rule.
        /// </summary>
        private void filterBySelectedDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var cells = new List<DataGridViewCell>();
            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
            {
                cells.Add(cell);
            }
            FilterByCells(cells);
        }




        /// <summary>
        /// Keeps a row when, for each column that holds filter cells, the row's value equals at
        /// least one of them. E.g. cells A=1, A=2 and B=x keep rows with A in {1,2} and B=x. An
        /// empty cell list keeps every row, and rows stay in grid order.
        /// </summary>
        void FilterByCells(List<DataGridViewCell> cells)
        {
            DataTable tableTmp = GetTmpTable((DataTable)dataGridView.DataSource, false);

            Dictionary<int, bool> columnIndexes = new Dictionary<int, bool>(cells.Count);

            foreach (DataGridViewRow r in dataGridView.Rows)
            {
                // Each row starts with every filter column marked unmatched.
                columnIndexes.Clear();
                foreach (DataGridViewCell c in cells)
                {
                    if (!columnIndexes.ContainsKey(c.ColumnIndex))
                        columnIndexes.Add(c.ColumnIndex, false);
                    if (r.Cells[c.ColumnIndex].Value.Equals(c.Value))
                        columnIndexes[c.ColumnIndex] = true;
                }
                var allTrue = true;
                foreach (bool b in columnIndexes.Values)
                    if (!b)
                    {
                        allTrue = false;
                        break;
                    }
                var db = ((DataRowView)r.DataBoundItem).Row;
                if (allTrue)
                {
                    DataRow newRow = tableTmp.NewRow();
                    foreach (DataColumn col in tableTmp.Columns)
                        newRow[col.ColumnName] = db[col.ColumnName];
                    tableTmp.Rows.Add(newRow);
                }
            }

            ShowTmpTable(tableTmp);
        }

        private void removeAllFiltersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            treeViewIn_AfterSelect(sender, new TreeViewEventArgs(treeViewIn.SelectedNode));
        }

        /// <summary>
        /// Shows the distinct values of each column that has selected visible cells, and filters
        /// the grid by the ones the user picks.
        /// </summary>
        private void distinctValuesInColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var cellColumns = dataGridView.SelectedCells.Cast<DataGridViewCell>().Where(cell => cell.OwningColumn.Visible).Select(cell => cell.OwningColumn).Distinct();

            DataTable dt = new DataTable();
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                if (cellColumns.Contains(column))
                    dt.Columns.Add(column.Name, column.ValueType);
            }

            foreach (DataGridViewColumn column in cellColumns)
            {
                // Values of visible rows, without DBNull, sorted ascending. Distinct keeps the
                // first of each, so the order stays sorted.
                var distinctValues = dataGridView.Rows.Cast<DataGridViewRow>().Where(row => row.Visible && row.Cells[column.Index].Value != DBNull.Value).OrderBy(row => row.Cells[column.Index].Value).Select(row => row.Cells[column.Index].Value).Distinct();
                int j = 0;
                foreach (var value in distinctValues)
                {
                    DataRow dr;
                    // Each column fills rows from the top, so columns share rows and shorter ones
                    // leave empty cells. E.g. A={1,3} and B={x} give rows (1,x) and (3,empty).
                    if (j < dt.Rows.Count)
                    {
                        dr = dt.Rows[j];
                    }
                    else
                    {
                        dr = dt.NewRow();
                        dt.Rows.Add(dr);
                    }
                    dr[column.Name] = value;
                    j++;
                }
            }

            DistinctValuesForm df = new DistinctValuesForm(dt);
            df.ShowDialog();

            // Each picked value is matched to the first grid cell with the same value in that
            // column. FilterByCells can then compare by column index.
            if (df.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                var cells = new List<DataGridViewCell>();
                foreach (DataGridViewCell cell in df.SelectedCells)
                {
                    foreach (DataGridViewRow r in dataGridView.Rows)
                    {
                        if (cell.Value.Equals(r.Cells[cell.OwningColumn.Name].Value))
                        {
                            cells.Add(r.Cells[cell.OwningColumn.Name]);
                            break;
                        }
                    }
                }

                FilterByCells(cells);
            }
        }

        /// <summary>
        /// Select Column needs all selected cells in one column. Change Value also needs that
        /// column and every selected cell to be editable. Delete Rows stays disabled from the
        /// designer, and the filter items are always enabled.
        /// </summary>
        private void cmGrid_Opening(object sender, CancelEventArgs e)
        {
            var selectedCols = GetSelectedColumns();

            menuItemChangeValue.Enabled = false;
            menuItemSelectColumn.Enabled = false;
            if (selectedCols.Count == 1)
            {
                menuItemSelectColumn.Enabled = true;
                if (!selectedCols[0].ReadOnly)
                    menuItemChangeValue.Enabled = true;
            }
            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
            {
                if (cell.ReadOnly)
                {
                    menuItemChangeValue.Enabled = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Includes hidden columns, in the order their cells appear in SelectedCells.
        /// </summary>
        private List<DataGridViewColumn> GetSelectedColumns()
        {
            return dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningColumn).Distinct().ToList();
        }

        /// <summary>
        /// On a modal form, setting DialogResult closes it. Values already written by
        /// CellValueChanged are not reverted here.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Static, so the last window bounds are shared by every instance in the session. locationX
        /// equal to 0 means nothing has been saved yet.
        /// </summary>
        private static int locationX, locationY, height, width;

        /// <summary>
        /// Stores the bounds on every close, OK or Cancel.
        /// </summary>
        private void BalancingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = Location.X;
            locationY = Location.Y;
            height = Height;
            width = Width;
        }

        /// <summary>
        /// A window closed exactly at X=0 counts as unsaved: it opens at (100,100) with the
        /// designer size.
        /// </summary>
        private void SetPosition()
        {
            if (locationX != 0)
            {
                Location = new Point(locationX, locationY);
                Size = new System.Drawing.Size(width, height);
            }
            else
            {
                Location = new Point(100, 100);
            }
        }

        private void BalancingForm_Load(object sender, EventArgs e)
        {
            this.SetPosition();
        }

        #region Help

        /// <summary>
        /// Handles F1 through HelpRequested and shows the component's general help. The sender and
        /// event data are not used.
        /// </summary>
        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            JalmeNia.Utilities.AppDomainUtils.ConfigAppDomain.ShowHelp();
        }

        #endregion
    }
}
