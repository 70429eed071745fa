/*
 * Lets the user pick one connector position and apply it to a set of radiator elements chosen
 * through an element browser. The ShowDialog overload sets up the browser and opens the form. On
 * Load, every browser row's values are fed into one shared RadiatorParameters, and the list view
 * is filled from the connection types when rp reports them the same. Choosing a list item stores
 * its code; OK writes that code into rp, then rebuilds, recalculates and writes back each row and
 * its Revit element. Window position and size are kept in static fields between instances.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalmeNia.ElementExtentions;
using JalmeNia.ElementUtils;
using JalmeNia.Revit.Extentions;
using JalmeNia.Revit.Extentions.Common;
using JalmeNia.Revit.Extentions.Common.Controls;
using JalmeNia.Revit.Extentions.Common.Forms;
using JalmeNia.Revit.Extentions.VB;
using JalmeNia.Revit.Extentions.Utilities;
using JalmeNia.Revit.UnitUtilities;
using JalmeNia.Utilities.AppDomainUtils;
using Ac.Gui;
using Ac.Mui;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace JalmeNia.Revit.RHeating.FamilyData
{
    public partial class ConnectorModifierForm : System.Windows.Forms.Form, JalmeNia.Revit.Extentions.Utilities.IF1Help
    {
        string selectedConnector;
        RadiatorParameters rp;
        private Autodesk.Revit.UI.UIApplication _uiApp;
        /// <summary>
        /// Static, so the geometry of the last closed form is reused by the next one; a locationX
        /// of zero means nothing has been saved yet.
        /// </summary>
        private static int locationX, locationY, height, width;

        #region Constructor
        public ConnectorModifierForm()
        {
            InitializeComponent();
            
            this.AutoSize = false;
            this.ShowIcon = false;
            MyGUI.SetFormLocationByMouse(this);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            Ac.Mui.Localization.SetControlsText(this);

            connectorTypeChanger1.listView.SelectedIndexChanged += listView_SelectedIndexChanged;
        }

        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one item is selected; on deselection Count is 0 and
            // the previous choice stays in selectedConnector.
            if (connectorTypeChanger1.listView.SelectedItems.Count > 0)
            {
                ListViewItem lvi = connectorTypeChanger1.listView.SelectedItems[0];
                this.selectedConnector = (string)lvi.Tag;
                // The preview is looked up by the item's ImageKey, for example "SRCP24.PNG" in the
                // control's image list.
                connectorTypeChanger1.pictureBox.BackgroundImage = lvi.ImageList.Images[lvi.ImageKey];
            }
        }

        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Returns Cancel without showing the form when the browser fails to initialize, because
        /// Load reads the browser's rows.
        /// </summary>
        public DialogResult ShowDialog(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements)
        {
            _uiApp = uiApp;
            var categories = new HashSet<long>();
            categories.Add(-2001140);
            var selectCategoryModify = new SelectCategoryModify2(uiApp, true);
            selectCategoryModify.CategoryIds = categories;
            if (!elementBrowser2.Init(uiApp, allDocuments, elements, selectedElements, selectCategoryModify, true)) return DialogResult.Cancel;
            return this.ShowDialog();
        }
        #endregion Public Methods

        #region Private methods

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (this.selectedConnector != null)
            {
                // The tag's first and second characters become SCP and RCP; tag "24" gives SCP 2
                // and RCP 4.
                rp.SetValue(GlobalRadiatorParameters.SCP_ParameterName, Int32.Parse(this.selectedConnector.Substring(0, 1)));
                rp.SetValue(GlobalRadiatorParameters.RCP_ParameterName, Int32.Parse(this.selectedConnector.Substring(1, 1)));
            }

            foreach (DataGridViewRow dr in elementBrowser2.BidBrowser.DataGridView.Rows)
            {
                DataRow newDR = ((DataRowView)dr.DataBoundItem).Row;
                DataRow oldDR = elementBrowser2.BidBrowser.NewOldRows[newDR];
                RadiatorParameters orp = new RadiatorParameters();
                foreach (DataColumn dc in oldDR.Table.Columns)
                {
                    // Where rp reports a value the same, the rp value is used; otherwise the row
                    // keeps its own old value, so per-row values that differ are preserved.
                    if(rp.IsValueTheSame(dc.ColumnName))
                    {
                        orp.SetValue(dc.ColumnName, rp.GetValue(dc.ColumnName));
                    }
                    else
                    {
                        orp.SetValue(dc.ColumnName, oldDR[dc]);
                    }
                }
                // Recalculate runs before copying back, so derived columns reflect the new
                // connector values.
                orp.Recalculate(false);
                foreach (DataColumn dc in oldDR.Table.Columns)
                {
                    oldDR[dc] = orp.GetValue(dc.ColumnName);
                }

                var elInfo = (ElementInfoCS)oldDR[GlobalRadiatorParameters.AGAElementHid_ParameterName];
                elInfo.Element.GetParameter(GlobalRadiatorParameters.RCP_ParameterName).Set((int)orp.GetValue(GlobalRadiatorParameters.RCP_ParameterName));
                elInfo.Element.GetParameter(GlobalRadiatorParameters.SCP_ParameterName).Set((int)orp.GetValue(GlobalRadiatorParameters.SCP_ParameterName));
                // The nominal diameter is held in millimetres and converted to Revit internal
                // units before it is set.
                elInfo.Element.GetParameter(GlobalRadiatorParameters.NominalDiameter_ParameterName).Set(((double)orp.GetValue(GlobalRadiatorParameters.NominalDiameter_ParameterName)).DUT_MILLIMETERS_ToApi());
                ((FamilyInstance)elInfo.Element).Symbol.GetParameter(GlobalRadiatorParameters.TemperatureValues_ParameterName).Set((string)orp.GetValue(GlobalRadiatorParameters.TemperatureValues_ParameterName));
            }

            // Setting DialogResult on the modal form closes it; no explicit Close is needed.
            this.DialogResult = DialogResult.OK;
        }

        private void ConnectorModifierForm_Load(object sender, EventArgs e)
        {
            this.FormClosing += ConnectorModifierForm_FormClosing;
            // The browser is hidden and serves only as the data source for the rows.
            this.elementBrowser2.Visible = false;
            rp = new RadiatorParameters();
            foreach (DataGridViewRow dr in elementBrowser2.BidBrowser.DataGridView.Rows)
            {
                DataRow newDR = ((DataRowView)dr.DataBoundItem).Row;
                DataRow oldDR = elementBrowser2.BidBrowser.NewOldRows[newDR];
                foreach (DataColumn dc in oldDR.Table.Columns)
                {
                    rp.SetValueFromList(dc.ColumnName, oldDR[dc]);
                }
            }
            // For example, a shared value of "24;32;" adds items keyed "SRCP24" and "SRCP32"; the
            // empty piece after the trailing semicolon is skipped.
            if (rp.IsValueTheSame(GlobalRadiatorParameters.ConnectionType_ParameterName))
            {
                var connectionTypes = rp.GetValue(GlobalRadiatorParameters.ConnectionType_ParameterName).ToString().Split(';');
                foreach (string connectionType in connectionTypes)
                {
                    if (string.IsNullOrEmpty(connectionType))
                    {
                        continue;
                    }
                    var item = this.connectorTypeChanger1.listView.Items.Add("SRCP" + connectionType, "", "SRCP" + connectionType + ".PNG");
                    item.Tag = connectionType;
                    // Preselects the item whose code equals the shared SCP and RCP concatenated,
                    // e.g. 2 and 4 give "24"; selecting it fires the handler that sets
                    // selectedConnector.
                    if ((rp.IsValueTheSame(GlobalRadiatorParameters.SCP_ParameterName) && rp.IsValueTheSame(GlobalRadiatorParameters.RCP_ParameterName)) && $"{rp.GetValue(GlobalRadiatorParameters.SCP_ParameterName)}{rp.GetValue(GlobalRadiatorParameters.RCP_ParameterName)}".Equals(connectionType))
                    {
                        item.Selected = true;
                    }
                }
            }
            this.SetPosition();
        }
        private void ConnectorModifierForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = this.Location.X;
            locationY = this.Location.Y;
            height = this.Height;
            width = this.Width;
        }

        private void SetPosition()
        {
            // A window last closed at X equal to 0 is treated as unsaved and falls back to (100,
            // 100).
            if (locationX != 0)
            {
                this.Location = new System.Drawing.Point(locationX, locationY);
                this.Size = new System.Drawing.Size(width, height);
            }
            else this.Location = new System.Drawing.Point(100, 100);
        }
        #endregion Private methods

        #region IF1Help Members

        /// <summary>
        /// Wired to HelpRequested, so F1 opens the application help.
        /// </summary>
        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            ConfigAppDomain.ShowHelp();
            return;
        }
        #endregion
    }
}
