/*
 * Checks that the add-in's ribbon and its dockable-app menu offer the expected commands in the
 * expected order, and that Revit could create each one. The shared Ribbon table drives the ribbon
 * test. AssertRunnable then loads the assembly that each ribbon or menu entry names, finds the
 * class and instantiates it as an IExternalCommand.
 */
using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using JalmeNia.Revit.RHeating.Applications;
using JalmeNia.Revit.RHeating.Menu;
using Xunit;

public class AddInTests
{
    // Each menu entry: the command class it runs and its label.
    static readonly (string command, string label)[] Ribbon =
    {
        ("CommandCreateSharedParameters", "Create Shared Parameters"), ("CommandFamilyData", "Edit Radiator Data"),
        ("cInsertElements", "Insert Radiators"), ("CommandModifyElements", "Modify Radiators"),
        ("CommandModifyConnectors", "Modify Radiator Connectors"), ("CommandAddPipes2BottomConnectors", "Add Pipes to Radiator Connectors"),
        ("CommandBalanceSystem", "Balance System"), ("CommandDeleteBalanceData", "Delete Balance Data"),
        ("CommandRefreshRadiators", "Refresh Radiator Parameters"), ("cUpdateRadiatorsAll", "Update Radiators in All Rooms"),
        ("cUpdateRadiators", "Update Radiators in Selected Rooms"), ("CommandShowSystemElements", "Show System Elements"),
        ("CommandProjectFamilyBrowser", "Project Family Browser"), ("EHelpWeb", "Help"), ("About", "About"),
    };

    // Revit makes the command named by a menu entry from the assembly the entry names.
    static void AssertRunnable(string assemblyPath, string className)
    {
        // GetType returns null for a class the assembly lacks, so the next assertion reports the
        // class name before CreateInstance can fail on a null type.
        Type type = Assembly.LoadFrom(assemblyPath).GetType(className);
        Assert.True(type != null, className);
        // CreateInstance needs a public parameterless constructor on the command class.
        Assert.IsAssignableFrom<IExternalCommand>(Activator.CreateInstance(type));
    }

    [Fact]
    public void OnStartupBuildsTheRibbonWithEveryMenuEntry()
    {
        // The product is set to MEP before startup; the test then expects one Heating panel on the
        // add-in's tab, holding a single pulldown.
        var application = new UIControlledApplication(new ControlledApplication { Product = ProductType.MEP });

        Assert.Equal(Result.Succeeded, new StartUp().OnStartup(application));

        RibbonPanel panel = Assert.Single(application.GetRibbonPanels("JalmeNia"));
        Assert.Equal("Heating", panel.Name);
        var pulldown = Assert.IsType<PulldownButton>(Assert.Single(panel.GetItems()));
        var buttons = pulldown.GetItems();
        // Entries are compared in table order, so reordering the menu fails here; the table's
        // short names are prefixed with the Commands namespace.
        Assert.Equal(Ribbon.Select(e => "JalmeNia.Revit.RHeating.Commands." + e.command), buttons.Select(b => b.ClassName));
        Assert.Equal(Ribbon.Select(e => e.label), buttons.Select(b => b.ItemText));
        foreach (PushButton button in buttons)
            AssertRunnable(button.AssemblyName, button.ClassName);
    }

    [Fact]
    public void DocableAppLauncherGivesItsMenuGroups()
    {
        var menu = new DocableAppLauncher().CreateDocableAplicationMenus(new UIApplication(new Application()));

        // Each group is flattened to its caption and the short class names after the last dot, so
        // order within and across groups is checked in one comparison. Note that the Insert/Modify
        // group lists both room updates before CommandRefreshRadiators, unlike the ribbon.
        var groups = menu.MenuGroups.Select(g => g.Definition.Text + ": " + string.Join(", ", g.MenuItems.Select(i => i.ClassName.Split('.').Last())));
        Assert.Equal(new[]
        {
            "Create/Modify: CommandCreateSharedParameters",
            "Insert/Modify Radiators: CommandFamilyData, cInsertElements, CommandModifyElements, CommandModifyConnectors, CommandAddPipes2BottomConnectors, cUpdateRadiatorsAll, cUpdateRadiators, CommandRefreshRadiators",
            "Balance System: CommandBalanceSystem, CommandDeleteBalanceData, CommandShowSystemElements",
            "Project Family Browser: CommandProjectFamilyBrowser",
            "Help: EHelpWeb, About",
        }, groups);
        // Menu items give an assembly path instead of a button's assembly name, and both feed the
        // same load-and-create check.
        foreach (var item in menu.MenuGroups.SelectMany(g => g.MenuItems))
            AssertRunnable(item.AssemblyPath, item.ClassName);
    }
}
