/*
 * Shows radiator data rows in a BidBrowser grid and keeps the calculated columns of each row in
 * line with its input columns. With the one-argument constructor, the user first picks the
 * wall-based or level-based radio button, which sets rfaFileName and enables Open. Open, or the
 * template-directory item, reads one or more text files through FamilyData into a single DataTable
 * and binds it to the browser; Add appends more files, and the two Save items write the rows back
 * through the first file's FamilyData. The three-argument constructor hides the menu, binds a
 * given table and also writes each edited cell into the Revit Element stored in its row. Editing
 * an input cell recalculates that row through RadiatorParameters, and the context-menu item edits
 * several rows at once; column visibility follows a parameter selection kept in an XML file.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using System.IO;
using JalmeNia.Revit.Extentions.Common.Controls;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using JalmeNia.ElementUtils;
using Ac.AppApi;
using Ac.Mui;
using JalmeNia.Utilities;
using JalmeNia.Utilities.AppDomainUtils;
using JalmeNia.Revit.Extentions.Utilities;
using JalmeNia.ElementExtentions;
using JalmeNia.Revit.UnitUtilities;

namespace JalmeNia.Revit.RHeating.FamilyData
{
    public partial class FamilyDataForm : Form , IF1Help
    {
        

        /// <summary>
        /// Full paths of the files whose rows are in dataTable. Open clears and refills it, and Add
        /// uses it to refuse a file that is already loaded, comparing exact path strings.
        /// </summary>
        List<string> _openFiles = new List<string>();

        /// <summary>
        /// Created in the constructor instead of the designer, because it goes into the browser's
        /// grid context menu and not into this form's own menu.
        /// </summary>
        private ToolStripMenuItem menuItemRadiatorParameters;

        /// <summary>
        /// XML file that keeps the chosen parameter list between sessions; LoadSelectedParameters
        /// reads it and SaveSelectedParameters writes it.
        /// </summary>
        private string _XmlSelectedParametersFile = GlobalRadiatorParameters.SelectedParametersRadiatorsDataFile;
        /// <summary>
        /// Built by Open or the template-directory item, extended by Add and written by Save. The
        /// three-argument constructor binds its table to the browser without setting this field.
        /// </summary>
        private DataTable dataTable;
        /// <summary>
        /// Per-column flags keyed by column name, set only by the three-argument constructor. While
        /// it is null, DataGridView_DataSourceChanged decides visibility from the selection alone.
        /// </summary>
        private Dictionary<string, ColumnInfo> columnInfo;

        /// <summary>
        /// Locked by SetReadOnly(true) and unlocked while recalculated values are written back.
        /// Every name in calculatedColumns is also here, and TemperatureValues and NominalDiameter
        /// are in inputColumns as well.
        /// </summary>
        string[] readOnlyColumns = { GlobalRadiatorParameters.TemperatureValues_ParameterName, GlobalRadiatorParameters.Factor_ParameterName, GlobalRadiatorParameters.PowerCalculated_ParameterName,
                              GlobalRadiatorParameters.Flow_ParameterName, GlobalRadiatorParameters.PressureDropR_ParameterName, GlobalRadiatorParameters.PressureDropV_ParameterName,
                              GlobalRadiatorParameters.PressureDrop_ParameterName, GlobalRadiatorParameters.NominalDiameter_ParameterName, GlobalRadiatorParameters.SCP_ParameterName,
                              GlobalRadiatorParameters.RCP_ParameterName, GlobalRadiatorParameters.NominalDiameterValues_ParameterName};
        /// <summary>
        /// A value change in one of these columns starts a recalculation of its row in
        /// DataGridView_CellValueChanged; SetReadOnly gives them the second background colour.
        /// </summary>
        string[] inputColumns = { GlobalRadiatorParameters.TemperatureValues_ParameterName, GlobalRadiatorParameters.FSL_ParameterName, GlobalRadiatorParameters.Length_ParameterName,
                              GlobalRadiatorParameters.Factora_ParameterName, GlobalRadiatorParameters.Factorb_ParameterName, GlobalRadiatorParameters.n_ParameterName,
                              GlobalRadiatorParameters.kv_ParameterName, GlobalRadiatorParameters.FactorFSL_ParameterName, GlobalRadiatorParameters.NominalDiameter_ParameterName,
                              GlobalRadiatorParameters.KCoefficient_ParameterName};
        /// <summary>
        /// Results of RadiatorParameters.Recalculate. A change in one of them never starts a
        /// recalculation; SetReadOnly gives them the first background colour.
        /// </summary>
        string[] calculatedColumns = { GlobalRadiatorParameters.Factor_ParameterName, GlobalRadiatorParameters.PowerCalculated_ParameterName,
                              GlobalRadiatorParameters.Flow_ParameterName, GlobalRadiatorParameters.PressureDropR_ParameterName, GlobalRadiatorParameters.PressureDropV_ParameterName,
                              GlobalRadiatorParameters.PressureDrop_ParameterName};

        /// <summary>
        /// FamilyData of the first file loaded by Open or the template-directory item. Save and
        /// Save View call SaveToFile on it, and both menu items are enabled only after such a load.
        /// </summary>
        FamilyData fd;
        /// <summary>
        /// The same instance is passed to every bidBrowser.Init call.
        /// </summary>
        FamilyDataFormControler controler;
        UIApplication uiApp;
        /// <summary>
        /// Set by the radio button handlers, passed to each FamilyData and copied beside saved
        /// files. When the unit system is neither metric nor imperial it holds only the program
        /// data folder.
        /// </summary>
        string rfaFileName;
        /// <summary>
        /// Names of the columns to show. Filled from the XML file in the constructor, replaced
        /// after the selection dialog returns OK, and left empty when the file cannot be read.
        /// </summary>
        List<string> selectedParameters;
        /// <summary>
        /// Filled by InitParameters and passed to the selection dialog; it is created empty and
        /// nothing shown adds to it.
        /// </summary>
        Dictionary<string, ParameterInfo> commonParameters;
        /// <summary>
        /// One entry per column of the bound table, built by InitParameters for the selection
        /// dialog.
        /// </summary>
        Dictionary<string, ParameterInfo> allParameters;

        /// <summary>
        /// These four fields are static, so every instance of the form shares them: FormClosing
        /// saves the bounds and SetPosition restores them when the next instance loads.
        /// </summary>
        private static int locationX;
        private static int locationY;
        private static int height;
        private static int width;

        /// <summary>
        /// Set after the first good load through Open. From then on Open leaves the dialog's
        /// initial directory alone.
        /// </summary>
        private bool _openWasPerformed;

        /// <summary>
        /// InitializeComponent must run first, because localization and menu wiring use the
        /// controls it creates. The handlers hooked here are shared by both constructors.
        /// </summary>
        public FamilyDataForm(UIApplication uiApp)
        {
            InitializeComponent();

            // Localization fills the general texts first; the menu items are then set one by one,
            // so their own keys win.
            Localization.SetControlsText(this);
            Localization.SetControlText(bidBrowser);
            menuItemFile.Text = Localization.GetString("menuItemFile");
            menuItemOpen.Text = Localization.GetString("menuItemOpen");
            menuItemSave.Text = Localization.GetString("menuItemSave");
            menuItemAdd.Text = Localization.GetString("menuItemAdd");
            menuItemSaveView.Text = Localization.GetString("menuItemSaveView");
            menuItemOpenTemplateDirectory.Text = Localization.GetString("menuItemOpenTemplateDirectory");

            this.uiApp = uiApp;

            controler = new FamilyDataFormControler();

            // Add menu item to right click menu
            int firstMenuSeparatorIndex = GetFirstMenuSeparatorIndex(bidBrowser.GridContextMenu.Items);
            // The separator goes at the index of the first existing separator and the new item
            // just after it. Example: [Copy, Paste, ---, Export] gives index 2 and [Copy, Paste,
            // ---, Radiator Parameters, ---, Export]; with no separator both go to the top.
            bidBrowser.GridContextMenu.Items.Insert(firstMenuSeparatorIndex, new ToolStripSeparator());

            // menuItemRadiatorParameters
            this.menuItemRadiatorParameters = new ToolStripMenuItem();
            this.menuItemRadiatorParameters.Name = "menuItemRadiatorParameters";
            this.menuItemRadiatorParameters.Size = new System.Drawing.Size(203, 22);
            this.menuItemRadiatorParameters.Text = Localization.GetString("menuItemRadiatorParameters");
            this.menuItemRadiatorParameters.Click += new System.EventHandler(this.miRadiatorParameters_Click);
            bidBrowser.GridContextMenu.Items.Insert(firstMenuSeparatorIndex + 1, this.menuItemRadiatorParameters);

            // Each rebind through bidBrowser.Init raises this, which reapplies locks, colours,
            // visibility and the row count.
            bidBrowser.DataGridView.DataSourceChanged += DataGridView_DataSourceChanged;

            bidBrowser.DataGridView.CellValueChanged += DataGridView_CellValueChanged;

            bidBrowser.GenericButton.Text = Localization.GetString("buttonSelectParameters");
            bidBrowser.GenericButton.Click += GenericButton_Click;

            // The cancel button is relabelled as a close button, with its own key.
            this.buttonCancel.Text = Localization.GetString("buttonClose");

            // This local list shadows the field; only the names are kept in the field.
            List<ParameterInfo> selectedParameters = LoadSelectedParameters();
            if (selectedParameters != null)
            {
                this.selectedParameters = new List<string>(selectedParameters.Select(x => x.Name));
            }
            else
            {
                this.selectedParameters = new List<string>();
            }
        }

        /// <summary>
        /// Returns the index of the first ToolStripSeparator, or 0 when there is none or the
        /// collection is empty, so the caller then inserts at the top.
        /// </summary>
        internal int GetFirstMenuSeparatorIndex(ToolStripItemCollection toolStripItemCollection)
        {
            for (int i = 0; i < toolStripItemCollection.Count; i++)
            {
                if (toolStripItemCollection[i] is ToolStripSeparator)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Any failure, such as a missing file or unreadable XML, gives null instead of an
        /// exception; the constructor treats null as no selection, and the selection dialog gets
        /// that null as it is.
        /// </summary>
        private List<ParameterInfo> LoadSelectedParameters()
        {
            try
            {
                return (List<ParameterInfo>)ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), _XmlSelectedParametersFile);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A failure is shown to the user and not thrown, so the caller goes on and still changes
        /// the in-memory selection.
        /// </summary>
        private void SaveSelectedParameters(List<JalmeNia.ElementExtentions.ParameterInfo> selectedParameters)
        {
            try
            {
                ApplicationData.SerializeXml(selectedParameters, _XmlSelectedParametersFile);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The dialog starts from the selection saved on disk, not from the in-memory list. On OK
        /// the selection is saved, the names are replaced and the visibility handler is called
        /// directly, with the grid as sender, because the data source has not changed; on Cancel
        /// nothing changes.
        /// </summary>
        private void GenericButton_Click(object sender, EventArgs e)
        {
            var selectElementsForm = new JalmeNia.Revit.Extentions.Common.Controls.SelectElementsForm(allParameters, commonParameters, LoadSelectedParameters());

            selectElementsForm.ShowDialog();
            if (selectElementsForm.DialogResult == DialogResult.OK)
            {
                SaveSelectedParameters(selectElementsForm.SelectedParameters);
                selectedParameters = new List<string>(selectElementsForm.SelectedParameters.Select(x => x.Name));
                DataGridView_DataSourceChanged(bidBrowser.DataGridView, e);
            }
        }

        /// <summary>
        /// Runs the one-argument constructor first, then hides the menu so no file can be opened,
        /// binds the given table and adds a second CellValueChanged handler, so a cell edit runs
        /// both the recalculation and the write-back to the element.
        /// </summary>
        public FamilyDataForm(UIApplication uiApp, DataTable dataTable, Dictionary<string, ColumnInfo> columnInfo) : this(uiApp)
        {
            menuStrip.Visible = false;

            bidBrowser.Init(uiApp, dataTable, controler);
            this.columnInfo = columnInfo;

            bidBrowser.DataGridView.CellValueChanged += DataGridView_CellValueChanged2;
            InitParameters(dataTable);
        }

        /// <summary>
        /// Writes the edited cell into the Revit Element held in the row's AGAElementHid column,
        /// using the parameter named like the column. Doubles go through Parameter_DUT_ToApi,
        /// Yes/No integers become 1 or 0, other integers and strings are set as they are, and other
        /// storage types are left alone.
        /// </summary>
        private void DataGridView_CellValueChanged2(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = bidBrowser.DataGridView.Rows[e.RowIndex];

            // Every grid column needs an entry in columnInfo, or this lookup throws. Columns
            // marked read-only there are never written to the element.
            if (columnInfo[bidBrowser.DataGridView.Columns[e.ColumnIndex].Name].ReadOnly)
                return;

            Element element = (Element)row.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;
            string parameterName = bidBrowser.DataGridView.Columns[e.ColumnIndex].Name;
            Parameter parameter = element.GetParameter(parameterName);

            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    parameter.Set(((double)(row.Cells[e.ColumnIndex].Value)).Parameter_DUT_ToApi(parameter));
                    break;
                case StorageType.Integer:
                    if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                        parameter.Set((bool)row.Cells[e.ColumnIndex].Value == true ? 1 : 0);
                    else
                        parameter.Set((int)row.Cells[e.ColumnIndex].Value);
                    break;
                case StorageType.String:
                    parameter.Set((string)row.Cells[e.ColumnIndex].Value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A change in an input column loads every column of that row into a new
        /// RadiatorParameters, recalculates it and writes the result back into the same row.
        /// </summary>
        private void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {

            // Dont recalculate if a calculated parameter was changed
            if (calculatedColumns.Contains(bidBrowser.DataGridView.Columns[e.ColumnIndex].Name))
            {
                return;
            }

            // Columns in neither list, such as descriptive text, change without any recalculation.
            if (!inputColumns.Contains(bidBrowser.DataGridView.Columns[e.ColumnIndex].Name))
            {
                return;
            }

            DataGridViewRow row = bidBrowser.DataGridView.Rows[e.RowIndex];

            // Unlock the read-only columns before writing back. The write-back loop only fills
            // columns whose ReadOnly is false, so without this no calculated result would reach
            // the grid. They are locked again at the end.
            SetReadOnly(false);

            RadiatorParameters radiator = new RadiatorParameters();

            foreach (DataGridViewColumn column in bidBrowser.DataGridView.Columns)
            {
                radiator.SetValueFromList(column.Name, row.Cells[column.Name].Value);
            }

            radiator.Recalculate(true);

            // Detached while the row is written back, so the writes do not recalculate it again.
            bidBrowser.DataGridView.CellValueChanged -= DataGridView_CellValueChanged;
            foreach (DataGridViewColumn column in bidBrowser.DataGridView.Columns)
            {
                if (!column.ReadOnly)
                {
                    // Only columns that are not read-only are written. Columns locked by
                    // columnInfo and not listed in readOnlyColumns stay locked, so their cells
                    // keep their values.
                    row.Cells[column.Name].Value = radiator.GetValue(column.Name);
                }
            }
            bidBrowser.DataGridView.CellValueChanged += DataGridView_CellValueChanged;
            SetReadOnly(true);

        }

        /// <summary>
        /// Only the ReadOnly flag depends on the argument; the two colour loops run on every call,
        /// so the colours stay whether columns are locked or not. Missing columns are skipped, and
        /// an exception while setting one column is ignored so the others are still set.
        /// </summary>
        private void SetReadOnly(bool readOnly)
        {
            foreach (string column in readOnlyColumns)
            {
                if (bidBrowser.DataGridView.Columns.Contains(column))
                {
                    try
                    {
                        bidBrowser.DataGridView.Columns[column].ReadOnly = readOnly;
                    }
                    catch { }
                }
            }
            foreach (string column in calculatedColumns)
            {
                if (bidBrowser.DataGridView.Columns.Contains(column))
                {
                    try
                    {
                        bidBrowser.DataGridView.Columns[column].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 238, 181, 174);
                    }
                    catch { }
                }
            }
            foreach (string column in inputColumns)
            {
                if (bidBrowser.DataGridView.Columns.Contains(column))
                {
                    try
                    {
                        bidBrowser.DataGridView.Columns[column].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 220, 231, 163);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Runs after every rebind and directly after the selection dialog. SetReadOnly runs first,
        /// then columnInfo sets ReadOnly per column, so its flag wins: TemperatureValues, locked by
        /// SetReadOnly, becomes editable when its ColumnInfo says ReadOnly is false.
        /// </summary>
        private void DataGridView_DataSourceChanged(object sender, EventArgs e)
        {
            var dataGridView = (DataGridView)sender;

            if (dataGridView.Columns.Count > 0)
            {
                SetReadOnly(true);
            }

            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                if (columnInfo != null)
                {
                    // This local shadows the field. A column missing from the dictionary throws
                    // here.
                    var columnInfo = this.columnInfo[column.Name];
                    column.ReadOnly = columnInfo.ReadOnly;
                    // A column is shown only when it is selected or is a group field; with
                    // columnInfo it must also not be marked hidden.
                    if (selectedParameters.Contains(column.Name) || bidBrowser.GroupFields.Contains(column.Name))
                    {
                        column.Visible = !columnInfo.Hidden;
                    }
                    else
                    {
                        column.Visible = false;
                    }
                }
                else
                {
                    column.Visible = selectedParameters.Contains(column.Name) || bidBrowser.GroupFields.Contains(column.Name);
                }
            }

            // The localized text and the count are joined with no separator added here.
            labelNumberOfElements.Text = Localization.GetString("labelNumberOfElements") + dataGridView.Rows.Count.ToString();
        }

        /// <summary>
        /// Bulk edit of the visible rows that hold selected cells. All of their values are loaded
        /// one after another into one RadiatorParameters, which then seeds the dialog; with nothing
        /// selected the dialog opens with a new, unfilled object.
        /// </summary>
        private void miRadiatorParameters_Click(object sender, EventArgs e)
        {
            // This query is deferred. It is enumerated once to collect values and again
            // after the dialog closes. Each selected cell yields its row, so Distinct stops a row
            // with several selected cells from being counted more than once.
            var selectRows = from cell in bidBrowser.DataGridView.SelectedCells.Cast<DataGridViewCell>()
                             where cell.OwningRow.Visible == true
                             select cell.OwningRow;
            selectRows = selectRows.Distinct();

            RadiatorParameters radiator = new RadiatorParameters();
            foreach (var row in selectRows)
            {
                foreach (DataGridViewColumn column in bidBrowser.DataGridView.Columns)
                {
                    radiator.SetValueFromList(column.Name, row.Cells[column.Name].Value);
                }
            }

            // The dialog gets radiator itself, and radiator is read again after the dialog closes.
            RadiatorParametersForm fr = new RadiatorParametersForm(radiator);
            fr.ShowDialog();
            if (fr.DialogResult == DialogResult.OK)
            {
                // Detach the single-row recalculation while many cells are written. Otherwise
                // every assignment below would recalculate its row again.
                // DataGridView_CellValueChanged2 stays attached, so element write-back still runs.
                // The handler is attached again after the loop.
                bidBrowser.DataGridView.CellValueChanged -= DataGridView_CellValueChanged;
                SetReadOnly(false);
                foreach (var row in selectRows)
                {
                    // Each row gets its own object: columns for which radiator.IsValueTheSame is
                    // true take the dialog's value, the others keep the row's own value, and the
                    // row is then recalculated alone.
                    RadiatorParameters singleRow = new RadiatorParameters();
                    foreach (DataGridViewColumn column in bidBrowser.DataGridView.Columns)
                    {
                        if (radiator.IsValueTheSame(column.Name))
                        {
                            singleRow.SetValue(column.Name, radiator.GetValue(column.Name));
                        }
                        else
                        {
                            singleRow.SetValue(column.Name, row.Cells[column.Name].Value);
                        }
                    }
                    singleRow.Recalculate(true);

                    foreach (DataGridViewColumn column in bidBrowser.DataGridView.Columns)
                    {
                        if (!column.ReadOnly)
                        {
                            row.Cells[column.Name].Value = singleRow.GetValue(column.Name);
                        }
                    }
                }
                bidBrowser.DataGridView.CellValueChanged += DataGridView_CellValueChanged;
                SetReadOnly(true);
            }
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            fr.Dispose();
        }
        /// <summary>
        /// Keeps the bounds in the static fields so the next instance opens in the same place.
        /// </summary>
        private void FamilyDataForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = this.Location.X;
            locationY = this.Location.Y;
            height = this.Height;
            width = this.Width;
        }

        /// <summary>
        /// A nonzero locationX restores both location and size; until a form has been closed in
        /// this session the statics are 0, so the form goes to (100, 100) with the size set in the
        /// designer.
        /// </summary>
        private void SetPosition()
        {
            if (locationX != 0)
            {
                this.Location = new System.Drawing.Point(locationX, locationY);
                this.Size = new System.Drawing.Size(width, height);
            }
            else
            {
                this.Location = new System.Drawing.Point(100, 100);
            }
        }


        /// <summary>
        /// Load runs before the form is first shown, so the position is applied before it appears.
        /// </summary>
        private void FamilyDataForm_Load(object sender, EventArgs e)
        {
            SetPosition();
        }


        /// <summary>
        /// Adds one ParameterInfo per column, keyed by column name; a DataTable cannot hold two
        /// columns with the same name, so Add never meets a duplicate key here. The selection
        /// button becomes visible only now, once a table exists.
        /// </summary>
        private void InitParameters(DataTable dataTable)
        {
            // All parameters
            this.allParameters = new Dictionary<string, ParameterInfo>();
            foreach (DataColumn column in dataTable.Columns)
            {
                allParameters.Add(column.ColumnName, new ParameterInfo(column.ColumnName, false, ""));
            }

            // Common parameters
            this.commonParameters = new Dictionary<string, ParameterInfo>();

            bidBrowser.GenericButton.Visible = true;
        }

        /// <summary>
        /// Bound to HelpRequested, which is raised when F1 is pressed on the form.
        /// </summary>
        public void OpenHelp(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
            ConfigAppDomain.ShowHelp();
        }
        /// <summary>
        /// The first chosen file sets the table's columns. A later file is merged only when it has
        /// exactly the columns of that table.
        /// </summary>
        private void miOpen_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            // Only the first Open starts in the library folder for the document's unit system;
            // failures while finding it are ignored and the dialog keeps its default directory.
            if (!_openWasPerformed)
                try
                {
                    var instanceLibPath = System.IO.Path.Combine(CurrentComponent.ProgramDataFolder, LibraryUtilities.GetLibraryName(uiApp.ActiveUIDocument.Document.DisplayUnitSystem));

                    if (System.IO.Directory.Exists(instanceLibPath))
                    {
                        openFileDialog1.InitialDirectory = instanceLibPath;
                    }
                }
                catch { }

            openFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            openFileDialog1.Multiselect = true;

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (openFileDialog1.FileNames != null && openFileDialog1.FileNames.Count() > 0)
                {
                    _openFiles.Clear();

                    fd = new FamilyData(uiApp, rfaFileName, openFileDialog1.FileNames[0]);
                    if (fd.goodFormat)
                    {
                        _openWasPerformed = true;

                        dataTable = fd.ToDataTable();
                        _openFiles.Add(openFileDialog1.FileNames[0]);
                        for (int i = 1; i < openFileDialog1.FileNames.Length; i++)
                        {
                            // fd stays the first file's, whose header names the table's columns.
                            // Save calls SaveToFile on it.
                            var dataT = new FamilyData(uiApp, rfaFileName, openFileDialog1.FileNames[i]).ToDataTable();

                            // A later file is accepted when it has the same number of columns and
                            // each of its names is in the table. Example: table [A, B, C] accepts
                            // [C, A, B] but rejects [A, B] by count and [A, B, D] by name.
                            bool isGood = dataT.Columns.Count == dataTable.Columns.Count;
                            foreach (DataColumn dataColumn in dataT.Columns)
                            {
                                if (!dataTable.Columns.Contains(dataColumn.ColumnName))
                                {
                                    isGood = false;
                                }
                            }
                            if (isGood)
                            {
                                _openFiles.Add(openFileDialog1.FileNames[i]);

                                foreach (DataRow dataRow in dataT.Rows)
                                {
                                    DataRow row = dataTable.NewRow();
                                    foreach (DataColumn item in dataTable.Columns)
                                    {
                                        // Values are copied by column name, so a different column
                                        // order in the file does not matter.
                                        row[item.ColumnName] = dataRow[item.ColumnName];
                                    }
                                    dataTable.Rows.Add(row);
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(string.Format(Localization.GetString("messageNotSameType"), openFileDialog1.FileNames[i]), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }

                        // InitParameters runs before Init, so the selection dialog lists the new
                        // columns when the rebind reapplies visibility.
                        InitParameters(dataTable);

                        bidBrowser.Init(uiApp, dataTable, controler);

                        menuItemSave.Enabled = true;
                        menuItemSaveView.Enabled = true;
                        menuItemAdd.Enabled = true;
                        // The radio buttons are disabled after a load, so rfaFileName cannot
                        // change under the loaded data.
                        radioButtonLevelBased.Enabled = false;
                        radioButtonWallbased.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole dataTable, in the format of the first file loaded, then copies the
        /// family file beside it under the same name with the .rfa extension, overwriting any file
        /// there. Example: C:\x\rad.txt gives C:\x\rad.rfa; the copy is skipped when that path
        /// equals rfaFileName.
        /// </summary>
        private void miSave_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            saveFileDialog1.FilterIndex = 1;
            // The dialog starts in My Documents when that folder resolves; otherwise it restores
            // the current directory after closing.
            if (!string.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)))
            {
                saveFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            else
            {
                saveFileDialog1.RestoreDirectory = true;
            }

            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = System.IO.Path.ChangeExtension(saveFileDialog1.FileName, ".rfa");
                try
                {

                    fd.SaveToFile(dataTable, saveFileDialog1.FileName);
                    if (rfaFileName != path)
                    {
                        System.IO.File.Copy(rfaFileName, path, true);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Appends the rows of more files to the current table. A file already in _openFiles is
        /// reported and skipped, a badly formatted one is skipped without a message, and the column
        /// check is the same as in Open.
        /// </summary>
        private void miAdd_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            openFileDialog1.Multiselect = true;

            // A new dialog has an empty InitialDirectory, so it starts in the library folder for
            // the document's unit system.
            if (string.IsNullOrWhiteSpace(openFileDialog1.InitialDirectory) || (!string.IsNullOrWhiteSpace(openFileDialog1.InitialDirectory) && !Directory.Exists(openFileDialog1.InitialDirectory)))
            {
                string path = Path.Combine(CurrentComponent.ProgramDataFolder, LibraryUtilities.GetLibraryName(uiApp.ActiveUIDocument.Document.DisplayUnitSystem));
                openFileDialog1.InitialDirectory = path;
            }

            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                for (int i = 0; i < openFileDialog1.FileNames.Length; i++)
                {
                    if (!_openFiles.Contains(openFileDialog1.FileNames[i]))
                    {
                        // fd stays the opened file's, whose header Save writes.
                        var added = new FamilyData(uiApp, rfaFileName, openFileDialog1.FileNames[i]);
                        if (added.goodFormat)
                        {
                            var data = added.ToDataTable();

                            bool isGood = data.Columns.Count == dataTable.Columns.Count;
                            foreach (DataColumn dataColumn in data.Columns)
                            {
                                if (!dataTable.Columns.Contains(dataColumn.ColumnName))
                                {
                                    isGood = false;
                                }
                            }
                            if (isGood)
                            {
                                _openFiles.Add(openFileDialog1.FileNames[i]);

                                foreach (DataRow dataRow in data.Rows)
                                {
                                    DataRow row = dataTable.NewRow();
                                    foreach (DataColumn item in dataTable.Columns)
                                    {
                                        row[item.ColumnName] = dataRow[item.ColumnName];
                                    }
                                    dataTable.Rows.Add(row);
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(string.Format(Localization.GetString("messageNotSameType"), openFileDialog1.FileNames[i]), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format(Localization.GetString("messageAlreadyOpen"), openFileDialog1.FileNames[i]), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }

                // Rebinds after every OK, even when no file was added.
                bidBrowser.Init(uiApp, dataTable, controler);
            }
        }

        /// <summary>
        /// Saves only the rows of the table the grid is bound to. The new table takes its column
        /// names and types from this.dataTable, and every column of the bound table must exist
        /// there or the copy throws.
        /// </summary>
        private void miSaveView_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            saveFileDialog1.FilterIndex = 1;
            if (!string.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)))
            {
                saveFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            else
            {
                saveFileDialog1.RestoreDirectory = true;
            }

            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = System.IO.Path.ChangeExtension(saveFileDialog1.FileName, ".rfa");
                DataTable dataTableVisible = (DataTable)bidBrowser.DataGridView.DataSource;
                // This local shadows the dataTable field, which only supplies the columns.
                DataTable dataTable = new DataTable();
                foreach (DataColumn item in this.dataTable.Columns)
                {
                    dataTable.Columns.Add(item.ColumnName, item.DataType);
                }
                foreach (DataRow item in dataTableVisible.Rows)
                {
                    var row = dataTable.NewRow();
                    foreach (DataColumn column in dataTableVisible.Columns)
                    {
                        row[column.ColumnName] = item[column.ColumnName];
                    }
                    dataTable.Rows.Add(row);
                }

                try
                {

                    // Written with the first file's FamilyData, then the family file is copied
                    // beside it, as in Save.
                    fd.SaveToFile(dataTable, saveFileDialog1.FileName);

                    if (rfaFileName != path)
                    {
                        System.IO.File.Copy(rfaFileName, path, true);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Setting DialogResult on a modal form closes it. The designer creates this button hidden.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Builds the wall family path from the program data folder and the library subfolder for
        /// the document's unit system, then enables the two open items.
        /// </summary>
        private void rbWallbased_CheckedChanged(object sender, EventArgs e)
        {
            rfaFileName = CurrentComponent.ProgramDataFolder;
            DisplayUnit displayUnit = uiApp.ActiveUIDocument.Document.DisplayUnitSystem;
            if (displayUnit == DisplayUnit.METRIC)
            {
                rfaFileName = System.IO.Path.Combine(rfaFileName, @"Metric Library\M-Radiator-Wall.rfa");
            }
            else if (displayUnit == DisplayUnit.IMPERIAL)
            {
                rfaFileName = System.IO.Path.Combine(rfaFileName, @"Imperial Library\I-Radiator-Wall.rfa");
            }

            menuItemOpen.Enabled = true;
            menuItemOpenTemplateDirectory.Enabled = true;
        }

        /// <summary>
        /// Same as the wall-based handler, but for the floor family file.
        /// </summary>
        private void rbLevelBased_CheckedChanged(object sender, EventArgs e)
        {
            rfaFileName = CurrentComponent.ProgramDataFolder;
            DisplayUnit displayUnit = uiApp.ActiveUIDocument.Document.DisplayUnitSystem;
            if (displayUnit == DisplayUnit.METRIC)
            {
                rfaFileName = System.IO.Path.Combine(rfaFileName, @"Metric Library\M-Radiator-Floor.rfa");
            }
            else if (displayUnit == DisplayUnit.IMPERIAL)
            {
                rfaFileName = System.IO.Path.Combine(rfaFileName, @"Imperial Library\I-Radiator-Floor.rfa");
            }

            menuItemOpen.Enabled = true;
            menuItemOpenTemplateDirectory.Enabled = true;
        }

        /// <summary>
        /// Loads files like Open, but always tries the library folder first and does not set
        /// _openWasPerformed. Path.Combine runs outside the try, so an exception there is not
        /// caught.
        /// </summary>
        private void miOpenTemplateDirectory_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            var instanceLibPath = Path.Combine(CurrentComponent.ProgramDataFolder, LibraryUtilities.GetLibraryName(uiApp.ActiveUIDocument.Document.DisplayUnitSystem));
            try
            {
                if (Directory.Exists(instanceLibPath))
                {
                    openFileDialog1.InitialDirectory = instanceLibPath;
                }
            }
            catch { }

            openFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            openFileDialog1.Multiselect = true;
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                if (openFileDialog1.FileNames != null && openFileDialog1.FileNames.Count() > 0)
                {
                    // The list of open files is cleared before the first file is read, as in Open.
                    _openFiles.Clear();

                    fd = new FamilyData(uiApp, rfaFileName, openFileDialog1.FileNames[0]);
                    if (fd.goodFormat)
                    {
                        dataTable = fd.ToDataTable();
                        _openFiles.Add(openFileDialog1.FileNames[0]);
                        for (int i = 1; i < openFileDialog1.FileNames.Length; i++)
                        {
                            var dataT = new FamilyData(uiApp, rfaFileName, openFileDialog1.FileNames[i]).ToDataTable();

                            bool isGood = dataT.Columns.Count == dataTable.Columns.Count;
                            foreach (DataColumn dataColumn in dataT.Columns)
                            {
                                if (!dataTable.Columns.Contains(dataColumn.ColumnName))
                                {
                                    isGood = false;
                                }
                            }
                            if (isGood)
                            {
                                _openFiles.Add(openFileDialog1.FileNames[i]);

                                foreach (DataRow dataRow in dataT.Rows)
                                {
                                    DataRow row = dataTable.NewRow();
                                    foreach (DataColumn item in dataTable.Columns)
                                    {
                                        row[item.ColumnName] = dataRow[item.ColumnName];
                                    }
                                    dataTable.Rows.Add(row);
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(string.Format(Localization.GetString("messageNotSameType"), openFileDialog1.FileNames[i]), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }

                        // Parameters are rebuilt before the rebind, and the same menu and radio
                        // button states as in Open follow.
                        InitParameters(dataTable);


                        bidBrowser.Init(uiApp, dataTable, controler);

                        menuItemSave.Enabled = true;
                        menuItemSaveView.Enabled = true;
                        menuItemAdd.Enabled = true;
                        radioButtonLevelBased.Enabled = false;
                        radioButtonWallbased.Enabled = false;
                    }
                }
            }
        }
    }
}
