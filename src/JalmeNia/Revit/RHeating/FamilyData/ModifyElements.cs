/*
 * A modal Windows Forms dialog that lists Revit elements of a single category in an element
 * browser grid and adds radiator commands to the grid's context menu. ShowDialog sets up the
 * browser and its controller, inserts the extra menu items before the first existing separator and
 * wires the menu's Opening handler, which enables or disables items from the current selection
 * each time the menu opens. Every row carries its ElementInfoCS in a hidden column, and the
 * handlers read the Revit element from that column. They either compute values into grid cells,
 * build a supply or return line with Balancer and show it in a BalancingForm, or edit radiator
 * parameters and write the recalculated values both to Revit parameters and to the browser's old
 * rows. Window position and size are kept in static fields, so they carry over between instances
 * in the same process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using JalmeNia.Revit.Extentions.Common;
using JalmeNia.Revit.Extentions.Common.Controls;
using JalmeNia.Revit.Extentions.Common.Forms;
using JalmeNia.Revit.Extentions.Utilities;
using JalmeNia.Revit.RHeating;
using JalmeNia.Revit.RHeating.Balance;
using JalmeNia.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalmeNia.ElementUtils;
using JalmeNia.ElementExtentions;
using JalmeNia.Revit.UnitUtilities;

namespace JalmeNia.Revit.RHeating.FamilyData
{
	/// <summary>
	/// Summary description for ModifyElementsForm.
	/// </summary>
	public class ModifyElements: Form, IF1Help
  {
    /// <summary>
    /// Context menu items created in ShowDialog rather than in InitializeComponent, because the
    /// grid's context menu only exists after the element browser has been initialized.
    /// </summary>
    private ToolStripMenuItem menuItemRadiatorParameters;
    private ToolStripMenuItem menuItemPressureDrop;
    private ToolStripMenuItem menuItemSupplyDrop;
    private ToolStripMenuItem menuItemReturnDrop;
    private ToolStripMenuItem menuItemShowSupplyDrop;
    private ToolStripMenuItem menuItemShowReturnDrop;
    private ToolStripMenuItem menuItemSupplyAndReturnDrop;
    private ToolStripMenuItem menuItemTotalPressureDrop;
    private ToolStripMenuItem menuItemKValue;
    /// <summary>
    /// Kept from ShowDialog so that later handlers, such as the balancing views, can pass the same
    /// application object on.
    /// </summary>
    UIApplication uiApp;

    /// <summary>
    /// The constructor builds the controls and hides one generic button of the inner browser; any
    /// failure while hiding it is swallowed so the form can still be created.
    /// </summary>
    public ModifyElements()
    {
      InitializeComponent();
      try
      {
        this.elementBrowser.bidBrowser.GenericButton1.Visible = false;
      }
      catch { }
    }
    /// <summary>
    /// Setup happens here, not in the constructor, so callers must use this overload; the
    /// parameterless ShowDialog would show an uninitialized browser. If the browser's Init fails,
    /// Cancel is returned and the form is never shown.
    /// </summary>
    public DialogResult ShowDialog(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements)
    {
      this.uiApp = uiApp;
      // The controller reads the radiator modify configuration file, so it must be assigned before
      // Init runs.
      elementBrowser.controler = new ElementInfoControler(GlobalRadiatorParameters.RadiatorsModifyConfigurationDataFile);
      // Only this one category id is passed to the category selector, which limits the browser to
      // that category.
      HashSet<long> categoryIds = new HashSet<long>(new long[]{-2001140});
      SelectCategoryModify2 selCat = new SelectCategoryModify2(uiApp, true);
      selCat.CategoryIds = categoryIds;
      if (!elementBrowser.Init(this.uiApp, allDocuments, elements, selectedElements, selCat, false))
      {
        return DialogResult.Cancel;
      }
      // Override visibility from settings file.
      elementBrowser.bidBrowser.GridContextMenu.Items["menuItemDeleteRows"].Visible = true;
      // The separator and the two top-level items are inserted at this index and at index + 1. If
      // the first separator is at 3: the new separator goes to 3, radiator parameters to 4, and
      // then pressure drop is inserted at 4, which pushes radiator parameters to 5 and the old
      // separator to 6. With no separator, everything is inserted from index 0.
      int firstMenuSeparatorIndex = GetFirstMenuSeparatorIndex(elementBrowser.BidBrowser.GridContextMenu.Items);
      // Add separator.
      elementBrowser.BidBrowser.GridContextMenu.Items.Insert(firstMenuSeparatorIndex, new ToolStripSeparator());
      // Radiator Parameters
      this.menuItemRadiatorParameters = new ToolStripMenuItem();
      this.menuItemRadiatorParameters.Name = "menuItemRadiatorParameters";
      this.menuItemRadiatorParameters.Size = new System.Drawing.Size(203, 22);
      this.menuItemRadiatorParameters.Text = Ac.Mui.Localization.GetString(menuItemRadiatorParameters.Name);
      this.menuItemRadiatorParameters.Click += new System.EventHandler(miRadiatorParameters_Click);
      elementBrowser.BidBrowser.GridContextMenu.Items.Insert(firstMenuSeparatorIndex + 1, menuItemRadiatorParameters);
      // Pressure Drop
      this.menuItemPressureDrop = new ToolStripMenuItem();
      this.menuItemPressureDrop.Name = "menuItemPressureDrop";
      this.menuItemPressureDrop.Size = new System.Drawing.Size(203, 22);
      this.menuItemPressureDrop.Text = Ac.Mui.Localization.GetString(menuItemPressureDrop.Name);
      // The pressure drop item is added hidden; the show-supply and show-return items live in its
      // drop-down.
      this.menuItemPressureDrop.Visible = false;
      elementBrowser.BidBrowser.GridContextMenu.Items.Insert(firstMenuSeparatorIndex + 1, menuItemPressureDrop);
      // Show Supply Pressure Drop
      this.menuItemShowSupplyDrop = new ToolStripMenuItem();
      this.menuItemShowSupplyDrop.Name = "menuItemShowSupplyDrop";
      this.menuItemShowSupplyDrop.Size = new System.Drawing.Size(203, 22);
      this.menuItemShowSupplyDrop.Text = Ac.Mui.Localization.GetString(menuItemShowSupplyDrop.Name);
      this.menuItemShowSupplyDrop.Click += new System.EventHandler(miShowSupplyDrop_Click);
      this.menuItemPressureDrop.DropDownItems.Add(menuItemShowSupplyDrop);
      // Show Return Pressure Drop
      this.menuItemShowReturnDrop = new ToolStripMenuItem();
      this.menuItemShowReturnDrop.Name = "menuItemShowReturnDrop";
      this.menuItemShowReturnDrop.Size = new System.Drawing.Size(203, 22);
      this.menuItemShowReturnDrop.Text = Ac.Mui.Localization.GetString(menuItemShowReturnDrop.Name);
      this.menuItemShowReturnDrop.Click += new System.EventHandler(miShowReturnDrop_Click);
      this.menuItemPressureDrop.DropDownItems.Add(this.menuItemShowReturnDrop);
      // events
      elementBrowser.BidBrowser.GridContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.GridContextMenu_Opening);
      // Localization is applied to the form and the inner browser just before showing, after all
      // controls and menu items exist.
      Ac.Mui.Localization.SetControlsText(this);
      Ac.Mui.Localization.SetControlText(elementBrowser.bidBrowser);
      return base.ShowDialog();
    }
    /// <summary>
    /// Linear scan that returns the index of the first ToolStripSeparator. It returns 0 for an
    /// empty collection or one without separators, so callers insert at the top in that case.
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
    /// Appends the browser's category name to the caption and then restores the saved window
    /// position and size.
    /// </summary>
    private void ModifyElementsForm_Load(object sender, System.EventArgs e)
    {
      this.Text = this.Text + elementBrowser.CategoryName;
      SetPosition();
    }
    /// <summary>
    /// Stores the window's bounds in the static fields on closing, so the next instance in the same
    /// process opens at the same place.
    /// </summary>
    void ModifyElements_Closing(object sender, FormClosingEventArgs e)
    {
      locationX = this.Location.X;
      locationY = this.Location.Y;
      height = this.Height;
      width = this.Width;
    }
    /// <summary>
    /// Shared by all instances; they hold zero until the first form closes.
    /// </summary>
    private static int locationX;
    private static int locationY;
    private static int height;
    private static int width;

    /// <summary>
    /// A saved X of zero is taken to mean no saved bounds, so the form goes to (100,100) with its
    /// designer size. A window closed exactly at X = 0 is therefore treated the same as a first
    /// opening.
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
    /// For each distinct visible row that has a selected cell, computes a kv value into the kv grid
    /// column. Each parameter is looked up on the element first and then on its type. Cells only
    /// are written; no Revit parameter is set here.
    /// </summary>
    private void miKValue_Click(object sender, EventArgs e)
    {
      // Several selected cells in one row would list that row several times; Distinct keeps one
      // entry per row. Rows hidden by filtering are skipped.
      IEnumerable<DataGridViewRow> dataGridViewRows = elementBrowser.BidBrowser.DataGridView.SelectedCells.Cast<DataGridViewCell>()
        .Where(cell => cell.OwningRow.Visible)
        .Select(cell => cell.OwningRow).Distinct();

      foreach (DataGridViewRow dataGridViewRow in dataGridViewRows)
      {
        ElementInfoCS elementInfo = (ElementInfoCS)((DataRowView)dataGridViewRow.DataBoundItem).Row[GlobalRadiatorParameters.AGAElementHid_ParameterName];
        Parameter pressureDropB = ParameterUtilsAc.GetParameter(elementInfo.Element, GlobalRadiatorParameters.PressureDropB_ParameterName);
        Parameter flowParameter = ParameterUtilsAc.GetParameter(elementInfo.Element, GlobalRadiatorParameters.Flow_ParameterName);
        Parameter helpFlowParameter = ParameterUtilsAc.GetParameter(elementInfo.Element, GlobalRadiatorParameters.helpFlow_ParameterName);
        Parameter integratedDataParameter = ParameterUtilsAc.GetParameter(elementInfo.Element, GlobalRadiatorParameters.IntegratedData_ParameterName);
        Parameter pressureDropVParameter = ParameterUtilsAc.GetParameter(elementInfo.Element, GlobalRadiatorParameters.PressureDropV_ParameterName);
        Parameter pressureDropRParameter = ParameterUtilsAc.GetParameter(elementInfo.Element, GlobalRadiatorParameters.PressureDropR_ParameterName);
        Parameter helpPressureParameter = ParameterUtilsAc.GetParameter(elementInfo.Element, GlobalRadiatorParameters.helpPressure_ParameterName);
        FamilyInstance familyInstance = elementInfo.Element as FamilyInstance;
        // Parameters missing on the instance are taken from its family type, so type-level values
        // are also used.
        if (familyInstance != null)
        {
          if (pressureDropB == null)
          {
            pressureDropB = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.PressureDropB_ParameterName);
          }
          if (flowParameter == null)
          {
            flowParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.Flow_ParameterName);
          }
          if (helpFlowParameter == null)
          {
            helpFlowParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.helpFlow_ParameterName);
          }
          if (integratedDataParameter == null)
          {
            integratedDataParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.IntegratedData_ParameterName);
          }
          if (pressureDropVParameter == null)
          {
            pressureDropVParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.PressureDropV_ParameterName);
          }
          if (pressureDropRParameter == null)
          {
            pressureDropRParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.PressureDropR_ParameterName);
          }
          if (helpPressureParameter == null)
          {
            helpPressureParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.helpPressure_ParameterName);
          }
        }
        // The kv column and five of the parameters are required; when any of them is missing, the
        // row's cell is left unchanged.
        if (elementBrowser.BidBrowser.DataGridView.Columns.Contains(GlobalRadiatorParameters.kvValue_ParameterName) && flowParameter != null &&
              helpFlowParameter != null && pressureDropB != null && pressureDropVParameter != null && helpPressureParameter != null)
        {
          // Stays 0 and is written as 0 when the B pressure drop is not positive, which also
          // avoids taking the root of a non-positive sum.
          double kValue = 0;
          if (integratedDataParameter != null && pressureDropRParameter != null)
          {
            if (pressureDropB.AsDouble() > 0)
            {
              double pressureMetod = pressureDropVParameter.AsDouble();
              // When the integrated data flag equals 1, the R pressure drop is used instead of V;
              // any other value keeps V.
              if (integratedDataParameter.AsInteger() == 1)
              {
                pressureMetod = pressureDropRParameter.AsDouble();
              }
              // m3Perh = flow_ * 3.6 
              // Pa = P * 100000 
              // kv = flow_ * 3.6 / helpFlow_ / Math.Sqrt((pressureDropB.AsDouble() + pressureDropV.AsDouble()) / helpPressure_ / 100000)
              kValue =
                flowParameter.AsDouble() * 3.6 / helpFlowParameter.AsDouble() / Math.Sqrt((pressureDropB.AsDouble() + pressureMetod) / helpPressureParameter.AsDouble() / 100000.0);
            }
          }
          else
          {
            // Used when the integrated data or R parameter is missing; only V is added to B here.
            if (pressureDropB.AsDouble() > 0)
            {
              // m3Perh = flow_ * 3.6 
              // Pa = P * 100000 
              // kv = flow_ * 3.6 / helpFlow_ / Math.Sqrt((pressureDropB.AsDouble() + pressureDropV.AsDouble()) / helpPressure_ / 100000)
              kValue =
                flowParameter.AsDouble() * 3.6 / helpFlowParameter.AsDouble() / Math.Sqrt((pressureDropB.AsDouble() + pressureDropVParameter.AsDouble()) / helpPressureParameter.AsDouble() / 100000.0);
            }
          }
          // Rounded to four decimals; 1.138420 becomes 1.1384.
          dataGridViewRow.Cells[GlobalRadiatorParameters.kvValue_ParameterName].Value = System.Math.Round(kValue, 4);
        }
      }
    }
    /// <summary>
    /// For each distinct visible selected row, writes supply-and-return-line drop plus pressure
    /// drop into the total pressure drop cell, rounded to one decimal place. Example: 1234.56 +
    /// 789.01 = 2023.57, which is written as 2023.6.
    /// </summary>
    private void miTotalPressureDrop_Click(object sender, EventArgs e)
    {
      IEnumerable<DataGridViewRow> dataGridViewRows = elementBrowser.BidBrowser.DataGridView.SelectedCells.Cast<DataGridViewCell>()
        .Where(cell => cell.OwningRow.Visible)
        .Select(cell => cell.OwningRow).Distinct();

      foreach (DataGridViewRow dataGridViewRow in dataGridViewRows)
      {
        ElementInfoCS elementInfo = (ElementInfoCS)((DataRowView)dataGridViewRow.DataBoundItem).Row[GlobalRadiatorParameters.AGAElementHid_ParameterName];
        if (elementBrowser.BidBrowser.DataGridView.Columns.Contains(GlobalRadiatorParameters.SupplyAndReturnLinePressureDrop_ParameterName) &&
              elementBrowser.BidBrowser.DataGridView.Columns.Contains(GlobalRadiatorParameters.PressureDrop_ParameterName))
        {
          // Unboxing with a (double) cast requires the cell to hold a boxed double; DBNull or any
          // other type throws InvalidCastException.
          double supplyAndReturnLinePressureDrop = (double)dataGridViewRow.Cells[GlobalRadiatorParameters.SupplyAndReturnLinePressureDrop_ParameterName].Value;
          double pressureDrop = (double)dataGridViewRow.Cells[GlobalRadiatorParameters.PressureDrop_ParameterName].Value;
          double totalPressureDrop = supplyAndReturnLinePressureDrop + pressureDrop;
          dataGridViewRow.Cells[GlobalRadiatorParameters.TotalPressureDrop_ParameterName].Value = System.Math.Round(totalPressureDrop, 1);
        }
      }
    }
    /// <summary>
    /// Builds a line tree from the first selected row's element in the return direction, runs the
    /// return-line calculation on it and shows the result in a modal BalancingForm titled with the
    /// localized return label.
    /// </summary>
    private void miShowReturnDrop_Click(object sender, EventArgs e)
    {
      IEnumerable<DataGridViewRow> dataGridViewRows = elementBrowser.BidBrowser.DataGridView.SelectedCells.Cast<DataGridViewCell>()
        .Where(cell => cell.OwningRow.Visible)
        .Select(cell => cell.OwningRow).Distinct();

      Balancer balancer = new Balancer();
      // Only the first selected row is used; ElementAt(0) throws on an empty selection. The
      // Opening handler disables this item when more than one row is selected.
      ElementInfoCS radiatorInfoCS = (ElementInfoCS)((DataRowView)dataGridViewRows.ElementAt(0).DataBoundItem).Row[GlobalRadiatorParameters.AGAElementHid_ParameterName];
      TreeElement radiator = balancer.BuildLine(radiatorInfoCS.Element, new TreeWalkDirection(TreeWalkDirection.Direction.Return));

      balancer.CalculateReturnLine(radiator, false);
      BalancingForm balancingForm = new BalancingForm(this.uiApp, true, Ac.Mui.Localization.GetString("labelReturnLinePressureDrop"));
      balancingForm.Init(radiator);
      balancingForm.ShowDialog();
    }
    /// <summary>
    /// Same flow as the return view, but walks in the supply direction and runs the supply-line
    /// calculation.
    /// </summary>
    private void miShowSupplyDrop_Click(object sender, EventArgs e)
    {
      IEnumerable<DataGridViewRow> dataGridViewRows = elementBrowser.BidBrowser.DataGridView.SelectedCells.Cast<DataGridViewCell>()
        .Where(cell => cell.OwningRow.Visible)
        .Select(cell => cell.OwningRow).Distinct();

      Balancer balancer = new Balancer();
      ElementInfoCS radiatorInfoCS = (ElementInfoCS)((DataRowView)dataGridViewRows.ElementAt(0).DataBoundItem).Row[GlobalRadiatorParameters.AGAElementHid_ParameterName];
      TreeElement radiator = balancer.BuildLine(radiatorInfoCS.Element, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));

      balancer.CalculateSupplyLine(radiator, false);
      BalancingForm balancingForm = new BalancingForm(this.uiApp, true, Ac.Mui.Localization.GetString("labelSupplyLinePressureDrop"));
      balancingForm.Init(radiator);
      balancingForm.ShowDialog();
    }
    /// <summary>
    /// Recomputes the enabled state of the radiator parameters item and the two show-drop items
    /// every time the grid's context menu opens. Each item starts enabled and is switched off by
    /// the first row that fails its rule. With no selected rows, none of the loops run, so all
    /// three items stay enabled.
    /// </summary>
    private void GridContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
    {
      this.menuItemRadiatorParameters.Enabled = true;
      // The query is lazy, so Count and each foreach below enumerate the selected cells again.
      IEnumerable<DataGridViewRow> dataGridViewRows = elementBrowser.BidBrowser.DataGridView.SelectedCells.Cast<DataGridViewCell>()
        .Where(cell => cell.OwningRow.Visible)
        .Select(cell => cell.OwningRow).Distinct();

      foreach (DataGridViewRow dataGridViewRow in dataGridViewRows)
      {
        // The element is read from the row's hidden column cell here, while the other handlers
        // read it through the bound DataRow.
        ElementInfoCS elementInfo = (ElementInfoCS)dataGridViewRow.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value;
        FamilyInstance familyInstance = elementInfo.Element as FamilyInstance;
        if (familyInstance != null)
        {
          try
          {
            // Radiator parameters stays enabled only if every row is a family instance whose
            // type's classification description parameter equals the radiator description.
            Parameter parameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, ParameterUtilsAc.GetClassificationDescription());
            if (parameter == null || parameter.AsString() != GlobalRadiatorParameters.descriptionRadiators)
            {
              this.menuItemRadiatorParameters.Enabled = false;
              break;
            }
          }
          catch
          {
            // A failed lookup disables the item and goes on to the next row. The item is never
            // re-enabled, so the result is the same as a break.
            this.menuItemRadiatorParameters.Enabled = false;
            continue;
          }
        }
        else
        {
          this.menuItemRadiatorParameters.Enabled = false;
          break;
        }
      }
      this.menuItemShowSupplyDrop.Enabled = true;
      this.menuItemShowReturnDrop.Enabled = true;
      // Both show-drop items work on one radiator only, so a selection of more than one row
      // disables them.
      if (dataGridViewRows.Count() > 1)
      {
        this.menuItemShowSupplyDrop.Enabled = false;
        this.menuItemShowReturnDrop.Enabled = false;
      }
      foreach (DataGridViewRow dataGridViewRow in dataGridViewRows)
      {
        try
        {
          Parameter parameter = ParameterUtilsAc.GetParameter(((ElementInfoCS)dataGridViewRow.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value).Element, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
          // Supply view requires the element's system classification to contain the supply marker
          // text. A missing parameter, a null string or an exception disables it.
          if (parameter == null || parameter.AsString() == null || parameter.AsString().IndexOf(GlobalRadiatorParameters.supplyDirection) < 0)
          {
            this.menuItemShowSupplyDrop.Enabled = false;
            break;
          }
        }
        catch
        {
          this.menuItemShowSupplyDrop.Enabled = false;
          break;
        }
      }
      foreach (DataGridViewRow dataGridViewRow in dataGridViewRows)
      {
        try
        {
          Parameter parameter = ParameterUtilsAc.GetParameter(((ElementInfoCS)dataGridViewRow.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value).Element, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
          // Same rule for the return view, using the return marker text.
          if (parameter == null || parameter.AsString() == null || parameter.AsString().IndexOf(GlobalRadiatorParameters.returnDirection) < 0)
          {
            this.menuItemShowReturnDrop.Enabled = false;
            break;
          }
        }
        catch
        {
          this.menuItemShowReturnDrop.Enabled = false;
          break;
        }
      }

    }
    /// <summary>
    /// Edits radiator parameters for all distinct visible selected rows through one dialog seeded
    /// from them, and after OK writes recalculated values back to Revit and to the browser's old
    /// rows. Afterwards the grid is refreshed and re-filtered so it still shows the same elements.
    /// </summary>
    private void miRadiatorParameters_Click(object sender, EventArgs e)
    {
      IEnumerable<DataGridViewRow> dataGridViewRows = elementBrowser.BidBrowser.DataGridView.SelectedCells.Cast<DataGridViewCell>()
        .Where(cell => cell.OwningRow.Visible)
        .Select(cell => cell.OwningRow);
      if (dataGridViewRows != null)
      {
        dataGridViewRows = dataGridViewRows.Distinct();
      }
      // Nothing happens when no visible row is selected.
      if (dataGridViewRows != null && dataGridViewRows.Count() > 0)
      {
        ElementInfoCS radiatorInfoCS = dataGridViewRows.ElementAt(0).Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value as ElementInfoCS;
        if (radiatorInfoCS != null && radiatorInfoCS.Element != null)
        {
          // Built from the first row's element. Each selected row's old values are then fed in
          // through SetValueFromList, so the dialog starts from the combined values of the whole
          // selection.
          RadiatorParameters radiatorParameters = new RadiatorParameters(radiatorInfoCS.Element);
          #region Radiator Parameters
          foreach (DataGridViewRow dataGridViewRow in dataGridViewRows)
          {
            DataRow dataRow = ((DataRowView)dataGridViewRow.DataBoundItem).Row;
            // NewOldRows maps a displayed row to its old row, and the old row's table supplies the
            // column set. The lookup throws if a row has no entry.
            DataRow oldDataRow = elementBrowser.BidBrowser.NewOldRows[dataRow];
            foreach (DataColumn dataColumn in oldDataRow.Table.Columns)
            {
              radiatorParameters.SetValueFromList(dataColumn.ColumnName, oldDataRow[dataColumn]);
            }
          }
          #endregion
          // The dialog is modal; its DialogResult decides whether anything is written. It is
          // disposed further down in both the OK and the cancel case.
          RadiatorParametersForm radiatorParametersForm = new RadiatorParametersForm(radiatorInfoCS.Element, radiatorParameters);
          radiatorParametersForm.RadiatorElement = radiatorInfoCS.Element;
          radiatorParametersForm.ShowDialog();

          if (radiatorParametersForm.DialogResult == DialogResult.OK)
          {
            foreach (DataGridViewRow dataGridViewRow in dataGridViewRows)
            {
              DataRow dataRow = ((DataRowView)dataGridViewRow.DataBoundItem).Row;
              DataRow oldDataRow = elementBrowser.BidBrowser.NewOldRows[dataRow];
              // A fresh set per row, constructed from the first row's element. For each column,
              // values reported the same by IsValueTheSame take the dialog value; other columns
              // keep that row's own old value. The set is then recalculated.
              RadiatorParameters radiatorParametersRecalculate = new RadiatorParameters(radiatorInfoCS.Element);
              foreach (DataColumn dataColumn in oldDataRow.Table.Columns)
              {
                if (radiatorParameters.IsValueTheSame(dataColumn.ColumnName))
                {
                  radiatorParametersRecalculate.SetValue(dataColumn.ColumnName, radiatorParameters.GetValue(dataColumn.ColumnName));
                }
                else
                {
                  radiatorParametersRecalculate.SetValue(dataColumn.ColumnName, oldDataRow[dataColumn]);
                }
              }
              radiatorParametersRecalculate.Recalculate(false);
              // Revit parameters are written for each row's own element, read from its old row,
              // not for the first row's element.
              ElementInfoCS elementInfoA = (ElementInfoCS)oldDataRow[GlobalRadiatorParameters.AGAElementHid_ParameterName];
              if (elementInfoA != null && elementInfoA.Element != null)
              {
                SetValuesFromRadiatorParameters(radiatorParametersRecalculate, elementInfoA);
              }
              //This is key statemen 
              foreach (DataColumn dataColumn in oldDataRow.Table.Columns)
              {
                oldDataRow[dataColumn] = radiatorParametersRecalculate.GetValue(dataColumn.ColumnName);
              }
            }

            // Collects the elements of all displayed rows before Refresh, so that a refresh which
            // changes the row count can be filtered back to this same set.
            HashSet<ElementInfoCS> selectedElements = new HashSet<ElementInfoCS>();
            foreach (DataGridViewRow dataGridViewRow in elementBrowser.BidBrowser.DataGridView.Rows)
            {
              selectedElements.Add((ElementInfoCS)(dataGridViewRow.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value));
            }
            elementBrowser.BidBrowser.Refresh();
            if (elementBrowser.BidBrowser.DataGridView.Rows.Count != selectedElements.Count)
            {
              elementBrowser.BidBrowser.FilterRows(delegate(object a)
              {
                return selectedElements.Contains(((ElementInfoCS)((DataRow)a)[GlobalRadiatorParameters.AGAElementHid_ParameterName]));
              });
            }
          }
          radiatorParametersForm.Dispose();
        }
      }
    }
    /// <summary>
    /// Writes the recalculated values to the element's Revit parameters. Each parameter is looked
    /// up on the element, then on the family instance, then on its type. Parameters not found
    /// anywhere are skipped.
    /// </summary>
    private static void SetValuesFromRadiatorParameters(RadiatorParameters rpRecalculate, ElementInfoCS elementInfoA)
    {
      try
      {
        Element e = elementInfoA.Element;
        FamilyInstance familyInstance = e as FamilyInstance;
        Parameter rcpParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.RCP_ParameterName);
        Parameter scpParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.SCP_ParameterName);
        Parameter massFlowCorrectionFactorParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.Factor_ParameterName);
        Parameter flowParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.Flow_ParameterName);
        Parameter nominalDiameterParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.NominalDiameter_ParameterName);
        Parameter temperatureValuesParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.TemperatureValues_ParameterName);
        Parameter powerCalculatedParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.PowerCalculated_ParameterName);
        Parameter pressureDropBParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.PressureDropB_ParameterName);
        Parameter pressureDropRParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.PressureDropR_ParameterName);
        Parameter pressureDropVParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.PressureDropV_ParameterName);
        Parameter pressureDropParameter = ParameterUtilsAc.GetParameter(e, GlobalRadiatorParameters.PressureDrop_ParameterName);
        // The type fallback only applies to family instances that have a type; other elements use
        // only what was found on the element.
        if (familyInstance != null && familyInstance.Symbol != null)
        {
          if (rcpParameter == null)
          {
            rcpParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.RCP_ParameterName);
            if (rcpParameter == null)
            {
              rcpParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.RCP_ParameterName);
            }
          }
          if (scpParameter == null)
          {
            scpParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.SCP_ParameterName);
            if (scpParameter == null)
            {
              scpParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.SCP_ParameterName);
            }
          }
          if (massFlowCorrectionFactorParameter == null)
          {
            massFlowCorrectionFactorParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.Factor_ParameterName);
            if (massFlowCorrectionFactorParameter == null)
            {
              massFlowCorrectionFactorParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.Factor_ParameterName);
            }
          }
          if (flowParameter == null)
          {
            flowParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.Flow_ParameterName);
            if (flowParameter == null)
            {
              flowParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.Flow_ParameterName);
            }
          }
          if (nominalDiameterParameter == null)
          {
            nominalDiameterParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.NominalDiameter_ParameterName);
            if (nominalDiameterParameter == null)
            {
              nominalDiameterParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.NominalDiameter_ParameterName);
            }
          }
          if (temperatureValuesParameter == null)
          {
            temperatureValuesParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.TemperatureValues_ParameterName);
            if (temperatureValuesParameter == null)
            {
              temperatureValuesParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.TemperatureValues_ParameterName);
            }
          }
          if (powerCalculatedParameter == null)
          {
            powerCalculatedParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.PowerCalculated_ParameterName);
            if (powerCalculatedParameter == null)
            {
              powerCalculatedParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.PowerCalculated_ParameterName);
            }
          }
          if (pressureDropBParameter == null)
          {
            pressureDropBParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.PressureDropB_ParameterName);
            if (pressureDropBParameter == null)
            {
              pressureDropBParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.PressureDropB_ParameterName);
            }
          }
          if (pressureDropRParameter == null)
          {
            pressureDropRParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.PressureDropR_ParameterName);
            if (pressureDropRParameter == null)
            {
              pressureDropRParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.PressureDropR_ParameterName);
            }
          }
          if (pressureDropVParameter == null)
          {
            pressureDropVParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.PressureDropV_ParameterName);
            if (pressureDropVParameter == null)
            {
              pressureDropVParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.PressureDropV_ParameterName);
            }
          }
          if (pressureDropParameter == null)
          {
            pressureDropParameter = ParameterUtilsAc.GetParameter(familyInstance, GlobalRadiatorParameters.PressureDrop_ParameterName);
            if (pressureDropParameter == null)
            {
              pressureDropParameter = ParameterUtilsAc.GetParameter(familyInstance.Symbol, GlobalRadiatorParameters.PressureDrop_ParameterName);
            }
          }
        }
        // Each write has its own try/catch, so a failing cast or Set skips only that parameter.
        // The (int) and (double) casts unbox and throw unless GetValue returns exactly that boxed
        // type.
        if (rcpParameter != null)
        {
          try
          {
            rcpParameter.Set((int)rpRecalculate.GetValue(GlobalRadiatorParameters.RCP_ParameterName));
          }
          catch { }
        }
        if (scpParameter != null)
        {
          try
          {
            scpParameter.Set((int)rpRecalculate.GetValue(GlobalRadiatorParameters.SCP_ParameterName));
          }
          catch { }
        }
        if (massFlowCorrectionFactorParameter != null)
        {
          try
          {
            massFlowCorrectionFactorParameter.Set((double)rpRecalculate.GetValue(GlobalRadiatorParameters.Factor_ParameterName));
          }
          catch { }
        }
        if (flowParameter != null)
        {
          try
          {
            // Values for flow, diameter and pressure drops are converted with Parameter_DUT_ToApi
            // against the target parameter before Set. Factor and power are written as read, RCP
            // and SCP as integers, and temperature values as a string.
            flowParameter.Set(((double)rpRecalculate.GetValue(GlobalRadiatorParameters.Flow_ParameterName)).Parameter_DUT_ToApi(flowParameter));
          }
          catch { }
        }
        if (nominalDiameterParameter != null)
        {
          try
          {
            nominalDiameterParameter.Set(((double)rpRecalculate.GetValue(GlobalRadiatorParameters.NominalDiameter_ParameterName)).Parameter_DUT_ToApi(nominalDiameterParameter));
          }
          catch { }
        }
        if (temperatureValuesParameter != null)
        {
          try
          {
            temperatureValuesParameter.Set((string)rpRecalculate.GetValue(GlobalRadiatorParameters.TemperatureValues_ParameterName));
          }
          catch { }
        }
        if (powerCalculatedParameter != null)
        {
          try
          {
            powerCalculatedParameter.Set((double)rpRecalculate.GetValue(GlobalRadiatorParameters.PowerCalculated_ParameterName));
          }
          catch { }
        }
        if (pressureDropBParameter != null)
        {
          try
          {
            pressureDropBParameter.Set(((double)rpRecalculate.GetValue(GlobalRadiatorParameters.PressureDropB_ParameterName)).Parameter_DUT_ToApi(pressureDropBParameter));
          }
          catch { }
        }
        if (pressureDropRParameter != null)
        {
          try
          {
            pressureDropRParameter.Set(((double)rpRecalculate.GetValue(GlobalRadiatorParameters.PressureDropR_ParameterName)).Parameter_DUT_ToApi(pressureDropRParameter));
          }
          catch { }
        }
        if (pressureDropVParameter != null)
        {
          try
          {
            pressureDropVParameter.Set(((double)rpRecalculate.GetValue(GlobalRadiatorParameters.PressureDropV_ParameterName)).Parameter_DUT_ToApi(pressureDropVParameter));
          }
          catch { }
        }
        if (pressureDropParameter != null)
        {
          try
          {
            pressureDropParameter.Set(((double)rpRecalculate.GetValue(GlobalRadiatorParameters.PressureDrop_ParameterName)).Parameter_DUT_ToApi(pressureDropParameter));
          }
          catch { }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Setting DialogResult on a modal form closes it and returns OK from ShowDialog.
    /// </summary>
    private void btOK_Click(object sender, System.EventArgs e)
    {
      DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Closes the modal form and returns Cancel.
    /// </summary>
    private void btCancel_Click(object sender, System.EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
    }
    #region IF1Help Members
    /// <summary>
    /// Bound to HelpRequested in InitializeComponent, so pressing F1 on the form opens the help.
    /// </summary>
    public void OpenHelp(object sender, HelpEventArgs hlpevent)
    {
      ConfigAppDomain.ShowHelp();
    }
    #endregion
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
			// Disposes the designer container only on an explicit dispose, then lets the base form
			// release its own resources.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
    }
    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      tableLayoutPanelSuper = new TableLayoutPanel();
      tableLayoutPanelIKCancel = new TableLayoutPanel();
      buttonCancel = new Button();
      buttonOK = new Button();
      elementBrowser = new ElementBrowser(GlobalRadiatorParameters.SelectedParametersRadiatorsDataFile);
      tableLayoutPanelIKCancel.SuspendLayout();
      tableLayoutPanelSuper.SuspendLayout();
      SuspendLayout();
      // 
      // tableLayoutPanelSuper
      // 
      tableLayoutPanelSuper.Dock = DockStyle.Fill;
      tableLayoutPanelSuper.Padding = new Padding(8, 8, 8, 4);
      tableLayoutPanelSuper.AutoSize = true;
      tableLayoutPanelSuper.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      tableLayoutPanelSuper.ColumnCount = 1;
      tableLayoutPanelSuper.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
      tableLayoutPanelSuper.Controls.Add(elementBrowser, 0, 0);
      tableLayoutPanelSuper.Location = new System.Drawing.Point(3, 3);
      tableLayoutPanelSuper.Name = "tableLayoutPanelSuper";
      tableLayoutPanelSuper.RowCount = 1;
      tableLayoutPanelSuper.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      tableLayoutPanelSuper.Size = new System.Drawing.Size(1140, 415);
      tableLayoutPanelSuper.TabIndex = 10;
      // 
      // tableLayoutPanelIKCancel
      // 
      tableLayoutPanelIKCancel.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
      tableLayoutPanelIKCancel.AutoSize = true;
      tableLayoutPanelIKCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      tableLayoutPanelIKCancel.ColumnCount = 2;
      tableLayoutPanelIKCancel.ColumnStyles.Add(new ColumnStyle());
      tableLayoutPanelIKCancel.ColumnStyles.Add(new ColumnStyle());
      tableLayoutPanelIKCancel.Controls.Add(buttonCancel, 1, 0);
      tableLayoutPanelIKCancel.Controls.Add(buttonOK, 0, 0);
      tableLayoutPanelIKCancel.Location = new System.Drawing.Point(735, 326);
      tableLayoutPanelIKCancel.Name = "tableLayoutPanel4";
      tableLayoutPanelIKCancel.RowCount = 1;
      tableLayoutPanelIKCancel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
      tableLayoutPanelIKCancel.Size = new System.Drawing.Size(172, 29);
      tableLayoutPanelIKCancel.TabIndex = 4;
      // 
      // buttonCancel
      // 
      buttonCancel.AutoSize = true;
      buttonCancel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      buttonCancel.Location = new System.Drawing.Point(89, 3);
      buttonCancel.MinimumSize = new System.Drawing.Size(80, 0);
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Size = new System.Drawing.Size(80, 23);
      buttonCancel.TabIndex = 0;
      buttonCancel.Text = "Cancel";
      buttonCancel.UseVisualStyleBackColor = true;
      buttonCancel.Click += new System.EventHandler(btCancel_Click);
      // 
      // buttonOK
      // 
      buttonOK.AutoSize = true;
      buttonOK.AutoSizeMode = AutoSizeMode.GrowAndShrink;
      buttonOK.Location = new System.Drawing.Point(3, 3);
      buttonOK.MinimumSize = new System.Drawing.Size(80, 0);
      buttonOK.Name = "buttonOK";
      buttonOK.Size = new System.Drawing.Size(80, 23);
      buttonOK.TabIndex = 0;
      buttonOK.Text = "OK";
      buttonOK.UseVisualStyleBackColor = true;
      buttonOK.Click += new System.EventHandler(btOK_Click);
      // 
      // elementBrowser
      // 
      elementBrowser.Dock = DockStyle.Fill;
      elementBrowser.bidBrowser.tableLayoutPanel4.Controls.Add(this.tableLayoutPanelIKCancel, 4, 0);
      elementBrowser.Location = new System.Drawing.Point(9, 9);
      elementBrowser.Margin = new Padding(0);
      elementBrowser.Name = "elementBrowser";
      elementBrowser.Size = new System.Drawing.Size(898, 349);
      elementBrowser.TabIndex = 5;
      // 
      // ModifyElements
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(915, 367);
      MinimumSize = new System.Drawing.Size(215, 125);
      Controls.Add(tableLayoutPanelSuper);
      Name = "ModifyElements";
      ShowIcon = false;
      Text = "Modify Elements";
      Load += new System.EventHandler(ModifyElementsForm_Load);
      FormClosing += new FormClosingEventHandler(ModifyElements_Closing);
      this.HelpRequested += OpenHelp;
      tableLayoutPanelIKCancel.ResumeLayout(false);
      tableLayoutPanelIKCancel.PerformLayout();
      tableLayoutPanelSuper.ResumeLayout(false);
      tableLayoutPanelSuper.PerformLayout();
      ResumeLayout(false);
      PerformLayout();
    }
    #endregion
    private System.ComponentModel.IContainer components;
    private TableLayoutPanel tableLayoutPanelIKCancel;
    private TableLayoutPanel tableLayoutPanelSuper;
    private Button buttonOK;
    private Button buttonCancel;
    /// <summary>
    /// Created with the selected-parameters radiator data file. Its inner browser hosts the grid,
    /// context menu and old-row map used by all handlers, and also takes the OK/Cancel panel into
    /// one of its layout cells.
    /// </summary>
    private ElementBrowser elementBrowser;
  }
}
