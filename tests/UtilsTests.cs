/*
 * Checks the shared utility layer against the Revit API types: unit conversions between internal
 * values and named or document units, parameter lookup from an instance to its type, connector
 * search by point, XML settings under the user's application data folder, selection helpers with
 * category and parameter filters, and the equality and space lookup of ElementInfoCS. Each test
 * builds its own Document. UI tests feed picks through the Selection's queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using JalmeNia.ElementExtentions;
using JalmeNia.ElementUtils;
using JalmeNia.ElementUtils.SelectionFilter;
using JalmeNia.MepUtils;
using JalmeNia.Revit.UnitUtilities;
using JalmeNia.Utilities.AppDomainUtils;
using Xunit;

public class UtilsTests
{
    static Category Cat(Document doc, BuiltInCategory c) => Category.GetCategory(doc, c);

    /// <summary>
    /// The radiator gets a downward In connector at the point and an Out connector 2 feet along X,
    /// so a pipe can start from a known connector.
    /// </summary>
    static FamilyInstance Radiator(Document doc, FamilySymbol type, XYZ point)
    {
        var fi = doc.Add(new FamilyInstance(type, point));
        fi.MEPModel.ConnectorManager.AddConnector(point, -XYZ.BasisZ, FlowDirectionType.In, Domain.DomainPiping, 0.03);
        fi.MEPModel.ConnectorManager.AddConnector(point + new XYZ(2, 0, 0), -XYZ.BasisZ, FlowDirectionType.Out, Domain.DomainPiping, 0.03);
        return fi;
    }

    [Fact]
    public void UnitsConvertExactlyBetweenInternalAndNamedUnits()
    {
        // Internal lengths are feet, so 1 internal unit is 0.3048 m and 304.8 mm. Internal flow is
        // cubic feet per second, 28.316846592 l/s. Temperature is kelvin, so 293.15 K is 20 °C.
        Assert.Equal(0.3048, 1.0.DUT_METERS_FromApi(), 12);
        Assert.Equal(1.0, 304.8.DUT_MILLIMETERS_ToApi(), 12);
        Assert.Equal(28.316846592, 1.0.DUT_LITERS_PER_SECOND_FromApi(), 9);
        Assert.Equal(1.0, 28.316846592.DUT_LITERS_PER_SECOND_ToApi(), 12);
        // Pressure and power carry foot factors too: 1 Pa is 0.3048 internal, and 1 internal power
        // unit is 0.09290304 W.
        Assert.Equal(0.3048, 1.0.DUT_PASCALS_ToApi(), 12);
        Assert.Equal(20.0, 293.15.DUT_CELSIUS_FromApi(), 12);
        Assert.Equal(293.15, 20.0.DUT_CELSIUS_ToApi(), 12);
        Assert.Equal(0.09290304, 1.0.DUT_WATTS_FromApi(), 12);
        Assert.Equal(1000.0, 28.316846592.DUT_KILOGRAMS_PER_CUBIC_METER_FromApi(), 9);
        Assert.Equal(0.3048, 1.0.DUT_METERS_PER_SECOND_FromApi(), 12);
    }

    [Fact]
    public void DisplayUnitFormsUseTheDocumentsAndTheParametersUnit()
    {
        var doc = new Document();
        var units = doc.GetUnits();
        units.SetFormatOptions(SpecTypeId.PipingPressure, new FormatOptions(UnitTypeId.Kilopascals));
        // With the document's piping pressure shown in kilopascals, 2000 Pa stored as 2000 ·
        // 0.3048 reads back as 2.
        Assert.Equal(2.0, (2000 * 0.3048).Document_Pressure_DUT_FromApi(doc), 9);

        var e = doc.Add(new FamilyInstance());
        var flow = e.AddParameter("Flow", StorageType.Double, 0.0, false, SpecTypeId.Flow, unitTypeId: UnitTypeId.CubicMetersPerHour);
        var length = e.AddParameter("Length", StorageType.Double, 0.0, false, SpecTypeId.Length);
        var factor = e.AddParameter("Factor", StorageType.Double, 0.0);
        // Flow is shown in m³/h, so 1 l/s reads 3.6 and 3.6 converts back to 1 l/s internally. The
        // Length spec takes millimetres, so 304.8 becomes 1 ft. Factor has no spec and passes
        // through unchanged.
        Assert.Equal(3.6, 1.0.Parameter_Dut_To_DUT_LITERS_PER_SECOND(flow), 9);
        Assert.Equal(1.0.DUT_LITERS_PER_SECOND_ToApi(), 3.6.Parameter_DUT_ToApi(flow), 12);
        Assert.Equal(1.0, 304.8.Parameter_DUT_ToApi(length), 12);
        Assert.Equal(0.5, 0.5.Parameter_DUT_ToApi(factor));
    }

    [Fact]
    public void GetParameterTakesTheInstanceParameterBeforeTheTypes()
    {
        var doc = new Document();
        var type = doc.Add(new FamilySymbol { Name = "600" });
        type.AddParameter("Flow", StorageType.Double, 1.0);
        type.AddParameter("Power", StorageType.Double, 5.0);
        type.AddParameter("Velocity", StorageType.Double, 7.0, builtInParameter: BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
        var fi = doc.Add(new FamilyInstance(type, XYZ.Zero));
        fi.AddParameter("Flow", StorageType.Double, 2.0);

        // The instance's own Flow 2.0 hides the type's 1.0. Power and Velocity exist only on the
        // type and are found through it, Velocity by its built-in parameter. An unknown name gives
        // null.
        Assert.Equal(2.0, fi.GetParameter("Flow").AsDouble());
        Assert.Equal(5.0, ParameterUtilsAc.GetParameter(fi, "Power").AsDouble());
        Assert.Equal(7.0, fi.GetParameter(BuiltInParameter.RBS_PIPE_VELOCITY_PARAM).AsDouble());
        Assert.Null(fi.GetParameter("Missing"));
        Assert.Equal(1.0, type.GetParameter("Flow").AsDouble());
    }

    [Fact]
    public void GetConnectorsAtPointFindsTheConnectorsAtThatPoint()
    {
        var doc = new Document();
        var radiator = Radiator(doc, doc.Add(new FamilySymbol()), new XYZ(0, 0, 1));
        var start = radiator.GetElementsMepConnectors()[0];
        var pipe = Pipe.Create(doc, ElementId.InvalidElementId, ElementId.InvalidElementId, start, new XYZ(0, 0, 0));

        // The point search has a tolerance: 0.0001 ft from the pipe's free end still finds that
        // end, while a point halfway along finds nothing.
        var end = Assert.Single(ConnectorUtils.GetConnectorsAtPoint(pipe, new XYZ(0, 0, 0.0001)));
        Assert.False(end.IsConnected);
        Assert.Empty(ConnectorUtils.GetConnectorsAtPoint(pipe, new XYZ(0, 0, 0.5)));
        // Searching a list returns the radiator's connector before the pipe's, following the list
        // order, at their shared point.
        var both = ConnectorUtils.GetConnectorsAtPoint(new List<Element> { radiator, pipe }, new XYZ(0, 0, 1));
        Assert.Equal(new[] { radiator.Id, pipe.Id }, both.Select(c => c.Owner.Id));
        Assert.Equal(pipe.Id, Assert.Single(start.GetConnectedElements()).Id);
    }

    [Fact]
    public void ApplicationDataRoundTripsXmlInTheProductsUserFolder()
    {
        // A unique sub-product name gives each run its own folder, which finally removes even when
        // an assertion fails.
        string subProduct = "Utils" + Guid.NewGuid().ToString("N");
        ConfigAppDomain.InitAppDomain("en", "JalmeNiaTests", subProduct, "", "Heating");
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalmeNiaTests", subProduct);
        try
        {
            Assert.Null(ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), "columns.xml"));
            ApplicationData.SerializeXml(new List<ParameterInfo> { ParameterInfo.GetMarkParameterInfo(), new ParameterInfo("Flow", true, "Q") }, "columns.xml");

            // FileExistsAction.None resolves the name inside the ApplicationData folder for the
            // product and sub-product passed to InitAppDomain.
            Assert.Equal(Path.Combine(folder, "columns.xml"), ApplicationData.GetFileName("columns.xml", ApplicationData.FileExistsAction.None));
            var read = (List<ParameterInfo>)ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), "columns.xml");
            Assert.Equal(new[] { "Mark", "Flow" }, read.Select(p => p.Name));
            // The type-parameter flag and the Q caption given to the second ParameterInfo survive
            // the XML round trip.
            Assert.True(read[1].IsTypeParameter);
            Assert.Equal("Q", read[1].Caption);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void GetElementsSelectedKeepsTheSelectedElementsOfTheCategories()
    {
        var app = new Application();
        var doc = new Document(app);
        var space = doc.Add(new Space { Category = Cat(doc, BuiltInCategory.OST_MEPSpaces) });
        var room = doc.Add(new Room { Category = Cat(doc, BuiltInCategory.OST_Rooms) });
        var pipe = doc.Add(new Pipe { Category = Cat(doc, BuiltInCategory.OST_PipeCurves) });
        doc.Add(new Space { Category = Cat(doc, BuiltInCategory.OST_MEPSpaces) });
        var uiApp = new UIApplication(app);
        uiApp.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { pipe.Id, room.Id, space.Id });

        // The pipe drops out because its category is not listed, and the unselected second space
        // never appears. With no categories, all three selected elements come back.
        var selected = SelectionUtils.GetElementsSelected(uiApp, new[] { BuiltInCategory.OST_Rooms, BuiltInCategory.OST_MEPSpaces });

        Assert.Equal(new Element[] { room, space }, selected);
        Assert.Equal(3, SelectionUtils.GetElementsSelected(uiApp).Count);
        SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);
        Assert.Empty(SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument));
    }

    [Fact]
    public void PickWithParameterCheckSkipsOtherElementsAndGivesNullOnCancel()
    {
        var app = new Application();
        var doc = new Document(app);
        var radiatorType = doc.Add(new FamilySymbol { Category = Cat(doc, BuiltInCategory.OST_MechanicalEquipment) });
        radiatorType.AddParameter(ParameterUtilsAc.GetClassificationDescription(), StorageType.String, "radiator");
        var otherType = doc.Add(new FamilySymbol { Category = Cat(doc, BuiltInCategory.OST_MechanicalEquipment) });
        var pump = doc.Add(new FamilyInstance(otherType, XYZ.Zero));
        var pipe = doc.Add(new Pipe { Category = Cat(doc, BuiltInCategory.OST_PipeCurves) });
        var radiator = doc.Add(new FamilyInstance(radiatorType, XYZ.Zero));
        var uiApp = new UIApplication(app);
        var picks = uiApp.ActiveUIDocument.Selection.Picks;
        foreach (var e in new Element[] { pipe, pump, radiator }) picks.Enqueue(e.Id);
        var filter = new ElementCategoryFilter(new[] { BuiltInCategory.OST_MechanicalEquipment }, true);

        // Picks are taken in queue order. The pipe and the pump are passed over. The radiator is
        // returned, although its type holds lower-case "radiator" and the check asks for
        // "Radiator".
        Assert.Same(radiator, SelectionUtils.PromptUserToSelectInModelWithParameterCheck(uiApp, ObjectType.Element, filter, "Pick", ParameterUtilsAc.GetClassificationDescription(), "Radiator"));
        // With only the pump queued, no pick matches, and the prompt gives null as it does on a
        // cancel.
        picks.Enqueue(pump.Id);
        Assert.Null(SelectionUtils.PromptUserToSelectInModelWithParameterCheck(uiApp, ObjectType.Element, filter, "Pick", ParameterUtilsAc.GetClassificationDescription(), "Radiator"));
    }

    [Fact]
    public void ElementInfoCSIsEqualForTheSameElementOfTheSameDocument()
    {
        var doc = new Document();
        var other = new Document();
        var a = doc.Add(new FamilyInstance());
        var b = doc.Add(new FamilyInstance());
        var sameIdElsewhere = other.Add(new FamilyInstance { Id = a.Id });

        // Equality ignores the second constructor argument, so both entries for a collapse into
        // one. An element with a's id in another document stays distinct.
        var set = new HashSet<ElementInfoCS> { new ElementInfoCS(a), new ElementInfoCS(a, true), new ElementInfoCS(b) };

        Assert.Equal(2, set.Count);
        Assert.Contains(new ElementInfoCS(a), set);
        Assert.DoesNotContain(new ElementInfoCS(sameIdElsewhere), set);
    }

    [Fact]
    public void ElementInfoCSFindsTheSpaceTheInstanceIsIn()
    {
        var doc = new Document();
        var space = doc.Add(new Space { Number = "101" });
        var fi = doc.Add(new FamilyInstance { SpaceId = space.Id });

        // With true, the info resolves the Space from the instance's SpaceId and reports its
        // Number. An instance in no space has a null number.
        Assert.Same(space, new ElementInfoCS(fi, true).Space);
        Assert.Equal("101", new ElementInfoCS(fi, true).SpaceNumber);
        Assert.Null(new ElementInfoCS(doc.Add(new FamilyInstance()), true).SpaceNumber);
    }
}
