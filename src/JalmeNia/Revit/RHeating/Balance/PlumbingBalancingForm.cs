/*
 * Shows a plumbing tree in a tree view and lists the elements under the selected node in an
 * editable grid whose edits are written straight back to Revit parameters. Init builds the tree,
 * counting the plumbing fixtures below each node, and records those counts for pipe elements. It
 * then selects the root, so treeViewIn_AfterSelect builds a DataTable and ShowTmpTable binds it.
 * Every grid view (parameter choice, filters, distinct values, clearing filters) is a new
 * DataTable shaped by GetTmpTable and bound through ShowTmpTable. The grid depends on two service
 * columns added by AddSpecialColumns: one holds each row's ElementInfoCS and the other the set of
 * parameter names that may be edited.
 */
using JalmeNia.ElementExtentions;
using JalmeNia.Revit.Extentions;
using JalmeNia.Revit.Extentions.Common.Controls;
using JalmeNia.Revit.Extentions.DrawDataTable;
using JalmeNia.Revit.Extentions.Export;
using JalmeNia.Revit.Extentions.Utilities;
using JalmeNia.Revit.RHeating.FamilyData;
using JalmeNia.Revit.UnitUtilities;
using JalmeNia.Utilities;
using JalmeNia.Utilities.AppDomainUtils;
using JalmeNia.Utilities.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JalmeNia.ElementUtils;
using ContextMenuStrip = System.Windows.Forms.ContextMenuStrip;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using TextBox = System.Windows.Forms.TextBox;

namespace JalmeNia.Revit.RHeating.Balance
{
    public partial class PlumbingBalancingForm : Form, IF1Help
    {
        /// <summary>
        /// Revit application handle, used for the active document's units, element lookups,
        /// selection and view refresh.
        /// </summary>
        private UIApplication uiApp;

        /// <summary>
        /// Column names to hide, filled by ElementsToDataTable.BuildTable and rebuilt on every tree
        /// selection.
        /// </summary>
        private HashSet<string> hiddenColumns;
        /// <summary>
        /// Rebuilt on each tree selection and filled by reference in BuildTable; it is passed
        /// together with commonParameters to the parameter chooser.
        /// </summary>
        private Dictionary<string, ParameterInfo> allParameters;
        private Dictionary<string, ParameterInfo> commonParameters;
        /// <summary>
        /// Widths the user set, keyed by column name; they live for the whole form, so they are
        /// reapplied after every rebind, even after switching nodes.
        /// </summary>
        private Dictionary<string, int> columnsWidths;
        /// <summary>
        /// Names of the columns to show, in display order; GetTmpTable copies only these, so the
        /// order here is the grid's column order.
        /// </summary>
        private List<string> selectedParameters;

        /// <summary>
        /// Maps a pipe element id to the fixture information of its subtree; only pipe-curve
        /// elements are added, and the first entry for an id is kept.
        /// </summary>
        private Dictionary<long, PipeFixtureInformation> pipeFixtureInformationDictionary = new Dictionary<long, PipeFixtureInformation>();
        private PlumbingTreeElement _mainPlumbingTreeElement;

        /// <summary>
        /// Static, so the last closed form's position and size apply to every later instance in the
        /// same process; a locationX of 0 counts as never saved.
        /// </summary>
        private static int locationX, locationY, height, width;
        #region Delegates

        /// <summary>
        /// Predicate used by FilterRows; it receives a DataRow boxed as object.
        /// </summary>
        delegate bool ShowRow<T>(T x);

        #endregion

        #region Methods

        /// <summary>
        /// When readOnly is true the three edit handlers are never attached, so cells are never
        /// greyed or written back to Revit and the whole grid stays read only.
        /// </summary>
        public PlumbingBalancingForm(UIApplication uiApp, bool readOnly, string text)
        {
            InitializeComponent();
            try
            {
                if(buttonDrawTable!=null) buttonDrawTable.Visible = false;
            }
            catch
            {
                // ignored
            }
            columnsWidths = new Dictionary<string, int>();

            // Localizes the controls first; the menu items are set one by one below because the
            // general call does not reach context menu items, which are not in the form's Controls
            // tree.
            Ac.Mui.Localization.SetControlsText(this);

            menuItemChangeValue.Text = Ac.Mui.Localization.GetString("menuItemChangeValue");
            menuItemDeleteRows.Text = Ac.Mui.Localization.GetString("menuItemDeleteRows");
            menuItemSelectColumn.Text = Ac.Mui.Localization.GetString("menuItemSelectColumn");
            menuItemfilterBySelectedData.Text = Ac.Mui.Localization.GetString("menuItemfilterBySelectedData");
            menuItemdistinctValuesInColumn.Text = Ac.Mui.Localization.GetString("menuItemdistinctValuesInColumn");
            menuItemRemoveAllFilters.Text = Ac.Mui.Localization.GetString("menuItemRemoveAllFilters");
            menuItemCopyToClipboard.Text = Ac.Mui.Localization.GetString("menuItemCopyToClipboard");
            
            // A non-empty caption replaces the designer title; null or empty keeps it.
            if (!string.IsNullOrEmpty(text))
                Text = text;
            
            this.uiApp = uiApp;

            if (readOnly)
                dataGridView.ReadOnly = true;
            else
            {
                dataGridView.CellValueChanged += DataGridView_CellValueChanged;
                dataGridView.CellFormatting += DataGridView_CellFormatting;
                dataGridView.CellBeginEdit += DataGridView_CellBeginEdit;
            }
        }

        #region DataGridView

        /// <summary>
        /// Writes an edited cell back to the Revit element in the row's service column, using the
        /// column name as the parameter name.
        /// </summary>
        private void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = dataGridView.Rows[e.RowIndex];
            // The hidden service column holds the row's ElementInfoCS, so this handler needs that
            // column in selectedParameters; AddSpecialColumns guarantees it.
            ElementInfoCS elementInfo = (ElementInfoCS)row.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;

            if (elementInfo.ReadOnly)
                return;

            // Вносятся только числа, строилы и boolean 
            Element element = elementInfo.Element;
            String columnName = dataGridView.Columns[e.ColumnIndex].Name;

            // Columns with no matching parameter on the element are skipped silently.
            Parameter parameter = element.GetParameter(columnName);
            // A cleared cell holds DBNull: a text parameter is emptied, a number keeps its value.
            if (parameter == null || (row.Cells[e.ColumnIndex].Value is DBNull && parameter.StorageType != StorageType.String))
                return;
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    // The grid shows doubles in display units, so the value is converted back to
                    // Revit internal units before it is set.
                    double value = ((double)row.Cells[e.ColumnIndex].Value).Parameter_DUT_ToApi(parameter);
                    parameter.Set(value);
                    break;
                case StorageType.Integer:
                    // Yes/No parameters are stored as integers but shown as bool cells, so true
                    // becomes 1 and false becomes 0.
                    if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                        parameter.Set(((bool)row.Cells[e.ColumnIndex].Value) ? 1 : 0);
                    else
                        parameter.Set((int)row.Cells[e.ColumnIndex].Value);
                    break;
                case StorageType.String:
                    parameter.Set(Convert.ToString(row.Cells[e.ColumnIndex].Value));
                    break;
                // ElementId and other storage types are not written.
                default:
                    break;
            }
        }

        /// <summary>
        /// Cancels the edit unless the column is in the row's editable-parameter set and the
        /// element is not read only, so a cell can be locked even in a writable column.
        /// </summary>
        private void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            DataGridView sender_DataGridView = (DataGridView)sender;

            HashSet<string> AGAElementHIDParameters = (HashSet<string>)sender_DataGridView.Rows[e.RowIndex].Cells[GlobalRadiatorParameters.AGAElementHIDParameters_ParameterName].Value;
            ElementInfoCS elementInfo = (ElementInfoCS)sender_DataGridView.Rows[e.RowIndex].Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;

            if (!AGAElementHIDParameters.Contains(sender_DataGridView.Columns[e.ColumnIndex].Name) || elementInfo.ReadOnly)
                e.Cancel = true;
        }

        /// <summary>
        /// Greys out cells that CellBeginEdit would refuse and sets them ReadOnly; cmGrid_Opening
        /// reads that flag to disable Change Value.
        /// </summary>
        private void DataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            DataGridView sender_DataGridView = (DataGridView)sender;

            HashSet<string> AGAElementHIDParameters = (HashSet<string>)sender_DataGridView.Rows[e.RowIndex].Cells[GlobalRadiatorParameters.AGAElementHIDParameters_ParameterName].Value;
            ElementInfoCS elementInfo = (ElementInfoCS)sender_DataGridView.Rows[e.RowIndex].Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;

            if (!AGAElementHIDParameters.Contains(sender_DataGridView.Columns[e.ColumnIndex].Name) || elementInfo.ReadOnly)
            {
                // Columns that are already read only keep their normal colour and are not changed
                // cell by cell.
                if (!sender_DataGridView.Columns[e.ColumnIndex].ReadOnly)
                {
                    e.CellStyle.BackColor = Color.LightGray;
                    sender_DataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = true;
                }
            }
        }
        #endregion
         
        /// <summary>
        /// Must run once, before the form is shown: it fills the tree, the pipe fixture map and
        /// then the grid, in that order.
        /// </summary>
        public void Init(PlumbingTreeElement te)
        {
            // load selected columns
            List<ParameterInfo> selectedColumninfos = LoadSelectedParameters();
            // LoadSelectedParameters returns null when the file is missing or cannot be read; the
            // default list of just the Mark parameter is then saved, so later runs load it.
            if (selectedColumninfos != null)
            {
                selectedParameters = new List<string>(selectedColumninfos.Select(x => x.Name));
            }
            else
            {
                selectedColumninfos = DefaultColumnsInitialization(selectedColumninfos);
                SaveSelectedParameters(selectedColumninfos);
                
                selectedParameters = new List<string>(selectedColumninfos.Select(x => x.Name));
            }
            
            // Adds the two service columns after the saved choice is read, so they are never saved
            // as user choices but are always present in the grid.
            AddSpecialColumns();
            
            // Pressure drops are converted to document display units and rounded to one decimal
            // only for the node label.
            double mainPressureDrop = Math.Round(UnitsFromApiConversionExtensionMethods.Document_Pressure_DUT_FromApi(te.PressureDrop, uiApp.ActiveUIDocument.Document), 1);
            double mainTotalPressureDrop = Math.Round(UnitsFromApiConversionExtensionMethods.Document_Pressure_DUT_FromApi(te.TotalLineDrop, uiApp.ActiveUIDocument.Document), 1);

            pipeFixtureInformationDictionary = new Dictionary<long, PipeFixtureInformation>();
            TreeNode rootNode;
        
        
            // A tree whose root has no element gets a fixed label and no fixture count for the
            // root.
            if( te.Element!=null)
            {
                PipeFixtureInformation mainPipeFixtureInformation = new PipeFixtureInformation();
                mainPipeFixtureInformation = CalculateTreeFixtures(te, mainPipeFixtureInformation);
                te.PipeFixtureInformation = mainPipeFixtureInformation;
                // The root is added to the pipe map here because
                // FillPipeFixtureInformationDictionary only visits children.
                if(!pipeFixtureInformationDictionary.ContainsKey(te.Element.Id.IntOrLong()) && te.Element.Category != null &&  te.Element.Category.Id.IntOrLong() == (long)BuiltInCategory.OST_PipeCurves)
                {
                    pipeFixtureInformationDictionary.Add(te.Element.Id.IntOrLong(), te.PipeFixtureInformation);
                }
                rootNode = treeViewIn.Nodes
                   .Add(te.Element.Category.Name + ": PD=" + mainPressureDrop + ";  LPD=" + mainTotalPressureDrop 
                       + "; NPF=" + mainPipeFixtureInformation.SK);
            }
            else
                rootNode = treeViewIn.Nodes.Add(GlobalRadiatorParameters.treeParentNodeName);
                        
            rootNode.Tag = te;
            // BuildTree stores PipeFixtureInformation on every child, and
            // FillPipeFixtureInformationDictionary reads it, so this call must come first.
            BuildTree(rootNode, te);
            _mainPlumbingTreeElement = te;
            
            FillPipeFixtureInformationDictionary(te);
            
            // Selecting the root raises AfterSelect, which fills the grid; ShowTmpTable attaches the
            // width handler once that fill's widths are set. The selection handler is attached only
            // afterwards, so that first fill pushes no selection into Revit.
            treeViewIn.SelectedNode = rootNode;
            dataGridView.SelectionChanged += dataGridView_SelectionChanged;
        }
        
        /// <summary>
        /// Records user resizes; ShowTmpTable detaches this handler while it rebinds so that
        /// generated widths do not overwrite stored ones.
        /// </summary>
        private void dataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            columnsWidths[e.Column.Name] = e.Column.Width;
        }

        /// <summary>
        /// The argument is ignored; the result is always a new list holding only the Mark
        /// parameter.
        /// </summary>
        private List<ParameterInfo> DefaultColumnsInitialization(List<ParameterInfo> list)
        {
            list = new List<ParameterInfo>();
            list.Add(ParameterInfo.GetMarkParameterInfo());
            return list;
        }

        /// <summary>
        /// Mirrors the grid selection into Revit: each distinct row behind the selected cells adds
        /// its element id.
        /// </summary>
        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            IEnumerable<DataGridViewRow> selectedRows = dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.OwningRow).Distinct();
            UIDocument document = uiApp.ActiveUIDocument;
            List<ElementId> elementsToHighlight = new List<ElementId>();
            foreach (DataGridViewRow row in selectedRows)
            {
                ElementInfoCS elementInfo = (ElementInfoCS)row.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;
                try
                {
                    if (elementInfo != null && elementInfo.Element != null && elementInfo.Element.Id != ElementId.InvalidElementId)
                    {
                        elementsToHighlight.Add(elementInfo.Element.Id);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

            }
            
            // An empty selection leaves the Revit selection as it was, but the view is refreshed
            // either way.
            if (!CollectionUtils.IsNullOrEmptyIList(elementsToHighlight))
                document.Selection.SetElementIds(elementsToHighlight);
            document.RefreshActiveView();
        }

        /// <summary>
        /// Adds one node per child, recursing depth first; each child's fixture count is computed
        /// over its own subtree, so nodes on deeper levels are counted again from every ancestor.
        /// </summary>
        private void BuildTree(TreeNode rootNode, PlumbingTreeElement e)
        {
            foreach(PlumbingTreeElement child in e.Childs)
            {
                double mainPressureDrop = Math.Round(UnitsFromApiConversionExtensionMethods.Document_Pressure_DUT_FromApi(child.PressureDrop, uiApp.ActiveUIDocument.Document), 1);
                double mainTotalPressureDrop = Math.Round(UnitsFromApiConversionExtensionMethods.Document_Pressure_DUT_FromApi(child.TotalLineDrop, uiApp.ActiveUIDocument.Document), 1);
                
                PipeFixtureInformation pipeFixtureInformation = new PipeFixtureInformation();
                pipeFixtureInformation = CalculateTreeFixtures(child, pipeFixtureInformation);
                child.PipeFixtureInformation = pipeFixtureInformation;


                TreeNode childNode = rootNode.Nodes
                    .Add(child.Element.Category.Name + ": PD=" + mainPressureDrop + ";  LPD=" + mainTotalPressureDrop 
                        + "; NPF=" + pipeFixtureInformation.SK);
                childNode.Tag = child;
                BuildTree(childNode, child);
            }
        }

        /// <summary>
        /// Counts plumbing fixtures among the descendants of e (e itself is not counted). SK counts
        /// every occurrence while FixturIdList keeps distinct ids; for example, a pipe with two
        /// fixture children gets SK = 2 and two ids.
        /// </summary>
        private PipeFixtureInformation CalculateTreeFixtures(PlumbingTreeElement e, PipeFixtureInformation pipeFixtureInformation)
        {
            foreach (PlumbingTreeElement child in e.Childs)
            {
                if (child.Element.Category != null && child.Element.Category.Id.IntOrLong() == (long)BuiltInCategory.OST_PlumbingFixtures)
                {
                    pipeFixtureInformation.SK++;
                    if (!pipeFixtureInformation.FixturIdList.Contains(child.Element.Id.IntOrLong()))
                    {
                        pipeFixtureInformation.FixturIdList.Add(child.Element.Id.IntOrLong());
                    }
                }
                
                // The same accumulator is passed down and returned, so the whole subtree adds to
                // one object.
                pipeFixtureInformation = CalculateTreeFixtures(child, pipeFixtureInformation);
            }

            return pipeFixtureInformation;

        }

        /// <summary>
        /// Only children are visited; Init handles the root separately.
        /// </summary>
        private void FillPipeFixtureInformationDictionary( PlumbingTreeElement e)
        {
            foreach (PlumbingTreeElement child in e.Childs)
            {
                if (!pipeFixtureInformationDictionary.ContainsKey( child.Element.Id.IntOrLong()) &&  child.Element.Category != null && child.Element.Category.Id.IntOrLong() == (long)BuiltInCategory.OST_PipeCurves)
                {
                    pipeFixtureInformationDictionary.Add( child.Element.Id.IntOrLong(), child.PipeFixtureInformation);
                }
                
                FillPipeFixtureInformationDictionary(child);

            }

        }

        /// <summary>
        /// For each selected pipe row, computes a value from the fixtures below the pipe and the
        /// system's qhmax and U parameters, and writes it to the pipe's qvz parameter.
        /// </summary>
        private void menuItemCalculateQvz_Click(object sender, EventArgs e)
        {
            MEPSystem currentMepSystem = null;
            
            // Distinct rows behind the selected cells; rows that are not pipes are skipped.
            IEnumerable<DataGridViewRow> selectedRows = dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(cell => cell.OwningRow).Distinct();
            UIDocument document = uiApp.ActiveUIDocument;
            foreach (DataGridViewRow row in selectedRows)
            {
                ElementInfoCS elementInfoA = (ElementInfoCS)row.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;
                if (elementInfoA != null && elementInfoA.Element != null &&  elementInfoA.Element.Category != null && elementInfoA.Element.Category.Id.IntOrLong() == (long)BuiltInCategory.OST_PipeCurves)
                {
                    try
                    {
                        MEPCurve pipe = elementInfoA.Element as MEPCurve;
                        if (pipe != null)
                        {
                            // qhmax and U below are read from currentMepSystem, which here always
                            // equals this pipe's system.
                            if (currentMepSystem == null || (currentMepSystem != null && currentMepSystem.Id.IntOrLong() != pipe.MEPSystem.Id.IntOrLong()))
                            {
                                currentMepSystem = pipe.MEPSystem;
                            }

                            // When the pipe has no entry, SingleOrDefault gives a default pair
                            // whose Value is null, and the row is skipped.
                            var pipeFixtureInformationEntry =
                                pipeFixtureInformationDictionary
                                    .Where(trE => trE.Key == elementInfoA.Element.Id.IntOrLong()).SingleOrDefault();

                            if (pipeFixtureInformationEntry.Value != null)
                            {
                                PipeFixtureInformation pipeFixtureInformation = pipeFixtureInformationEntry.Value;
                                if (pipeFixtureInformation.FixturIdList != null && pipeFixtureInformation.FixturIdList.Count > 0)
                                {
                                    // Finds the fixture whose type has the largest qpt; on ties
                                    // the first one found is kept. qpt is read from the type
                                    // (Symbol), not the instance.
                                    double max_qpt = double.MinValue;
                                    FamilyInstance maxQptFamilyInstance = null;
                                    Parameter maxQptParametr = null;
                                    
                                    Parameter qhmax = currentMepSystem.GetParameter("qhmax");
                                    Parameter U = currentMepSystem.GetParameter("U");
                                    
                                    for (int j = 0; j < pipeFixtureInformation.FixturIdList.Count; j++)
                                    {
                                        FamilyInstance familyInstance =
                                            CollectorUtils.GetElement(document.Document, pipeFixtureInformation.FixturIdList[j]) as
                                                FamilyInstance;
                                        if (familyInstance != null && familyInstance.Symbol != null)
                                        {
                                            Parameter qptParameter = familyInstance.Symbol.GetParameter("qpt");
                                            if (qptParameter != null)
                                            {
                                                double qptValue = qptParameter.AsDouble();
                                                if (qptValue > max_qpt)
                                                {
                                                    maxQptFamilyInstance = familyInstance;
                                                    maxQptParametr = qptParameter;
                                                    max_qpt = qptValue;
                                                }
                                            }
                                        }
                                    }
                                    
                                    // If no fixture has qpt, or the system lacks qhmax or U,
                                    // nothing is written for this pipe and no message is shown.
                                    if (maxQptFamilyInstance != null && maxQptParametr != null && qhmax != null && U != null)
                                    {
                                        int u = U.AsInteger();
                                        int n = pipeFixtureInformation.SK;

                                        // n starts as the downstream count but is replaced by the
                                        // number of plumbing fixtures in the whole system whenever
                                        // the system exposes its elements.
                                        if (pipe.MEPSystem != null && pipe.MEPSystem.Elements != null)
                                        {
                                            n = 0;
                                            foreach (Autodesk.Revit.DB.Element pipeInSystem in pipe.MEPSystem.Elements)
                                            {
                                                if (pipeInSystem.Category != null && pipeInSystem.Category.Id.IntOrLong() == (long)BuiltInCategory.OST_PlumbingFixtures)
                                                {
                                                    n++;
                                                }
                                            }
                                        }

                                        // sk is the count below this pipe only, while n is the
                                        // count in the whole system.
                                        int sk = pipeFixtureInformation.SK;

                                        // Example: qhmax·u = 2, max_qpt = 1, n = 40 gives qhu =
                                        // 0.05; with sk = 3, y = 0.15, beta = 0.135, beta^0.686 ≈
                                        // 0.253, al ≈ 0.2 + 0.197 = 0.397 and q ≈ 1.98.
                                        double qhu = (qhmax.AsDouble() * u) / (max_qpt * n);
                                        double al = 0;
                                        double y = sk * qhu;
                                        // Below 0.015 al stays at the 0.200 floor; above it
                                        // grows from 0.200 with beta.
                                        if (0.015 <= y)
                                        {
                                            double beta = y - 0.015;
                                            al = 0.200d + 0.777 * Math.Pow(beta, 0.686);
                                        }
                                        else if (y < 0.015)
                                        {
                                            al = 0.200d;
                                        }
                                    
                                        // With al at its floor of 0.2, q equals max_qpt. The
                                        // result is set as is, with no unit conversion like the
                                        // one in CellValueChanged.
                                        double q = 5 * max_qpt * al;
                                        Parameter qvzParameter = elementInfoA.Element.GetParameter("qvz");
                                        try
                                        {
                                            qvzParameter.Set(q);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show(ex.Message, CurrentPackage.Package.DisplayName,
                                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception on one row is shown in a message box and the loop moves on
                        // to the next selected row.
                        MessageBox.Show(ex.Message, CurrentPackage.Package.DisplayName,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                }
            }
        }

        /// <summary>
        /// Rebuilds the grid from the selected node's whole subtree, including the node itself; it
        /// is also called directly to refresh or clear filters.
        /// </summary>
        private void treeViewIn_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag == null)
                return;

            ElementsToDataTable etdt = new ElementsToDataTable(false);

            allParameters = new Dictionary<string, ParameterInfo>();
            hiddenColumns = new HashSet<string>();
            // This copies the empty allParameters, so commonParameters also starts empty and is
            // filled by BuildTable.
            commonParameters = new Dictionary<string, ParameterInfo>(allParameters);

            List<Document> documents = new List<Document>();
            documents.Add(uiApp.ActiveUIDocument.Document);

            List<ElementInfoCS> elementInfoCS = new List<ElementInfoCS>();
            CollectElements(elementInfoCS, (PlumbingTreeElement)e.Node.Tag);

            DataTable tablePlumbing = etdt.BuildTable(elementInfoCS, hiddenColumns, ref allParameters, ref commonParameters, documents);
            // The built table holds every collected parameter; GetTmpTable keeps only the selected
            // ones before binding.
            ShowTmpTable(GetTmpTable(tablePlumbing, true));
        }

        /// <summary>
        /// The width handler is detached while binding so that the generated column widths and the
        /// restored ones are not recorded as user changes.
        /// </summary>
        private void ShowTmpTable(DataTable dt)
        {
            dataGridView.ColumnWidthChanged -= dataGridView_ColumnWidthChanged;
            // Clearing the source first removes the old generated columns before the new table is
            // bound.
            dataGridView.DataSource = null;
            dataGridView.DataSource = dt;

            foreach (string columnName in columnsWidths.Keys)
            {
                if (dataGridView.Columns.Contains(columnName))
                    dataGridView.Columns[columnName].Width = columnsWidths[columnName];
            }
            dataGridView.ColumnWidthChanged += dataGridView_ColumnWidthChanged;
        }

        /// <summary>
        /// Copies the selected columns that exist in the source, in selectedParameters order; with
        /// withData false it returns only the empty schema, which the filters then fill.
        /// </summary>
        private DataTable GetTmpTable(DataTable table, bool withData)
        {
            DataTable dt = new DataTable();

            foreach (string param in selectedParameters)
            {
                if (table.Columns.Contains(param))
                    dt.Columns.Add(param, table.Columns[param].DataType);
            }

            if (withData)
            {
                foreach (DataRow row in table.Rows)
                {
                    DataRow newRow = dt.NewRow();
                    foreach (DataColumn col in dt.Columns)
                        newRow[col] = row[col.ColumnName];
                    dt.Rows.Add(newRow);
                }
            }
            return dt;
        }

        /// <summary>
        /// Appends the service columns only if missing, so calling it again does not duplicate
        /// them.
        /// </summary>
        private void AddSpecialColumns()
        {
            if (!selectedParameters.Contains(GlobalRadiatorParameters.AGAElementHid_ParameterName))
                selectedParameters.Add(GlobalRadiatorParameters.AGAElementHid_ParameterName);
            if (!selectedParameters.Contains(GlobalRadiatorParameters.AGAElementHIDParameters_ParameterName))
                selectedParameters.Add(GlobalRadiatorParameters.AGAElementHIDParameters_ParameterName);
        }

        /// <summary>
        /// Collects depth first, parent before children; nodes without an element add nothing but
        /// their children are still visited.
        /// </summary>
        private void CollectElements(List<ElementInfoCS> elements, PlumbingTreeElement e)
        {
            if (e.Element != null)
                elements.Add(new ElementInfoCS(e.Element, true));
            foreach (PlumbingTreeElement child in e.Childs)
            {
                CollectElements(elements, child);
            }
        }

        /// <summary>
        /// Runs on every rebind, including the null assignment in ShowTmpTable; a column is shown
        /// only if it is selected and not in hiddenColumns.
        /// </summary>
        private void dataGridView_DataSourceChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewColumn column in ((DataGridView)sender).Columns)
            {
                if (hiddenColumns.Contains(column.Name) || !selectedParameters.Contains(column.Name))
                    column.Visible = false;
                else
                    column.Visible = true;
            }
        }

        /// <summary>
        /// Any error during reading, such as a missing or malformed file, is turned into null.
        /// </summary>
        private List<ParameterInfo> LoadSelectedParameters()
        {
            try
            {
                return ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), GlobalRadiatorParameters.SelectedParametersRadiatorsDataFile) as List<ParameterInfo>;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Errors are shown but not thrown, so the caller still uses the new choice for this
        /// session.
        /// </summary>
        private void SaveSelectedParameters(List<ParameterInfo> selectedParameters)
        {
            try
            {
                ApplicationData.SerializeXml(selectedParameters, GlobalRadiatorParameters.SelectedParametersRadiatorsDataFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// After a new column choice, the table is rebuilt and then cut back to the rows that were
        /// shown before, so an active filter survives the change.
        /// </summary>
        private void btSelectParameters_Click(object sender, EventArgs e)
        {
            SelectElementsForm form = new SelectElementsForm(allParameters, commonParameters, LoadSelectedParameters());
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                SaveSelectedParameters(form.SelectedParameters);
                
                selectedParameters = new List<string>(form.SelectedParameters.Select(x => x.Name));

                AddSpecialColumns();

                #region Установка строк, которые показывались до изменения выбранности

                if (treeViewIn.SelectedNode != null)
                {
                    HashSet<ElementInfoCS> selectedElementsFromCurrentGridView = new HashSet<ElementInfoCS>();
                    foreach (DataGridViewRow elementRow in dataGridView.Rows)
                    {
                        // If the service column is missing the set stays empty, and the filter
                        // below then shows no rows.
                        if (dataGridView.Columns.Contains(GlobalRadiatorParameters.AGAElementHid_ParameterName))
                        {
                            ElementInfoCS elementInfo = (ElementInfoCS)elementRow.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;
                            selectedElementsFromCurrentGridView.Add(elementInfo);
                        }
                    }

                    treeViewIn_AfterSelect(treeViewIn, new TreeViewEventArgs(treeViewIn.SelectedNode));

                    FilterRows(row => selectedElementsFromCurrentGridView.Contains(((ElementInfoCS)((DataRow)row)[GlobalRadiatorParameters.AGAElementHid_ParameterName])));
                }

                #endregion
            }
        }

        /// <summary>
        /// Rebuilds the grid with only the rows that match showRow; a null predicate leaves an
        /// empty grid.
        /// </summary>
        private void FilterRows(ShowRow<object> showRow)
        {
            DataTable dt = GetTmpTable((DataTable)dataGridView.DataSource, false);
            foreach (var item in dataGridView.Rows)
            {
                DataRow root = ((DataRowView)((DataGridViewRow)item).DataBoundItem).Row;

                if (showRow != null && showRow(root))
                {
                    DataRow dr = dt.NewRow();
                    foreach (DataColumn col in dt.Columns)
                        dr[col.ColumnName] = root[col.ColumnName];
                    dt.Rows.Add(dr);
                }
            }

            ShowTmpTable(dt);
        }
        
        private void btOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btExcel_Click(object sender, EventArgs e)
        {
            Excel.ExportToExcel(dataGridView);
        }

        /// <summary>
        /// Turns off the new-row line before the table dialog reads the grid, so no blank row is
        /// included.
        /// </summary>
        private void btDrawTable_Click(object sender, EventArgs e)
        {
            FindForm();
            dataGridView.AllowUserToAddRows = false;
            TableDataFormatForm form =
                new TableDataFormatForm(dataGridView, uiApp, null);
            form.ShowDialog();
        }

        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The clipboard is cleared even when no cell is selected.
            Clipboard.Clear();
            if (dataGridView.SelectedCells.Count > 0)
                Clipboard.SetDataObject(dataGridView.GetClipboardContent());
        }

        /// <summary>
        /// Selects every cell in the first visible column of the selection; the Revit sync is
        /// detached so it does not run once per cell, and the Revit selection is not updated by
        /// this action.
        /// </summary>
        private void selectColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataGridViewColumn column = dataGridView.SelectedCells.Cast<DataGridViewCell>().Where(cell => cell.OwningColumn.Visible).Select(cell => cell.OwningColumn).Distinct().FirstOrDefault();
            if (column != null)
            {
                dataGridView.SelectionChanged -= dataGridView_SelectionChanged;
                foreach (var row in dataGridView.Rows)
                {
                    ((DataGridViewRow)row).Cells[column.Index].Selected = true;
                }

                dataGridView.SelectionChanged += dataGridView_SelectionChanged;
            }
        }

        /// <summary>
        /// Asks for one value, seeded from the first selected cell, and writes it to every selected
        /// cell that is not read only; each write raises CellValueChanged, which sets the Revit
        /// parameter.
        /// </summary>
        private void changeValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridView.SelectedCells.Count > 0)
            {
                FormGetValue form = new FormGetValue(Ac.Mui.Localization.GetString("globalCaptionChangeValue"), dataGridView.SelectedCells[0]);
                form.ShowDialog();
                if (form.DialogResult == DialogResult.OK)
                {
                    string sortString = "";
                    List<Tuple<DataRow, string>> positionList = new List<Tuple<DataRow, string>>();
                    // The Before and After calls wrap the bulk edit and share sortString and
                    // positionList between them.
                    BidBrowserModify2.IfColumnSortedBeforeChange(dataGridView, ref sortString, ref positionList);

                    foreach (DataGridViewCell cell in dataGridView.SelectedCells)
                    {
                        if (!cell.ReadOnly)
                            cell.Value = form.ReturnValue;
                    }

                    BidBrowserModify2.IfColumnSortedAfterChange(dataGridView, sortString, positionList);
                    buttonExcel.Focus();
                }

            }
        }

        private void filterBySelectedDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<DataGridViewCell> cells = new List<DataGridViewCell>();
            foreach (DataGridViewCell cell in dataGridView.SelectedCells)
            {
                cells.Add(cell);
            }
            FilterByCells(cells);
        }

        /// <summary>
        /// A row is kept if, for every column among the given cells, its value equals at least one
        /// of that column's cell values. For example, cells A=1, A=2 and B=x keep a row with A=2,
        /// B=x and drop one with A=3.
        /// </summary>
        private void FilterByCells(List<DataGridViewCell> cells)
        {
            DataTable dt = GetTmpTable((DataTable)dataGridView.DataSource, false);

            Dictionary<int, bool> dic = new Dictionary<int, bool>(cells.Count);

            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                // The map is reused for each row: one entry per column, set to true when any cell
                // of that column matches.
                dic.Clear();

                foreach (DataGridViewCell cell in cells)
                {
                    if (!dic.ContainsKey(cell.ColumnIndex))
                        dic.Add(cell.ColumnIndex, false);

                    // DBNull equals DBNull, so an empty cell matches other empty cells.
                    if (row.Cells[cell.ColumnIndex].Value.Equals(cell.Value))
                        dic[cell.ColumnIndex] = true;
                }

                bool show = true;
                foreach (bool val in dic.Values)
                {
                    if (!val)
                    {
                        show = false;
                        break;
                    }
                }

                DataRow root = ((DataRowView)row.DataBoundItem).Row;

                if (show)
                {
                    DataRow dr = dt.NewRow();
                    foreach (DataColumn col in dt.Columns)
                        dr[col.ColumnName] = root[col.ColumnName];
                    dt.Rows.Add(dr);
                }
            }

            ShowTmpTable(dt);
        }

        /// <summary>
        /// Clears filters by rebuilding the table from the selected node.
        /// </summary>
        private void removeAllFiltersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            treeViewIn_AfterSelect(sender, new TreeViewEventArgs(treeViewIn.SelectedNode));
        }

        /// <summary>
        /// Shows each selected visible column's distinct non-empty values, taken from visible rows
        /// only, then filters the grid by the values picked in the dialog.
        /// </summary>
        private void distinctValuesInColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            IEnumerable<DataGridViewColumn> columns = dataGridView.SelectedCells.Cast<DataGridViewCell>().Where(cell => cell.OwningColumn.Visible).Select(cell => cell.OwningColumn).Distinct();
            DataTable table = new DataTable();
            // Columns are added in grid order, not in the order they were selected.
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                if (columns.Contains(column))
                    table.Columns.Add(column.Name, column.ValueType);
            }

            foreach (DataGridViewColumn column in columns)
            {
                IEnumerable<object> values = dataGridView.Rows.Cast<DataGridViewRow>()
                    .Where(row => row.Visible && row.Cells[column.Index].Value != DBNull.Value)
                    .OrderBy(row => row.Cells[column.Index].Value)
                    .Select(row => row.Cells[column.Index].Value)
                    .Distinct();
                // Each column fills rows from the top, so shorter columns leave DBNull below. For
                // example, A with {3,1,3} and B with {x} give the rows (1,x) and (3,empty).
                int i = 0;
                foreach (object value in values)
                {
                    DataRow row;
                    if (i < table.Rows.Count)
                        row = table.Rows[i];
                    else
                    {
                        row = table.NewRow();
                        table.Rows.Add(row);
                    }
                    row[column.Name] = value;
                    i++;
                }
            }

            DistinctValuesForm form = new DistinctValuesForm(table);
            form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                List<DataGridViewCell> cells = new List<DataGridViewCell>();
                foreach (DataGridViewCell cell in form.SelectedCells)
                {
                    // Each picked value is matched to the first grid cell holding it in the
                    // same-named column; FilterByCells only needs the column and the value.
                    foreach (DataGridViewRow row in dataGridView.Rows)
                    {
                        if (cell.Value.Equals(row.Cells[cell.OwningColumn.Name].Value))
                        {
                            cells.Add(row.Cells[cell.OwningColumn.Name]);
                            break;
                        }
                    }
                }
                FilterByCells(cells);
            }
        }

        /// <summary>
        /// Select Column is enabled only when exactly one column is selected; Change Value also
        /// needs that column and every selected cell to be writable.
        /// </summary>
        private void cmGrid_Opening(object sender, CancelEventArgs e)
        {
            List<DataGridViewColumn> selectedColumns = GetSelectedColumns();
            menuItemChangeValue.Enabled = false;
            menuItemSelectColumn.Enabled = false;
            if (selectedColumns.Count == 1)
            {
                menuItemSelectColumn.Enabled = true;
                if (!selectedColumns[0].ReadOnly)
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

        private List<DataGridViewColumn> GetSelectedColumns()
        {
            return dataGridView.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningColumn).Distinct().ToList();
        }

        /// <summary>
        /// When the form is shown with ShowDialog, setting DialogResult closes it; btOk_Click also
        /// calls Close.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
        
        #endregion

        /// <summary>
        /// Saves position and size into the static fields for the next instance.
        /// </summary>
        private void PlumbingBalancingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = this.Location.X;
            locationY = this.Location.Y;

            height = Height;
            width = Width;
        }

        private void SetPosition()
        {
            // A form closed at X = 0 counts as never saved and reopens at (100,100) with its
            // designer size.
            if (locationX != 0)
            {
                Location = new System.Drawing.Point(locationX, locationY);
                Size = new System.Drawing.Size(width, height);
            }
            else
            {
                Location = new System.Drawing.Point(100, 100);
            }
        }

        private void PlumbingBalancingForm_Load(object sender, EventArgs e)
        {
            SetPosition();
        }
        
        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            ConfigAppDomain.ShowHelp();
        }
    }

}
