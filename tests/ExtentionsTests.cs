/*
 * Exercises Revit extension helpers against an in-memory Document. A rule-parameter configuration
 * is edited in its form, saved to an XML file and read back. Other tests cover the update check
 * against a local build list, a fitting inserted on a radiator connector, and what the system
 * walker selects. Answer drives modal WinForms dialogs from a timer. PipeTypeTables and
 * PipeConfiguration build the pipe-type table and the configuration that both serialization tests
 * reuse, and Delete removes the file each of those tests writes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using JalmeNia.ElementExtentions;
using JalmeNia.Revit.Extentions.AppVerCheckUtils;
using JalmeNia.Revit.Extentions.Common.Forms;
using JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters;
using JalmeNia.Revit.Extentions.MEP.SystemElementsWalker;
using JalmeNia.Revit.Extentions.VB.InsertElements;
using JalmeNia.Revit.RHeating.Controllers;
using JalmeNia.Utilities.AppDomainUtils;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Form = System.Windows.Forms.Form;

public class ExtentionsTests
{
    // Answers the dialogs that open next, one action per form, from a timer of the showing thread.
    private static void Answer(params Action<Form>[] actions)
    {
        // Actions are used in the order forms appear; handled keeps a form that stays open from
        // getting a second action.
        var queue = new Queue<Action<Form>>(actions);
        var handled = new HashSet<Form>();
        // A WinForms timer ticks on the thread that created it, so these ticks run inside
        // ShowDialog's message loop while the test thread waits there.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // The last visible open form not yet handled is taken as the newest dialog.
            var form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !handled.Contains(f));
            if (form == null) return;
            handled.Add(form);
            // The timer stops as the last action is taken, so a later tick never dequeues from an
            // empty queue, which would throw.
            if (queue.Count == 1) timer.Stop();
            queue.Dequeue()(form);
        };
        timer.Start();
    }

    /// <summary>
    /// Depth first, each control before its own children, so editors nested in group boxes are
    /// found too.
    /// </summary>
    private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

    private static DataSet PipeTypeTables(Document doc)
    {
        // The table is named PipeType because PipeConfiguration reads it back from the DataSet by
        // that name.
        var table = ElementInfoCS.GetElementsData(new FilteredElementCollector(doc).OfClass(typeof(PipeType)).ToList(), false);
        table.TableName = "PipeType";
        var ds = new DataSet();
        ds.Tables.Add(table);
        return ds;
    }

    private static RuleParameterSetSet PipeConfiguration(Document doc)
    {
        var common = new RuleParameterSet { Name = "Common", Caption = "Common", CaptionWidth = 225, ValueWidth = 150, RuleParameters = new List<RuleParameter>() };
        // The pipe type is a choice among the table's rows; after a round trip, GetValueObject is
        // expected to give the PipeType element of the chosen row.
        common.AddRuleParameter("PipeType", "Pipe type", PipeTypeTables(doc).Tables["PipeType"], "TypeName", "Index", "TypeName", "Element", "");
        // Elevation is a length: internally in feet, typed in the form in millimetres.
        common.AddRuleParameter(doc, "Elevation", "Elevation", SpecTypeId.Length, 0, false, false);
        return new RuleParameterSetSet { Name = "Default", Caption = "Default", Items = new List<RuleParameterSet> { common } };
    }

    /// <summary>
    /// Removes the XML file that Serialize(name) leaves in the application-data folder, so runs
    /// leave nothing behind.
    /// </summary>
    private static void Delete(string serializationName) =>
        File.Delete(ApplicationData.GetFileName(serializationName + ".xml", ApplicationData.FileExistsAction.None));

    [Fact]
    public void RuleParameterSetSetSurvivesSerializeAndDeserialize()
    {
        var doc = new Document();
        doc.Add(new PipeType { Name = "Steel" });
        var copper = doc.Add(new PipeType { Name = "Copper" });
        // A fresh GUID in N format gives a file name that no earlier run or other test uses.
        string name = "_ExtentionsTest" + Guid.NewGuid().ToString("N");
        try
        {
            var form = new FormRuleParameterSetSet("Pipes", PipeConfiguration(doc), doc);
            form.controlMulticonfiguration.Init("H002", "", name, new PipesMulticonfigurationController(form, name));
            Answer(f =>
            {
                // Index 1 is the second table row, Copper, since it was added second; the only
                // text box inside a group box is Elevation, typed as 150.
                All(f).OfType<ComboBox>().Single().SelectedIndex = 1;
                All(f).OfType<TextBox>().Single(t => t.Parent is GroupBox).Text = "150";
                f.AcceptButton.PerformClick();
            });
            // ShowDialog returns only once the answered form has closed, so OK shows that the
            // accept button closed it.
            Assert.Equal(DialogResult.OK, form.ShowDialog());
            form.RuleParameterSetSet.Serialize(name);

            var back = RuleParameterSetSet.Deserialize(name, null, PipeTypeTables(doc), doc, null);

            Assert.Equal("Default", back.Name);
            Assert.Same(copper, back.GetRuleParameterSet("Common").GetValueObject("PipeType"));
            // 150 mm is stored as 150 / 304.8 ≈ 0.4921 ft and compared to nine decimals.
            Assert.Equal(150 / 304.8, back.GetRuleParameterSet("Common").GetLenghtValueDouble(doc, "Elevation", -1), 9);
        }
        finally
        {
            Delete(name);
        }
    }

    [Fact]
    public void DeserializeGivesNullWithNothingStoredAndTheFirstRowForATypeNoLongerThere()
    {
        var doc = new Document();
        var steel = doc.Add(new PipeType { Name = "Steel" });
        var copper = doc.Add(new PipeType { Name = "Copper" });
        string name = "_ExtentionsTest" + Guid.NewGuid().ToString("N");
        try
        {
            // Nothing is stored under the new name yet, so Deserialize returns null.
            Assert.Null(RuleParameterSetSet.Deserialize(name, null, PipeTypeTables(doc), doc, null));

            var rpss = PipeConfiguration(doc);
            rpss.GetRuleParameterSet("Common").GetRuleParameter("PipeType").ValueString = "Copper";
            rpss.Serialize(name);
            // Copper is deleted after saving, so the stored type name no longer matches a row of
            // the rebuilt table.
            doc.Delete(copper.Id);

            var back = RuleParameterSetSet.Deserialize(name, null, PipeTypeTables(doc), doc, null);
            // The unmatched name falls back to the rebuilt table's first row, Steel.
            Assert.Same(steel, back.GetRuleParameterSet("Common").GetValueObject("PipeType"));
        }
        finally
        {
            Delete(name);
        }
    }

    [Fact]
    public void VersionCheckSaysUpdateOnlyWhenTheListedBuildIsNewer()
    {
        // The environment setting named by UpdateServiceSetting is pointed at this file, so the
        // check reads the build list that List writes.
        string answer = Path.GetTempFileName();
        void List(int build) => File.WriteAllText(answer,
            "<Builds><Build Package=\"JalmeNia.Heating\" App=\"RHeating\" VersionMajor=\"1\" VersionMinor=\"2\" VersionBuild=\"" + build + "\" UpdateUrl=\"http://u\" /></Builds>");
        Environment.SetEnvironmentVariable(VersionCheck.UpdateServiceSetting, answer);
        try
        {
            string url = "";
            List(8);
            // Listed build 8 is newer than the passed build 7, so an update is required and url
            // receives the listed UpdateUrl.
            Assert.True(VersionCheck.IsUpdateRequiredForCurrentBuild("RHeating", ref url, "JalmeNia.Heating", 2, 1, 7));
            Assert.Equal("http://u", url);

            url = "";
            List(7);
            // An equal build needs no update, and url keeps the value it had.
            Assert.False(VersionCheck.IsUpdateRequiredForCurrentBuild("RHeating", ref url, "JalmeNia.Heating", 2, 1, 7));
            Assert.Equal("", url);
        }
        finally
        {
            // Clearing the setting in finally keeps later checks from reading the deleted file.
            Environment.SetEnvironmentVariable(VersionCheck.UpdateServiceSetting, null);
            File.Delete(answer);
        }
    }

    [Fact]
    public void InsertedAccessorySitsOnTheConnectorWithItsChosenConnector()
    {
        var doc = new Document();
        var radiator = doc.Add(new FamilyInstance());
        // The radiator's outlet sits at (1, 2, 3) and points straight down.
        var outlet = radiator.MEPModel.ConnectorManager.AddConnector(new XYZ(1, 2, 3), new XYZ(0, 0, -1), FlowDirectionType.Out, Domain.DomainPiping, 0.05);
        var valve = doc.Add(new FamilySymbol { Name = "Valve", Category = Category.GetCategory(doc, BuiltInCategory.OST_PipeAccessory) });
        // The valve's two connectors lie 0.2 apart along x: index 0 inward, facing −x, and index 1
        // outward, facing +x.
        valve.ConnectorManager.AddConnector(new XYZ(-0.1, 0, 0), new XYZ(-1, 0, 0), FlowDirectionType.In, Domain.DomainPiping, 0.05);
        valve.ConnectorManager.AddConnector(new XYZ(0.1, 0, 0), new XYZ(1, 0, 0), FlowDirectionType.Out, Domain.DomainPiping, 0.05);
        FamilyInstance fitting = radiator;
        Connector fittingConnector = null;

        // On return, fitting is the new valve instance and fittingConnector is its connector with
        // Id 1, the one chosen with FormExitCodes.Second.
        new List<Element> { radiator }.InsertFittingConnectorsWithDirectionVectorOfConnector(valve, doc, FlowDirectionType.Out, FormExitCodes.Second, false, ref fitting, ref fittingConnector, true);

        Assert.Equal(valve.Id, fitting.Symbol.Id);
        Assert.Equal(1, fittingConnector.Id);
        Assert.True(fittingConnector.Origin.IsAlmostEqualTo(outlet.Origin, 1e-9));
        // Its Z axis points up, opposite the outlet's downward direction, so the two connectors
        // face each other.
        Assert.True(fittingConnector.CoordinateSystem.BasisZ.IsAlmostEqualTo(XYZ.BasisZ, 1e-9));
        Assert.True(fittingConnector.IsConnectedTo(outlet));
        var free = fitting.MEPModel.ConnectorManager.Lookup(0);
        // The free connector ends up 0.2 below the outlet, 3 − 0.2 = 2.8, so the valve has been
        // turned to hang along −Z.
        Assert.True(free.Origin.IsAlmostEqualTo(new XYZ(1, 2, 2.8), 1e-9));
        Assert.False(free.IsConnected);
    }

    [Fact]
    public void WalkerSelectsTheSystemWithOrWithoutItsEnds()
    {
        var doc = new Document(new Application());
        var uiApp = new UIApplication(doc.Application);
        var supply = doc.Add(new PipingSystem { Name = "Supply" });
        var ret = doc.Add(new PipingSystem { Name = "Return" });
        var type = doc.Add(new PipeType { Name = "Steel" });
        FamilyInstance Radiator(double x, FlowDirectionType dir)
        {
            var r = doc.Add(new FamilyInstance());
            // Connector 0 of each radiator is on the supply system with the given direction;
            // connector 1 is an outlet on the return system, one foot lower.
            r.MEPModel.ConnectorManager.AddConnector(new XYZ(x, 0, 0), XYZ.BasisX, dir, Domain.DomainPiping, 0.05, supply);
            r.MEPModel.ConnectorManager.AddConnector(new XYZ(x, 0, -1), XYZ.BasisX, FlowDirectionType.Out, Domain.DomainPiping, 0.05, ret);
            return r;
        }
        var r1 = Radiator(0, FlowDirectionType.Out);
        var r2 = Radiator(3, FlowDirectionType.In);
        var p1 = Pipe.Create(doc, type.Id, ElementId.InvalidElementId, r1.MEPModel.ConnectorManager.Lookup(0), new XYZ(1, 0, 0));
        var p2 = Pipe.Create(doc, type.Id, ElementId.InvalidElementId, p1.ConnectorManager.Lookup(1), new XYZ(3, 0, 0));
        p2.ConnectorManager.Lookup(1).ConnectTo(r2.MEPModel.ConnectorManager.Lookup(0));
        // This pipe hangs on R1's return connector, outside the supply path, and belongs in
        // neither expected selection.
        var returnPipe = Pipe.Create(doc, type.Id, ElementId.InvalidElementId, r1.MEPModel.ConnectorManager.Lookup(1), new XYZ(0, 0, -2));
        var selection = uiApp.ActiveUIDocument.Selection;

        selection.SetElementIds(new List<ElementId> { p1.Id });
        // With only the first flag set, walking from p1 selects the whole supply path, including
        // the radiators at its ends.
        new SystemElementsWalkerManager(true, false, false).ShowSelectedElementsSystem(uiApp, "System Element Walker");
        // Both sides are sorted by id value, so the walker's selection order is not checked.
        Assert.Equal(new[] { p1.Id, r1.Id, p2.Id, r2.Id }.OrderBy(i => i.Value), selection.GetElementIds().OrderBy(i => i.Value));

        selection.SetElementIds(new List<ElementId> { p1.Id });
        // Setting the second flag as well leaves out the radiators at the ends and keeps only the
        // pipes.
        new SystemElementsWalkerManager(true, true, false).ShowSelectedElementsSystem(uiApp, "System Element Walker");
        Assert.Equal(new[] { p1.Id, p2.Id }.OrderBy(i => i.Value), selection.GetElementIds().OrderBy(i => i.Value));
    }
}
