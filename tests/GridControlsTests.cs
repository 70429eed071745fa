/*
 * Checks two grid helpers. The first is BidBrowser, which filters the rows it shows from a
 * DataTable and keeps each shown row linked to its source row. The second is ElementsToDataTable,
 * which turns element parameters into a table with one column per parameter name after two
 * bookkeeping columns. ElementsToDataTable also reports the names of all parameters, of common
 * parameters and of hidden columns through the collections passed in.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using JalmeNia.ElementExtentions;
using JalmeNia.Revit.Extentions.Common.Controls;
using Xunit;

public class GridControlsTests
{
    [Fact]
    public void BidBrowserFilterKeepsTheRowsTheFilterPasses()
    {
        var table = new DataTable();
        table.Columns.Add("Mark", typeof(string));
        table.Columns.Add("Power", typeof(double));
        foreach (var (mark, power) in new[] { ("R1", 400.0), ("R2", 900.0), ("R3", 650.0), ("R4", 100.0) })
            table.Rows.Add(mark, power);
        using (var form = new Form())
        {
            var browser = new BidBrowser { Dock = DockStyle.Fill };
            form.Controls.Add(browser);
            form.Show();
            // Init receives the table with null for its other two arguments.
            browser.Init(null, table, null);
            Assert.Equal(4, browser.DataGridView.Rows.Count);

            // The predicate receives each row as a DataRow; only R2 (900) and R3 (650) exceed 500.
            browser.FilterRows(row => (double)((DataRow)row)["Power"] > 500);

            // Rows are read back through DataBoundItem, so they are the rows the grid is actually
            // bound to.
            var shown = browser.DataGridView.Rows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row).ToList();
            Assert.Equal(new[] { "R2", "R3" }, shown.Select(r => (string)r["Mark"]));
            // NewOldRows maps each bound row back to the source table's row, here table.Rows[1]
            // and table.Rows[2].
            Assert.Equal(new[] { table.Rows[1], table.Rows[2] }, shown.Select(r => browser.NewOldRows[r]));
            form.Close();
        }
    }

    [Fact]
    public void BuildTableMakesAColumnPerParameter()
    {
        var doc = new Document();
        var type = doc.Add(new FamilySymbol { Name = "600x500", Category = Category.GetCategory(doc, BuiltInCategory.OST_MechanicalEquipment) });
        // Power is set on the type, so both instances see it.
        type.AddParameter("Power", StorageType.Double, 1000.0, unitTypeId: UnitTypeId.Watts);
        var first = doc.Add(new FamilyInstance(type, XYZ.Zero));
        first.AddParameter("Mark", StorageType.String, "R1");
        first.AddParameter("Balanced", StorageType.Integer, 1, dataType: SpecTypeId.Boolean.YesNo);
        first.AddParameter("Level Offset", StorageType.Double, 2.0, isReadOnly: true, unitTypeId: UnitTypeId.Millimeters);
        var second = doc.Add(new FamilyInstance(type, XYZ.Zero));
        second.AddParameter("Mark", StorageType.String, "R2");
        var elements = new List<ElementInfoCS> { new ElementInfoCS(first), new ElementInfoCS(second) };
        var hidden = new HashSet<string>();
        var all = new Dictionary<string, ParameterInfo>();
        var common = new Dictionary<string, ParameterInfo>();

        // BuildTable fills all and common, passed by ref, and adds to hidden the names of the
        // columns not meant for display.
        var table = new ElementsToDataTable(false).BuildTable(elements, hidden, ref all, ref common, new List<Document> { doc });

        var parameters = new[] { "Balanced", "Level Offset", "Mark", "Power" };
        // The two bookkeeping columns come first, then the parameter names in alphabetical order.
        Assert.Equal(new[] { ElementsToDataTable.ElementColumnName, ElementsToDataTable.ParametersColumnName }.Concat(parameters),
            table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(parameters, all.Keys.OrderBy(k => k));
        Assert.True(all["Power"].IsTypeParameter);
        // Common holds only names found on every element: Mark on each instance and Power through
        // their shared type; Balanced and Level Offset exist on the first instance only.
        Assert.Equal(new[] { "Mark", "Power" }, common.Keys.OrderBy(k => k));
        Assert.Equal(new[] { ElementsToDataTable.ElementColumnName, ElementsToDataTable.ParametersColumnName }, hidden.OrderBy(h => h));
        // The yes/no parameter becomes a bool column, so its stored 1 reads as true.
        Assert.Equal(typeof(bool), table.Columns["Balanced"].DataType);
        DataRow row = table.Rows[0], other = table.Rows[1];
        Assert.Equal(elements[0], row[ElementsToDataTable.ElementColumnName]);
        Assert.Equal(true, row["Balanced"]);
        Assert.Equal(UnitUtils.ConvertFromInternalUnits(1000.0, UnitTypeId.Watts), (double)row["Power"], 9);
        // Values are converted from internal units: 2.0 ft is 609.6 mm.
        Assert.Equal(2.0 * 304.8, (double)row["Level Offset"], 9);
        // The per-row set lists the element's own writable parameters; Level Offset, which is
        // read-only, and Power, a type parameter, are absent.
        Assert.Equal(new[] { "Balanced", "Mark" }, ((HashSet<string>)row[ElementsToDataTable.ParametersColumnName]).OrderBy(n => n));
        // A parameter the element lacks leaves its cell as DBNull.
        Assert.Equal(System.DBNull.Value, other["Balanced"]);
        Assert.Equal("R2", other["Mark"]);
    }
}
