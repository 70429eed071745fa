/*
 * Runs each menu job of the heating add-in through CommandRunner on a fresh copy of the sample
 * model and checks the parameters it writes. Host loads the add-in once per process in its static
 * constructor, opens the sample for each test and reads values back. Dialogs is created before a
 * job starts and disposed after it returns. It answers each modal dialog in the order its answers
 * were queued, and it fails the test on any dialog it did not expect or any answer left unused.
 * Flows read through Value are in cubic feet per second; multiplied by 28.316846592, they give
 * litres per second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalmeNia.ElementExtentions;
using JalmeNia.Revit.RHeating;
using JalmeNia.Revit.RHeating.Applications;
using JalmeNia.Revit.RHeating.Balance;
using JalmeNia.Revit.RHeating.Commands;
using JalmeNia.Revit.RHeating.FamilyData;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Form = System.Windows.Forms.Form;
using Timer = System.Windows.Forms.Timer;

// The jobs share static state (add-in settings, WinForms under Mono): their tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test for each menu job, behind the licence check: the CommandRunner method the command runs, on the sample
/// model, its dialogs answered as a user would.
/// </summary>
public class JobTests
{
    // Ids in example/SampleModel.xml: the radiators, their types, the supply and return mains, the spaces.
    internal const long R1 = 100, R2 = 101, Type600 = 51, Type1000 = 52, SupplyMain = 200, ReturnMain = 250, Bath = 71;

    /// <summary>
    /// The two pressure drops, read in Pa, are divided by 1e5 to give bar under the square root,
    /// while the flow term uses the HelpFlow parameter of Type600; BalanceSystem is expected to
    /// write this value to R2's kvValue.
    /// </summary>
    static double Kv(Host h, long r) => h.Value(r, "Flow") * 3.6 / h.Value(Type600, "HelpFlow")
        / Math.Sqrt((h.Value(r, "PressureDropB") + h.Value(r, "PressureDropV")) / 1e5);

    [Fact]
    public void CreateSharedParametersBindsThemToRadiatorsAndValves()
    {
        var h = new Host();
        h.Runner.CreateSharedParameters();
        Assert.Equal(12, h.Doc.ParameterBindings.Size);
        Assert.Equal(0, h.Value(400, "PressureDropB"), 9);
        Assert.NotNull(h[400].LookupParameter("Balanced"));
        // Single fails if kvValue turns up on R1 more than once.
        Assert.Single(h[R1].GetParameters("kvValue"));
    }

    [Fact]
    public void EditRadiatorDataRecalculatesAnEditedRowAndSavesTheCatalogue()
    {
        var h = new Host();
        string saved = Path.Combine(Path.GetTempPath(), "RHeatingCatalogue.txt");
        // Both outputs are deleted first, so the final File.Exists shows that this run wrote the
        // family file.
        File.Delete(saved);
        File.Delete(Path.ChangeExtension(saved, ".rfa"));
        string library = Path.Combine(CurrentComponent.ProgramDataFolder, "Metric Library");
        // A catalogue of another type: fewer columns.
        string other = Path.Combine(Path.GetTempPath(), "RHeatingOtherCatalogue.txt");
        // Its header has fewer columns than the wall library's, so adding it is refused with
        // messageNotSameType.
        File.WriteAllLines(other, new[] { ",OmniClass Title##OTHER##,Length##LENGTH##MILLIMETERS", "P11 600x400,Radiator,400" });
        // Finds a grid row by its Type cell; First throws when no row carries the name, as the old
        // name after a rename.
        DataGridViewRow Row(Form f, string type) =>
            Dialogs.All<DataGridView>(f).First().Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["Type"].Value == type);
        double reopenedPower = 0;
        // Answers are taken strictly in this order. The main form comes back to the top after
        // every file dialog or message box, so it appears once for each step.
        using (new Dialogs()
            .On<FamilyDataForm>(f =>
            {
                Dialogs.Find<RadioButton>(f, "radioButtonWallbased").Checked = true;
                Menu(f, "menuItemOpen").PerformClick();
            })
            .On(f => f.Text == "Open", f => FileDialog(f, Path.Combine(library, "M-Radiator-Wall.txt"), "Open"))
            .On(f => f is FamilyDataForm, f => Menu(f, "menuItemAdd").PerformClick())
            .On(f => f.Text == "Open", f => FileDialog(f, other, "Open"))
            .Message("messageNotSameType")
            .On(f => f is FamilyDataForm, f =>
            {
                Row(f, "P22 600x400").Cells["Length"].Value = 500.0;   // typed into the grid: the row is recalculated
                // Once renamed, the row can only be found again by its new name.
                Row(f, "P22 600x400").Cells["Type"].Value = "P22 600x400, white";
                DataGridView grid = Dialogs.All<DataGridView>(f).First();
                grid.ClearSelection();
                // Only the Type cell of P22 600x600 is selected, so the parameters form edits that
                // row alone.
                Row(f, "P22 600x600").Cells["Type"].Selected = true;
                grid.ContextMenuStrip.Items.Find("menuItemRadiatorParameters", true)[0].PerformClick();
            })
            .On<RadiatorParametersForm>(f =>
            {
                // Length 800 for P22 600x600 is later saved with 1082.76 W and a flow of 0.017.
                Dialogs.Find<TextBox>(f, "Length").Text = "800";
                Dialogs.Click(f, "buttonOK");
            })
            .On(f => f is FamilyDataForm, f => Menu(f, "menuItemSave").PerformClick())
            .On(f => f.Text == "Save As" || f.Text == "Save", f => FileDialog(f, saved, "Save"))
            .On(f => f is FamilyDataForm, f => Menu(f, "menuItemOpen").PerformClick())
            .On(f => f.Text == "Open", f => FileDialog(f, saved, "Open"))
            .On(f => f is FamilyDataForm, f =>
            {
                // Read after saving and reopening, so the value comes from the file and not from
                // the edited grid.
                reopenedPower = (double)Row(f, "P22 600x400, white").Cells["PowerCalculated"].Value;
                // Cancel closes the main form and lets FamilyData return.
                Dialogs.Click(f, "buttonCancel");
            }))
        {
            h.Runner.FamilyData();
        }
        Assert.Equal(676.72, reopenedPower);   // 1696 W/m · 0.5 m · 0.798024
        string[] line = File.ReadAllLines(saved).First(l => l.StartsWith("P22 600x600,")).Split(',');
        // Header cells carry extra parts after '#'; only the text before the first '#' names the
        // column.
        string[] header = File.ReadAllLines(saved)[0].Split(',').Select(c => c.Split('#')[0]).ToArray();
        // Looking cells up by column name keeps the checks independent of column order.
        string Cell(string name) => line[Array.IndexOf(header, name)];
        Assert.Equal("800", Cell("Length"));
        Assert.Equal("1082.76", Cell("PowerCalculated"));   // 1696 W/m · 0.8 m · 0.798024
        Assert.Equal("0.017", Cell("Flow"));                // 1082.76 W / (1.163 · 15 K) / 3600
        // The family file is written next to the catalogue, with the same name and an .rfa
        // extension.
        Assert.True(File.Exists(Path.ChangeExtension(saved, ".rfa")));
    }

    /// <summary>
    /// Searches only the drop-down items one level under the top menus of the strip named
    /// menuStrip; First throws if the name is missing.
    /// </summary>
    static ToolStripItem Menu(Form f, string name) =>
        Dialogs.Find<MenuStrip>(f, "menuStrip").Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).First(i => i.Name == name);

    static void FileDialog(Form f, string file, string button)
    {
        // The combo box of exactly the ComboBox type with an editable drop-down takes the typed
        // path.
        Dialogs.All<ComboBox>(f).First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
        // The button is matched by its text or its name, here Open or Save.
        Dialogs.Click(f, button);
    }

    [Fact]
    public void InsertElementsPutsALibraryRadiatorInTheRoomWithoutOne()
    {
        var h = new Host();
        // Deleting R2 leaves Bath without a radiator, the room this job should fill.
        h.Doc.Delete(new ElementId(R2));
        using (new Dialogs()
            .On(f => f.GetType().Name == "InsertElementsForm", f =>
            {
                ComboBox families = Dialogs.All<ComboBox>(f).First();
                families.SelectedIndex = families.Items.IndexOf("M-Radiator-Wall");
                Dialogs.Click(f, "OK");
            })
            .Message("messageRadiatorsInserted"))
        {
            Assert.Equal(Result.Succeeded, h.Runner.InsertElements());
        }
        // The sample's radiators are of the library's wall family: its loaded types are offered.
        FamilyInstance inserted = new FilteredElementCollector(h.Doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
            .Single(fi => fi.Space?.Id.Value == Bath);
        // Single also requires exactly one instance in Bath after the job; the type placed is
        // Type1000, already loaded in the sample.
        Assert.Equal(Type1000, inserted.Symbol.Id.Value);
        Assert.Equal(2, inserted.MEPModel.ConnectorManager.Connectors.Size);
        Assert.True(CommandRunner.IsRadiator(inserted));
    }

    [Fact]
    public void ModifyElementsWritesTheRadiatorParametersBack()
    {
        var h = new Host();
        // Starts true, so the assertion also fails if the form never opened.
        bool elementColumnShown = true;
        using (new Dialogs()
            .On<ModifyElements>(f =>
            {
                DataGridView grid = Dialogs.All<DataGridView>(f).First();
                elementColumnShown = grid.Columns[GlobalRadiatorParameters.AGAElementHid_ParameterName].Visible;
                // All rows are selected, so the parameter form applies to every radiator.
                grid.SelectAll();
                grid.ContextMenuStrip.Items.Find("menuItemRadiatorParameters", true)[0].PerformClick();
            })
            .On<RadiatorParametersForm>(f =>
            {
                // Supply 75, return 65 and room 20 °C give ts − tr = 10, ts − troom = 55 and tr −
                // troom = 45.
                Dialogs.Find<TextBox>(f, "TemperatureValues").Text = "75;65;20";
                Dialogs.Click(f, "buttonOK");
            })
            .On<ModifyElements>(f => Dialogs.Click(f, "buttonOK")))
        {
            h.Runner.ModifyElements();
        }
        Assert.False(elementColumnShown);
        // The temperatures are written to the type Type1000 rather than to the instances.
        Assert.Equal("75;65;20", h[Type1000].LookupParameter("TemperatureValues").AsString());
        // Factor = ((ts − tr) / ln((ts − troom) / (tr − troom)) / FactorFSL) ^ n, the flow from FSL · length · factor.
        double factor = Math.Pow(10 / Math.Log(55.0 / 45) / 49.83, 1.33);
        Assert.Equal(factor, h.Value(Type1000, "Factor"), 6);
        // With ΔT = 10 K, R1's flow in l/s is 1696 · factor / 11.63 / 3600.
        Assert.Equal(1696 * factor / (1.163 * 10) / 3600, h.Value(R1, "Flow") * 28.316846592, 6);
    }

    [Fact]
    public void ModifyConnectorsSetsTheChosenConnectionPositions()
    {
        // Select returns the Host, so R1 is selected before the runner starts.
        var h = new Host().Select(R1);
        using (new Dialogs().On<ConnectorModifierForm>(f =>
        {
            ListView list = Dialogs.Find<ListView>(f, "listView");
            // The item tagged "24" is chosen; the assertions show that it sets supply position 2
            // and return position 4.
            list.Items.Cast<ListViewItem>().First(i => (string)i.Tag == "24").Selected = true;
            Dialogs.Click(f, "buttonOK");
        }))
        {
            h.Runner.ModifyConnectors();
        }
        Assert.Equal(2, h.Value(Type1000, "SCP"));
        Assert.Equal(4, h.Value(Type1000, "RCP"));
        // Nominal Diameter is stored in feet, and times 304.8 it gives 15 mm.
        Assert.Equal(15, h.Value(Type1000, "Nominal Diameter") * 304.8, 6);
        // The type's temperature values stay as the sample has them.
        Assert.Equal("70;55;20", h[Type1000].LookupParameter("TemperatureValues").AsString());
    }

    [Fact]
    public void AddPipesPutsTheValvesAndPipesOnAFreeRadiator()
    {
        var h = new Host();
        // Removing R2's two valves leaves its connectors free for the job.
        h.Doc.Delete(new List<ElementId> { new ElementId(401), new ElementId(403) });   // R2's valves
        h.Select(R2);
        // Pipes are counted first, so only those the job adds are compared.
        int before = new FilteredElementCollector(h.Doc).OfClass(typeof(Autodesk.Revit.DB.Plumbing.Pipe)).Count();
        string count = null;
        using (new Dialogs()
            .On(f => f.GetType().Name == "FormRuleParameterSetSet", f =>
            {
                ((ComboBox)Editor(f, "Supply", "Supply Pipe Accessory")).SelectedItem = "Radiator Valve: DN15";
                ((ComboBox)Editor(f, "Return", "Return Pipe Accessory")).SelectedItem = "Lockshield Valve: DN15";
                ((ComboBox)Editor(f, "Common Data", "Pipe Type")).SelectedItem = "Steel";
                // Each drop pipe must end at Z = −150 mm, as checked below.
                Editor(f, "Common Data", "Elevation from Radiator Level").Text = "-150";
                Editor(f, "Common Data", "Horizontal Distance").Text = "300";
                Dialogs.Click(f, "OK");
            })
            .On(f => Dialogs.Message(f) != null, f => { count = Dialogs.Message(f); Dialogs.Click(f, "OK"); }))
        {
            h.Runner.AddPipes2Connectors();
        }
        var pipes = new FilteredElementCollector(h.Doc).OfClass(typeof(Autodesk.Revit.DB.Plumbing.Pipe)).Cast<MEPCurve>().ToList();
        Assert.Equal(4, pipes.Count - before);   // per connector: a drop to the elevation and a run into the room
        Assert.Equal("4 pipes were added.", count);
        foreach (Connector c in ((FamilyInstance)h[R2]).MEPModel.ConnectorManager.Connectors)
        {
            // Each radiator connector has exactly one reference: the valve fitted on it.
            var valve = (FamilyInstance)c.AllRefs.Cast<Connector>().Single().Owner;
            // The In connector gets symbol 45 and the other connector gets 47.
            Assert.Equal(c.Direction == FlowDirectionType.In ? 45 : 47, valve.Symbol.Id.Value);
            // The valve's connector that is not joined to the radiator leads on to the drop pipe.
            Connector outlet = valve.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single(v => !v.IsConnectedTo(c));
            var drop = (MEPCurve)outlet.AllRefs.Cast<Connector>().Single().Owner;
            // Z is in feet, so Z · 304.8 + 150 close to zero means one end lies at −150 mm.
            Assert.Contains(drop.ConnectorManager.Connectors.Cast<Connector>(), e => Math.Abs(e.Origin.Z * 304.8 + 150) < 1e-6);
        }
    }

    /// <summary>The editor of the row with this caption in the group box with this caption.</summary>
    static Control Editor(Form f, string group, string caption)
    {
        // Controls are read in the order the group box holds them, where each row's label comes
        // just before its editor.
        var controls = Dialogs.All<GroupBox>(f).First(g => g.Text == group).Controls.Cast<Control>().ToList();
        // With no matching label, FindIndex gives −1 and the group's first control is returned.
        return controls[controls.FindIndex(c => c is Label && c.Text == caption) + 1];
    }

    [Fact]
    public void BalanceSystemThrottlesTheShorterCircuitAndCancelLeavesTheModel()
    {
        // Both mains are selected; Select is repeated before the second run.
        var h = new Host().Select(SupplyMain, ReturnMain);
        // Cancel on the balancing form must leave the model as it was: R2's drop and Balanced stay
        // 0.
        using (new Dialogs().On<BalancingForm>(f => Dialogs.Click(f, "buttonCancel")))
        {
            h.Runner.BalanceSystem();
        }
        Assert.Equal(0, h.Value(R2, "PressureDropB"));
        Assert.Equal(0, h.Value(R2, "Balanced"));

        h.Select(SupplyMain, ReturnMain);
        using (new Dialogs().On<BalancingForm>(f => Dialogs.Click(f, "buttonOK")))
        {
            h.Runner.BalanceSystem();
        }
        Assert.Equal(1, h.Value(R1, "Balanced"));
        Assert.Equal(1, h.Value(R2, "Balanced"));
        // R1 needs no throttling and gets 0, while R2 is throttled by more than 600 Pa.
        Assert.Equal(0, h.Value(R1, "PressureDropB"));
        Assert.True(h.Value(R2, "PressureDropB") > 600);
        Assert.Equal(0, h.Value(R1, "kvValue"));
        // R2's kvValue matches Kv computed from its own flow and pressure drops, to nine decimals.
        Assert.Equal(Kv(h, R2), h.Value(R2, "kvValue"), 9);
    }

    [Fact]
    public void DeleteBalanceDataClearsWhatBalancingWrote()
    {
        var h = new Host().Select(SupplyMain, ReturnMain);
        // These are the pressure-drop parameters that balancing writes.
        string[] drops = { "PressureDropB", "SupplyLinePressureDrop", "ReturnLinePressureDrop", "SupplyAndReturnLinePressureDrop", "TotalPressureDrop" };
        foreach (long r in new[] { R1, R2 })
        {
            // 300 · Ft stores 300 Pa, since Value divides pressures by Ft.
            foreach (string drop in drops) h[r].LookupParameter(drop).Set(300 * Host.Ft);
            h[r].LookupParameter("kvValue").Set(0.5);
            h[r].LookupParameter("Balanced").Set(1);
        }
        // The confirmation is answered OK, so the deletion goes ahead.
        using (new Dialogs().Message("messageBalancingDataDeleteConfirm"))
        {
            h.Runner.DeleteBalanceData();
        }
        foreach (long r in new[] { R1, R2 })
        {
            foreach (string drop in drops) Assert.Equal(0, h.Value(r, drop));
            Assert.Equal(0, h.Value(r, "kvValue"));
            Assert.Equal(0, h.Value(r, "Balanced"));
        }
    }

    [Fact]
    public void RefreshRadiatorParametersRecomputesFlowsForTheZoneTemperatures()
    {
        var h = new Host();
        // R1's flow and R2's FactorTC are zeroed, so only a recomputation can restore them.
        h[R1].LookupParameter("Flow").Set(0.0);
        h[R2].LookupParameter("FactorTC").Set(0.0);
        h[Type600].LookupParameter("kv").Set(0.0);   // R2's type rated by its resistance coefficient
        h[Type600].LookupParameter("KCoefficient").Set(5.0);
        using (new Dialogs().Message("messageParameterUpdated"))
        {
            h.Runner.RefreshRadiatorParameters();
        }
        // R1's zone is at the catalogue's 20 °C: the type's factor; R2's at 24 °C: recomputed.
        Assert.Equal(0.798024, h.Value(R1, "FactorTC"), 6);
        // With supply 70 and return 55, R1's ΔT is 15 K and its factor is the type's 0.798024.
        Assert.Equal(1696 * 0.798024 / (1.163 * 15) / 3600, h.Value(R1, "Flow") * 28.316846592, 9);
        // At a 24 °C room, ts − troom = 46 and tr − troom = 31, giving (15 / ln(46/31) /
        // 49.83)^1.33.
        Assert.Equal(Math.Pow(15 / Math.Log(46.0 / 31) / 49.83, 1.33), h.Value(R2, "FactorTC"), 9);
        // As the catalogue's formula: (Q/1000)² · K / 2 · 0.98 / (π·DN²/4)² · 1000 / 9.8, Q in l/s, DN 15 mm.
        double q = h.Value(R2, "Flow") * 28.316846592;
        // The expected value uses 3.14 in place of π, as the catalogue formula does.
        Assert.Equal(Math.Pow(q / 1000, 2) * 5 / 2 * 0.98 / Math.Pow(3.14 * 0.015 * 0.015 / 4, 2) * 1000 / 9.8, h.Value(R2, "PressureDropR"), 6);
    }

    [Fact]
    public void RefreshRadiatorsInAllRoomsUpdatesBothAndCancelRollsBack()
    {
        var h = new Host();
        h[R2].LookupParameter("FactorTC").Set(0.0);
        // Pressing Cancel on the result message makes the job undo its changes, so R2's FactorTC
        // stays 0.
        using (new Dialogs().Message("messageRadiatorsUpdated", "Cancel"))
        {
            h.Runner.RefreshRadiatorPower(false, "all");
        }
        Assert.Equal(0, h.Value(R2, "FactorTC"));
        using (new Dialogs().Message("messageRadiatorsUpdated"))
        {
            // Answered with OK, the same job succeeds and keeps the recomputed factor.
            Assert.Equal(Result.Succeeded, h.Runner.RefreshRadiatorPower(false, "all"));
        }
        Assert.Equal(Math.Pow(15 / Math.Log(46.0 / 31) / 49.83, 1.33), h.Value(R2, "FactorTC"), 9);
    }

    [Fact]
    public void RefreshRadiatorsInSelectedRoomsUpdatesOnlyThoseAndNeedsASelection()
    {
        var h = new Host();
        using (new Dialogs().Message("messageNoRoomsSelected"))
        {
            // With nothing selected, the job shows messageNoRoomsSelected and returns Failed.
            Assert.Equal(Result.Failed, h.Runner.RefreshRadiatorPower(true, "selected"));
        }
        h[R1].LookupParameter("FactorTC").Set(0.0);
        h[R2].LookupParameter("FactorTC").Set(0.0);
        // Bath, R2's space, is the only selected room, so R1 elsewhere keeps its zero.
        h.Select(Bath);
        using (new Dialogs().Message("messageRadiatorsUpdated"))
        {
            Assert.Equal(Result.Succeeded, h.Runner.RefreshRadiatorPower(true, "selected"));
        }
        Assert.Equal(0, h.Value(R1, "FactorTC"));
        Assert.Equal(Math.Pow(15 / Math.Log(46.0 / 31) / 49.83, 1.33), h.Value(R2, "FactorTC"), 9);
    }

    [Fact]
    public void ShowSystemElementsListsTheSupplySystem()
    {
        var h = new Host().Select(SupplyMain);
        int nodes = 0;
        string title = null;
        using (new Dialogs().On<BalancingForm>(f =>
        {
            title = f.Text;
            // Counts every node at every depth of the supply tree.
            TreeView tree = Dialogs.Find<TreeView>(f, "treeViewIn");
            nodes = Count(tree.Nodes);
            DataGridView grid = Dialogs.Find<DataGridView>(f, "dataGridView");
            // Rows are located through the ElementInfoCS held in the hidden element column.
            grid.Rows.Cast<DataGridViewRow>().First(r => ((ElementInfoCS)r.Cells[GlobalRadiatorParameters.AGAElementHid_ParameterName].Value).Element.Id.Value == R1)
                .Cells["Mark"].Value = DBNull.Value;   // the user clears R1's mark
            // OK writes the grid back to the model, so the cleared mark becomes an empty string on
            // R1.
            Dialogs.Click(f, "buttonOK");
        }))
        {
            h.Runner.ShowSystemElements();
        }
        Assert.Equal("Hydronic Supply", title);
        Assert.Equal(10, nodes);   // main, tee, 2 branch pipes, elbow, riser, 2 valves, 2 radiators
        Assert.Equal("", h[R1].LookupParameter("Mark").AsString());
    }

    /// <summary>
    /// Each node counts itself plus all of its descendants.
    /// </summary>
    static int Count(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().Sum(n => 1 + Count(n.Nodes));

    [Fact]
    public void ProjectFamilyBrowserPostsTheDraggedTypeForPlacement()
    {
        var h = new Host();
        string[] categories = null;
        // The first answer starts the drag; the form then comes back to the top, and the second
        // answer closes it.
        using (new Dialogs()
            .On(f => f.GetType().Name == "CategoryBrowserForm", f =>
            {
                TreeView tree = Dialogs.All<TreeView>(f).First();
                categories = tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                // Type nodes sit two levels below the category nodes.
                TreeNode type = tree.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>()).SelectMany(n => n.Nodes.Cast<TreeNode>())
                    .First(n => n.Text == "P22 600x1000");
                // The user drags the type out of the browser.
                typeof(TreeView).GetMethod("OnItemDrag", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(tree, new object[] { new ItemDragEventArgs(MouseButtons.Left, type) });
            })
            .On(f => f.GetType().Name == "CategoryBrowserForm", f => Dialogs.Click(f, "buttonClose")))
        {
            h.Runner.ShowProjectFamilyBrowser();
        }
        Assert.Equal(new[] { "Mechanical Equipment", "Pipe Fittings" }, categories.OrderBy(c => c));
        // The drag posts one placement of the dragged type P22 600x1000, which is Type1000.
        Assert.Equal(Type1000, h.UiApp.ActiveUIDocument.PostedPlacements.Single().Id.Value);
    }

    [Fact]
    public void HelpAndUpdateOpenTheirAddresses()
    {
        var h = new Host();
        string opened = null;
        // The launcher is swapped for one that records the address instead of opening it; the
        // saved launcher is put back at the end.
        Action<string> browser = Ac.Gui.HttpLinkLauncher.Launcher;
        Ac.Gui.HttpLinkLauncher.Launcher = url => opened = url;
        new EHelpWeb().Start(h.UiApp);
        Assert.Equal("http://www.vendor.example/products/bim-solutions/mep-engineering-heating/e-help", opened);

        string service = Path.Combine(Path.GetTempPath(), "RHeatingUpdates.xml");
        // The listed version 1.1.0 is newer than the add-in's 1.0.0, the version About reports, so
        // startup is expected to add the update command.
        File.WriteAllText(service, "<Builds><Build Package=\"JalmeNia.Heating\" App=\"RHeating\" VersionMajor=\"1\" VersionMinor=\"1\" VersionBuild=\"0\" UpdateUrl=\"http://updates.example/rheating-1.1\" /></Builds>");
        Environment.SetEnvironmentVariable("JALMENIA_UPDATE_SERVICE", service);
        try
        {
            var ui = new UIControlledApplication(new ControlledApplication { Product = ProductType.MEP });
            new StartUp().OnStartup(ui);
            var menu = (PulldownButton)ui.GetRibbonPanels("JalmeNia")[0].GetItems()[0];
            // The update command is appended as the last item of the pulldown.
            Assert.Equal(typeof(commandUpdate).FullName, menu.GetItems().Last().ClassName);
        }
        finally
        {
            // Cleared in finally, so later startups find no listed update.
            Environment.SetEnvironmentVariable("JALMENIA_UPDATE_SERVICE", null);
        }
        // commandUpdate opens the UpdateUrl taken from the build list.
        new commandUpdate().Start(h.UiApp);
        Ac.Gui.HttpLinkLauncher.Launcher = browser;
        Assert.Equal("http://updates.example/rheating-1.1", opened);
    }

    [Fact]
    public void AboutShowsThePackageAndVersion()
    {
        string text = null;
        using (new Dialogs().On(f => Dialogs.Message(f) != null, f => { text = Dialogs.Message(f); Dialogs.Click(f, "OK"); }))
        {
            Assert.Equal(Result.Succeeded, new About().Start(new Host().UiApp));
        }
        // The About text joins the package name, the version and Heating with newlines.
        Assert.Equal("JalmeNia Heating\n1.0.0\nHeating", text);
    }
}

/// <summary>
/// Plays Revit for a test as the host's part does: the add-in loaded once (StartUp.OnStartup), a model like the
/// sample (example/SampleModel.xml) opened through the stand-in, a CommandRunner on its UIApplication.
/// </summary>
internal class Host
{
    /// <summary>
    /// Found once by walking up from the test output folder.
    /// </summary>
    public static readonly string Root = FindRoot();
    /// <summary>
    /// Metres per foot; Value uses it to turn internal pressures into Pa.
    /// </summary>
    public const double Ft = 0.3048;

    /// <summary>
    /// Runs once, before the first Host is made, so every job finds the add-in started; a failed
    /// startup fails the test that first creates a Host, and every later one.
    /// </summary>
    static Host()
    {
        Result started = new StartUp().OnStartup(new UIControlledApplication(new ControlledApplication(new Application()) { Product = ProductType.MEP }));
        Assert.Equal(Result.Succeeded, started);
    }

    /// <summary>
    /// Each Host has its own Application, so each test opens its own copy of the sample.
    /// </summary>
    public readonly Application App = new Application();
    public readonly UIApplication UiApp;
    public readonly Document Doc;

    public Host()
    {
        UiApp = new UIApplication(App);
        Doc = App.OpenDocumentFile(Path.Combine(Root, "example", "SampleModel.xml"));
    }

    /// <summary>
    /// Each access builds a new CommandRunner, with null as the second argument.
    /// </summary>
    internal CommandRunner Runner => new CommandRunner(UiApp, null);

    public Element this[long id] => Doc.GetElement(new ElementId(id));

    public Host Select(params long[] ids)
    {
        // Replaces the current selection rather than adding to it.
        UiApp.ActiveUIDocument.Selection.SetElementIds(ids.Select(i => new ElementId(i)).ToList());
        return this;
    }

    /// <summary>The value of the element's own parameter: doubles in Pa (pressures) or as stored.</summary>
    public double Value(long id, string name)
    {
        Parameter p = this[id].LookupParameter(name);
        // Integers come back as they are. Piping pressures are stored in kg/(ft·s²), and dividing
        // by 0.3048 gives Pa: 300 · Ft reads as 300. Other doubles stay in internal units such as
        // feet or ft³/s.
        return p.StorageType == StorageType.Integer ? p.AsInteger()
            : p.Definition.GetDataType() == SpecTypeId.PipingPressure ? p.AsDouble() / Ft : p.AsDouble();
    }

    static string FindRoot()
    {
        // Path.GetDirectoryName returns null at the root, which ends the walk.
        for (string d = AppDomain.CurrentDomain.BaseDirectory; d != null; d = Path.GetDirectoryName(d))
        {
            if (File.Exists(Path.Combine(d, "example", "SampleModel.xml"))) return d;
        }
        throw new DirectoryNotFoundException("example/SampleModel.xml");
    }
}

/// <summary>
/// Answers the modal dialogs a job shows, as a user would: each answer waits for the dialog it names (the form's type
/// name, caption or message box text) and then acts on it. A dialog no answer expects is closed and reported.
/// </summary>
internal sealed class Dialogs : IDisposable
{
    /// <summary>
    /// Pending answers in order; only the first one is ever tried, so dialogs must appear in the
    /// order they were queued.
    /// </summary>
    readonly List<(Func<Form, bool> match, Action<Form> act)> answers = new List<(Func<Form, bool>, Action<Form>)>();
    /// <summary>
    /// Failures are collected during ticks and actions and reported in Dispose, where the test can
    /// assert on them.
    /// </summary>
    readonly List<string> unexpected = new List<string>();
    /// <summary>
    /// Ticks on the test thread's message loop, which keeps running while a job waits inside
    /// ShowDialog.
    /// </summary>
    readonly Timer timer = new Timer { Interval = 50 };
    /// <summary>
    /// acted is the form answered last, kept from a second answer while still shown; shown is the
    /// top form at the previous tick.
    /// </summary>
    Form acted, shown;
    /// <summary>
    /// settled counts ticks the same form has stayed on top; waited counts ticks spent without
    /// acting.
    /// </summary>
    int settled, waited;

    public Dialogs()
    {
        timer.Tick += Tick;
        timer.Start();
    }

    /// <summary>The text of a message box (Mono draws it; it keeps it in a field).</summary>
    public static string Message(Form f) =>
        f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string;

    /// <summary>
    /// Searches all descendants by name; First throws if none is found, and the cast throws for
    /// another control type.
    /// </summary>
    public static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).First();

    public static void Click(Form f, string buttonText) =>
        All<Button>(f).First(b => b.Text == buttonText || b.Name == buttonText).PerformClick();

    /// <summary>
    /// Depth first, each control before its own children, keeping those of type T.
    /// </summary>
    public static IEnumerable<T> All<T>(Control root) where T : Control =>
        root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(All<T>(c)));

    public Dialogs On(Func<Form, bool> match, Action<Form> act)
    {
        answers.Add((match, act));
        return this;
    }

    /// <summary>
    /// Matches by form type and casts the form before acting.
    /// </summary>
    public Dialogs On<T>(Action<T> act) where T : Form => On(f => f is T, f => act((T)f));

    /// <summary>Expects the message box with the text of the localisation key and presses the button.</summary>
    public Dialogs Message(string key, string button = "OK") =>
        On(f => Message(f) != null && Message(f).StartsWith(Ac.Mui.Localization.GetString(key).Split('{')[0]), f => Click(f, button));

    void Tick(object sender, EventArgs e)
    {
        // The dialog the user can act on: a form that shows a modal dialog is disabled until the dialog has returned.
        Form top = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Enabled);
        if (top == null) return;
        // A dialog is answered once it has been up a little while (Mono's file dialog fills its list first).
        settled = top == shown ? settled + 1 : 0;
        shown = top;
        // At 50 ms a tick, four ticks mean about 200 ms on top before any answer.
        if (settled < 4) return;
        // Acts only if the form is not the one answered last and the next queued answer accepts
        // it; a later answer never jumps ahead.
        if (top != acted && answers.Count > 0 && answers[0].match(top))
        {
            var act = answers[0].act;
            answers.RemoveAt(0);
            acted = top;
            waited = 0;
            // Once the answered form hides, acted is cleared, so the form can be answered again
            // when it comes back to the top, as main job forms do after each nested dialog.
            EventHandler hidden = null;
            hidden = (s, _) =>
            {
                if (top.Visible) return;
                top.VisibleChanged -= hidden;
                // Cleared only if no other form has been answered since.
                if (acted == top) acted = null;
            };
            top.VisibleChanged += hidden;
            // Acted on from the message loop, not from this tick, so a dialog the action opens gets answered too.
            top.BeginInvoke((Action)(() =>
            {
                // An exception in the action is recorded rather than thrown, so the job's message
                // loop keeps running.
                try { act(top); }
                catch (Exception ex) { unexpected.Add(top.GetType().Name + ": " + ex); }
            }));
        }
        else if (++waited > 100)
        {
            // After about 5 s (100 ticks) without acting, the form is recorded as unexpected and
            // closed with Cancel so the job can return; a form still shown after its answer counts
            // too.
            unexpected.Add(top.GetType().Name + ": " + top.Text + " " + Message(top));
            waited = 0;
            top.DialogResult = DialogResult.Cancel;
            top.Close();
        }
    }

    /// <summary>Every answer was given and no other dialog was shown.</summary>
    public void Dispose()
    {
        // The timer stops first, so no answer runs while the assertions do.
        timer.Stop();
        timer.Dispose();
        Assert.True(unexpected.Count == 0, string.Join("\n", unexpected));
        // Any answer still queued means its dialog never appeared.
        Assert.Empty(answers);
    }
}
