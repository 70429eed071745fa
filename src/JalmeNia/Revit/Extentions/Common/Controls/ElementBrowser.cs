/*
 * Shows elements of a chosen category in a BidBrowser, lets the user pick which parameter columns
 * are visible, and writes cell edits back to the elements. Init builds the table through
 * ElementsToDataTable, which fills the parameter dictionaries and the hidden-column set that the
 * rest of the class reads. After every data binding, column visibility is recomputed from those
 * sets. The grid events check each cell against the row's hidden set of editable names before
 * allowing an edit or writing a value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.Mui;
using JalmeNia.ElementExtentions;
using JalmeNia.Revit.UnitUtilities;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// A BidBrowser over elements of several documents: one row per element (ElementsToDataTable),
    /// the columns the user selects (kept in the selected-parameters file), and edits written to
    /// the element's parameter of the column's name.
    /// </summary>
    public class ElementBrowser : UserControl
    {
        public BidBrowser bidBrowser;
        /// <summary>
        /// Grouping of the rows; none when null.
        /// </summary>
        public BidBrowserControler controler;
        private readonly string selectedParametersFile;
        private List<string> selectedParameters = new List<string>();
        private HashSet<string> hiddenColumns = new HashSet<string>();
        private Dictionary<string, ParameterInfo> allParameters = new Dictionary<string, ParameterInfo>();
        private Dictionary<string, ParameterInfo> commonParameters = new Dictionary<string, ParameterInfo>();

        public ElementBrowser(string selectedParametersFile)
        {
            this.selectedParametersFile = selectedParametersFile;
            bidBrowser = new BidBrowser { Dock = DockStyle.Fill, Name = "bidBrowser" };
            Controls.Add(bidBrowser);
            bidBrowser.GenericButton.Text = Localization.GetString("buttonSelectParameters", "Select Parameters");
            bidBrowser.GenericButton.Visible = true;
            bidBrowser.GenericButton.Click += GenericButton_Click;
            var grid = bidBrowser.DataGridView;
            grid.DataBindingComplete += (s, e) => SetColumnsVisibility();
            grid.CellBeginEdit += (s, e) => e.Cancel = !IsEditable(e.RowIndex, e.ColumnIndex);
            grid.CellFormatting += DataGridView_CellFormatting;
            grid.CellValueChanged += DataGridView_CellValueChanged;
        }

        public BidBrowser BidBrowser => bidBrowser;

        /// <summary>
        /// " - " and the name of the category of the elements shown (for the host's title).
        /// </summary>
        public string CategoryName { get; private set; } = string.Empty;

        /// <summary>
        /// Shows the elements of the categories of selectCategory: with onlySelected only the
        /// selected ones, else all of them filtered down to the selected ones (Remove All Filters
        /// shows all). False when no element is left to show.
        /// </summary>
        public bool Init(UIApplication uiApp, List<Document> documents, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, SelectCategoryModify2 selectCategory, bool onlySelected)
        {
            var shown = selectCategory.Select(onlySelected ? elements.Where(selectedElements.Contains) : elements);
            if (shown.Count == 0)
                return false;
            // The category is taken from the first shown element only.
            CategoryName = " - " + shown[0].Element.Category.Name;
            // The dictionaries and the hidden set are made new before each build because
            // BuildTable only adds to them, so names from a previous category would otherwise
            // remain.
            allParameters = new Dictionary<string, ParameterInfo>();
            commonParameters = new Dictionary<string, ParameterInfo>();
            hiddenColumns = new HashSet<string>();
            var table = new ElementsToDataTable(false).BuildTable(shown, hiddenColumns, ref allParameters, ref commonParameters, documents);
            // With no file name, no saved file or an unreadable one, only the Mark parameter's
            // column is shown.
            selectedParameters = (LoadSelectedParameters() ?? new List<ParameterInfo> { ParameterInfo.GetMarkParameterInfo() }).Select(p => p.Name).ToList();
            bidBrowser.Init(uiApp, table, controler);
            // The filter is applied only when the selection covers some but not all shown
            // elements: with none selected it would hide every row, and with all selected it would
            // hide none.
            if (!onlySelected && shown.Any(selectedElements.Contains) && !shown.All(selectedElements.Contains))
                bidBrowser.FilterRows(r => selectedElements.Contains((ElementInfoCS)((DataRow)r)[ElementsToDataTable.ElementColumnName]));
            return true;
        }

        private void SetColumnsVisibility()
        {
            // A column is shown when it is not a hidden column and is either a selected parameter
            // or a current grouping field, so the ElementInfoCS column stays hidden even if its
            // name were selected.
            foreach (DataGridViewColumn column in bidBrowser.DataGridView.Columns)
                column.Visible = !hiddenColumns.Contains(column.Name) && (selectedParameters.Contains(column.Name) || bidBrowser.GroupFields.Contains(column.Name));
        }

        private List<ParameterInfo> LoadSelectedParameters()
        {
            try
            {
                // Any failure to read the file is swallowed and returns null, which Init treats as
                // no saved choice.
                return string.IsNullOrEmpty(selectedParametersFile) ? null : (List<ParameterInfo>)ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), selectedParametersFile);
            }
            catch
            {
                return null;
            }
        }

        private void GenericButton_Click(object sender, EventArgs e)
        {
            // Selected names with no entry in allParameters, for example ones saved while another
            // category was shown, are passed as new ParameterInfo objects so that the form still
            // receives them.
            var form = new SelectElementsForm(allParameters, commonParameters, selectedParameters.Select(n => allParameters.ContainsKey(n) ? allParameters[n] : new ParameterInfo(n, false, "")).ToList());
            if (form.ShowDialog() != DialogResult.OK)
                return;
            selectedParameters = form.SelectedParameters.Select(p => p.Name).ToList();
            // A failed save is reported, but the new choice still applies to the columns below for
            // this control.
            try
            {
                if (!string.IsNullOrEmpty(selectedParametersFile))
                    ApplicationData.SerializeXml(form.SelectedParameters, selectedParametersFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            SetColumnsVisibility();
        }

        private ElementInfoCS RowElement(int rowIndex)
        {
            return (ElementInfoCS)bidBrowser.DataGridView.Rows[rowIndex].Cells[ElementsToDataTable.ElementColumnName].Value;
        }

        /// <summary>
        /// Only the row's writable instance parameters of an element of the active document.
        /// </summary>
        private bool IsEditable(int rowIndex, int columnIndex)
        {
            var grid = bidBrowser.DataGridView;
            var parameters = (HashSet<string>)grid.Rows[rowIndex].Cells[ElementsToDataTable.ParametersColumnName].Value;
            // The hidden parameters cell holds the row's writable instance parameter names other
            // than ElementId ones, so type parameters, read-only parameters and columns naming no
            // such parameter are never editable here.
            return parameters.Contains(grid.Columns[columnIndex].Name) && !RowElement(rowIndex).ReadOnly;
        }

        private void DataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells (row index below zero) are skipped; every other non-editable cell is
            // greyed and also marked read-only, on top of the CellBeginEdit cancel.
            if (e.RowIndex < 0 || IsEditable(e.RowIndex, e.ColumnIndex))
                return;
            e.CellStyle.BackColor = System.Drawing.Color.LightGray;
            bidBrowser.DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = true;
        }

        private void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || !IsEditable(e.RowIndex, e.ColumnIndex))
                return;
            object value = bidBrowser.DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            Parameter p = RowElement(e.RowIndex).Element.LookupParameter(bidBrowser.DataGridView.Columns[e.ColumnIndex].Name);
            // Emptied cells (DBNull) and names the element cannot look up are skipped, so clearing
            // a cell does not clear the parameter.
            if (p == null || value == null || value == DBNull.Value)
                return;
            // ElementId parameters are never in the editable set, so no case is needed for them.
            switch (p.StorageType)
            {
                case StorageType.Double:
                    // The grid holds display units; Parameter_DUT_ToApi converts the value back
                    // before setting it, the reverse of the conversion made when the table was
                    // built.
                    p.Set(Convert.ToDouble(value).Parameter_DUT_ToApi(p));
                    break;
                case StorageType.Integer:
                    // Yes/No parameters are shown as bool columns, so true and false are written
                    // back as 1 and 0.
                    p.Set(value is bool ? ((bool)value ? 1 : 0) : Convert.ToInt32(value));
                    break;
                case StorageType.String:
                    p.Set(Convert.ToString(value));
                    break;
            }
        }
    }
}
