/*
 * Tests the add-in's shared pieces through their public calls, using the stub Revit UI classes.
 * Localization looks strings up by key: an unknown key gives the given fallback, or else the key
 * itself. It also fills arguments into a string and sets the text of controls and menu items whose
 * names are keys. MenuCreator turns a Panel model of drop-downs, commands and separators into
 * ribbon items under an existing tab. CurrentPackage and CurrentComponent expose ids, versions and
 * parameters from settings, with ProgramData located in the folder of the loaded assembly.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;
using Ac.Revit.Menu;
using Autodesk.Revit.UI;
using JalmeNia.Revit.RHeating;
using Xunit;
using Panel = Ac.Revit.Menu.Panel;

public class AcTests
{
    [Fact]
    public void GetStringReadsTheAddInStrings()
    {
        Assert.Equal("Select at least one room or space.", Localization.GetString("messageNoRoomsSelected"));
        Assert.Equal("Number of elements: ", Localization.GetString("labelNumberOfElements"));
        Assert.Equal("Create/Modify", Localization.GetString("labelCreateModify", "fallback"));
        Assert.Equal("fallback", Localization.GetString("noSuchKey", "fallback"));
        Assert.Equal("noSuchKey", Localization.GetString("noSuchKey"));
        // With xunit's assembly the key is looked up there instead; it is not found, so the
        // fallback comes back.
        Assert.Equal("fallback", Localization.GetString(typeof(FactAttribute).Assembly, "commandHelp", "fallback"));
    }

    [Fact]
    public void GetStringFillsTheArguments()
    {
        // The one argument fills the string's placeholder, so "3" opens the sentence.
        Assert.Equal("3 radiators were updated. Keep the changes?", Localization.GetString("messageRadiatorsUpdated", new[] { "3" }));
    }

    [Fact]
    public void SetControlsTextGivesKeyedControlsAndMenuItemsTheirText()
    {
        using (var form = new Form { Name = "TestForm", Text = "Title" })
        {
            var inner = new System.Windows.Forms.Panel();
            inner.Controls.Add(new Button { Name = "buttonOK", Text = "x" });
            inner.Controls.Add(new Label { Name = "labelNotAKey", Text = "designer text" });
            var menu = new MenuStrip();
            var file = new ToolStripMenuItem { Name = "menuItemFile", Text = "x" };
            file.DropDownItems.Add(new ToolStripMenuItem { Name = "menuItemOpen", Text = "x" });
            menu.Items.Add(file);
            form.Controls.Add(inner);
            form.Controls.Add(menu);

            Localization.SetControlsText(form);

            // The form keeps its own text, and the label whose name has no string keeps its
            // designer text.
            Assert.Equal("Title", form.Text);
            // The button sits inside a nested panel, so it is only reached if SetControlsText
            // walks child controls and not just the form's direct children.
            Assert.Equal("OK", inner.Controls["buttonOK"].Text);
            Assert.Equal("designer text", inner.Controls["labelNotAKey"].Text);
            // Menu strip items and their drop-down items are reached too, at both levels.
            Assert.Equal("File", file.Text);
            Assert.Equal("Open...", file.DropDownItems[0].Text);
        }
    }

    [Fact]
    public void MenuCreatorPutsThePullDownOntoTheRibbon()
    {
        var application = new UIControlledApplication();
        application.CreateRibbonTab("Tab");  // made earlier by another add-in
        var panel = new Panel("panelId", "Panel");
        var dropDown = new DropDownButton("dropId", "Drop");
        dropDown.Items.Add(new Command("a", "A", "a.dll", "N.A", null));
        dropDown.Items.Add(new Separator());
        dropDown.Items.Add(new Command("b", "B", "b.dll", "N.B", null));
        panel.Items.Add(dropDown);

        MenuCreator.Create(application, panel, "Tab");

        RibbonPanel ribbonPanel = Assert.Single(application.GetRibbonPanels("Tab"));
        Assert.Equal("Panel", ribbonPanel.Name);
        var pulldown = Assert.IsType<PulldownButton>(Assert.Single(ribbonPanel.GetItems()));
        // CreatedButton keeps the ribbon item that was made, so callers can reach it later.
        Assert.Same(pulldown, dropDown.CreatedButton);
        Assert.Equal(new[] { "dropId", "Drop" }, new[] { pulldown.Name, pulldown.ItemText });
        // The separator keeps its place as null between A and B. Each command's text, assembly and
        // class name come through unchanged.
        Assert.Equal(new[] { "A a.dll N.A", null, "B b.dll N.B" },
            pulldown.GetItemsWithSeparators().Select(b => b == null ? null : b.ItemText + " " + b.AssemblyName + " " + b.ClassName));
    }

    [Fact]
    public void CurrentPackageAndComponentReadTheSettingsFile()
    {
        // CodeBase is a file URI, and LocalPath turns it into a path, whose folder is the one the
        // assembly was loaded from.
        string folder = Path.GetDirectoryName(new System.Uri(typeof(CurrentPackage).Assembly.CodeBase).LocalPath);

        Assert.Equal("JalmeNia.Heating", CurrentPackage.Package.Definition.Id);
        Assert.Equal("JalmeNia", CurrentPackage.Package.Parameters.GetValue("RibbonTabName"));
        Assert.Equal(new[] { 1, 0, 0 }, new[] { CurrentPackage.Package.Definition.VersionMajor, CurrentPackage.Package.VersionMinor, CurrentPackage.Package.VersionBuild });
        Assert.Equal("JalmeNia.Revit.RHeating", CurrentComponent.Component.Definition.Id);
        Assert.Equal("Heating", CurrentComponent.Component.DisplayName);
        Assert.Equal("RHeating", CurrentComponent.Component.Parameters.GetValue("AppShortName"));
        // A parameter missing from the settings gives null, not an exception.
        Assert.Null(CurrentComponent.Component.Parameters.GetValue("UpdateUrl"));
        Assert.Equal(Path.Combine(folder, "ProgramData"), CurrentComponent.ProgramDataFolder);
        Assert.Equal(Path.Combine(folder, "ProgramData"), CurrentComponent.InstalledComponent.LibraryLocation);
    }
}
