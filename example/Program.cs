// The host's part: plays Revit for the add-in on a model file, through the Revit stand-in (stubs/RevitAPI).
// Usage: RHeatingHost <model file> <output model file> [command class ...]
using System;
using System.Linq;
using Ac.AppApi.Controllers.Interfaces;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalmeNia.Revit.RHeating.Applications;

/// <summary>
/// Runs the add-in's commands on a model file and prints what it builds. It shows the ribbon, the
/// docked menus and each command's result, then saves the model to the output path.
/// </summary>
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        // Both the input and output model paths are required; a missing one prints usage and exits
        // with code 2.
        if (args.Length < 2)
        {
            Console.WriteLine("Usage: RHeatingHost <model file> <output model file> [command class ...]");
            return 2;
        }
        var application = new Application();
        Document document = application.OpenDocumentFile(args[0]);

        // Revit loads the add-in: OnStartup builds its ribbon.
        var controlled = new UIControlledApplication(new ControlledApplication(application) { Product = ProductType.MEP });
        // Prints the Result that OnStartup returns; the ribbon it built is listed next.
        Console.WriteLine("OnStartup: " + new StartUp().OnStartup(controlled));
        PrintRibbon(controlled);

        var uiApplication = new UIApplication(application);
        // The maker's docked-menu host loads the add-in's docked menu creators as well.
        PrintDocableMenus(uiApplication);
        foreach (string name in args.Skip(2))
        {
            // A short name is first looked up in the add-in's Commands namespace, then taken as a
            // full type name, so both "Foo" and "Other.Namespace.Foo" work.
            Type type = typeof(StartUp).Assembly.GetType("JalmeNia.Revit.RHeating.Commands." + name) ?? typeof(StartUp).Assembly.GetType(name);
            // Activator.CreateInstance needs a parameterless constructor; a type that is not an
            // IExternalCommand is reported and skipped.
            if (!(type != null && Activator.CreateInstance(type) is IExternalCommand command))
            {
                Console.WriteLine(name + ": no such command");
                continue;
            }
            // As Revit: a command's changes are one undo step, abandoned when it does not succeed,
            // and a transaction it leaves open is rolled back.
            var group = new TransactionGroup(document, name);
            group.Start();
            // The command may set this through ref to explain its result.
            string message = "";
            Result result;
            try
            {
                result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            }
            catch (Exception ex)
            {
                // A thrown exception counts as Failed and is reported as its type name and
                // message, e.g. "InvalidOperationException: ...".
                result = Result.Failed;
                message = ex.GetType().Name + ": " + ex.Message;
            }
            // This closes any transaction the command left open before the group itself is
            // assimilated or rolled back.
            document.OpenTransaction?.RollBack();
            // Cancelled and Failed both discard the command's changes.
            if (result == Result.Succeeded) group.Assimilate(); else group.RollBack();
            Console.WriteLine(name + ": " + result + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));
        }

        // The model is saved after all commands, whatever their results, and the exit code is 0
        // either way.
        document.SaveAs(args[1]);
        Console.WriteLine("Model written to " + args[1]);
        return 0;
    }

    static void PrintRibbon(UIControlledApplication application)
    {
        foreach (string tab in application.Tabs)
        {
            foreach (RibbonPanel panel in application.GetRibbonPanels(tab))
            {
                Console.WriteLine("Tab \"" + tab + "\", panel \"" + panel.Title + "\"");
                foreach (RibbonItem item in panel.GetItems())
                {
                    Console.WriteLine("  [" + item.ItemText + "]");
                    // Only pulldown buttons have sub-items. Other items get an empty array, and
                    // null entries are separators, printed as "---".
                    foreach (PushButton button in (item as PulldownButton)?.GetItemsWithSeparators() ?? new PushButton[0])
                    {
                        Console.WriteLine(button == null ? "    ---" : "    " + button.ItemText + "  (" + button.ClassName + ")");
                    }
                }
            }
        }
    }

    static void PrintDocableMenus(UIApplication uiApplication)
    {
        // Interfaces are abstract, so this keeps only concrete exported classes that implement
        // IDocableMenuCreator.
        foreach (Type type in typeof(StartUp).Assembly.GetExportedTypes().Where(t => !t.IsAbstract && typeof(IDocableMenuCreator).IsAssignableFrom(t)))
        {
            Console.WriteLine("Docked menu \"" + type.FullName + "\"");
            foreach (var group in ((IDocableMenuCreator)Activator.CreateInstance(type)).CreateDocableAplicationMenus(uiApplication).MenuGroups)
            {
                Console.WriteLine("  [" + group.Definition.Text + "]");
                foreach (var item in group.MenuItems)
                {
                    Console.WriteLine("    " + item.Text + "  (" + item.ClassName + ")");
                }
            }
        }
    }
}
