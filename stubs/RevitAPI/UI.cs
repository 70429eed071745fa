// Stand-in for Autodesk Revit's API (RevitAPIUI.dll and attributes): UI application/document, selection with
// the host's queued picks, the ribbon that the add-in builds (kept so the host can list it), command attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1, ReadOnly = 2 }
    public enum RegenerationOption { Manual = 1 }
    public enum JournalingMode { UsingCommandData = 0, NoCommandData = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { Mode = mode; }
        public JournalingMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    /// <summary>Thrown by a pick prompt that the user cancels (Esc).</summary>
    public partial class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException() : base("The user aborted the pick operation.") { }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
    public enum ContextualHelpType { None = 0, Url = 1, ContextId = 2, ChmFile = 3 }

    public partial interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public partial interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public partial class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; set; }
    }

    public partial class UIApplication
    {
        UIDocument active;
        public UIApplication(Application application) { Application = application; }
        public Application Application { get; }

        /// <summary>The activated document, else the first project document that is open (not a family, not linked).</summary>
        public UIDocument ActiveUIDocument
        {
            get
            {
                if (active == null || !Application.Documents.Contains(active.Document))
                {
                    var d = Application.Documents.Cast<Document>().FirstOrDefault(x => !x.IsFamilyDocument && !x.IsLinked);
                    active = d == null ? null : new UIDocument(d);
                }
                return active;
            }
        }
    }

    public partial class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public Selection.Selection Selection => Document.selection ?? (Document.selection = new Selection.Selection(Document));
        /// <summary>Stand-in: the element types posted for placement, in order.</summary>
        public IList<ElementType> PostedPlacements => Document.postedPlacements;

        public void PostRequestForElementTypePlacement(ElementType elementType) => Document.postedPlacements.Add(elementType);
        /// <summary>
        /// Does nothing here; Revit redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }
    }

    public partial class ContextualHelp
    {
        /// <summary>
        /// The help type and path are dropped here, so nothing is attached for F1 as it would be in
        /// Revit.
        /// </summary>
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { }
    }

    public abstract partial class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract partial class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name) { Text = text; }
        public string Text { get; set; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
    }

    public partial class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName; ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public partial class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
    }

    public abstract partial class RibbonItem
    {
        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
        }
        public string Name { get; }
        public string ItemText { get; set; }
        /// <summary>
        /// Ignores its argument here; Revit attaches the help that F1 opens over the item.
        /// </summary>
        public void SetContextualHelp(ContextualHelp contextualHelp) { }
    }

    public abstract partial class RibbonButton : RibbonItem
    {
        internal RibbonButton(ButtonData data) : base(data) { ItemText = data.Text; Image = data.Image; LargeImage = data.LargeImage; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
    }

    public partial class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data)
        {
            AssemblyName = data.AssemblyName; ClassName = data.ClassName;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public partial class PulldownButton : RibbonButton
    {
        readonly List<PushButton> entries = new List<PushButton>();  // null marks a separator
        internal PulldownButton(PulldownButtonData data) : base(data) { }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            var b = new PushButton(buttonData);
            entries.Add(b);
            return b;
        }
        public void AddSeparator() => entries.Add(null);
        public IList<PushButton> GetItems() => entries.Where(b => b != null).ToList();
        /// <summary>Stand-in: the push buttons in order, with null for each separator.</summary>
        public IList<PushButton> GetItemsWithSeparators() => entries.ToList();
    }

    public partial class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; Title = name; }
        public string Name { get; set; }
        public string Title { get; set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Only push and pulldown button data are accepted here, and any other item data
            // throws. Revit's AddItem also takes split buttons, radio button groups, combo boxes
            // and text boxes.
            RibbonItem item = itemData is PushButtonData p ? new PushButton(p)
                : itemData is PulldownButtonData d ? (RibbonItem)new PulldownButton(d)
                : throw new ArgumentException("Unsupported ribbon item data.");
            items.Add(item);
            return item;
        }
        public IList<RibbonItem> GetItems() => items.ToList();
    }

    /// <summary>Keeps the tabs and panels that the add-in creates, so the host can list them.</summary>
    public partial class UIControlledApplication
    {
        public const string AddInsTab = "Add-Ins";
        readonly List<string> tabs = new List<string> { AddInsTab };
        readonly Dictionary<string, List<RibbonPanel>> panels = new Dictionary<string, List<RibbonPanel>> { [AddInsTab] = new List<RibbonPanel>() };

        public UIControlledApplication() : this(new ControlledApplication()) { }
        public UIControlledApplication(ControlledApplication controlledApplication) { ControlledApplication = controlledApplication; }
        public ControlledApplication ControlledApplication { get; }
        /// <summary>Stand-in: the ribbon tabs, Add-Ins first, then those created in order.</summary>
        public IList<string> Tabs => tabs.ToList();

        public void CreateRibbonTab(string tabName)
        {
            if (tabs.Contains(tabName)) throw new ArgumentException("Tab " + tabName + " already exists.");
            tabs.Add(tabName); panels[tabName] = new List<RibbonPanel>();
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var list = Panels(tabName);
            if (list.Any(p => p.Name == panelName)) throw new ArgumentException("Panel " + panelName + " already exists in tab " + tabName + ".");
            var panel = new RibbonPanel(panelName);
            list.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => Panels(tabName).ToList();

        List<RibbonPanel> Panels(string tabName) =>
            panels.TryGetValue(tabName ?? "", out var l) ? l : throw new ArgumentException("Tab " + tabName + " does not exist.");
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing = 0, Element = 1, PointOnElement = 2, Edge = 3, Face = 4, LinkedElement = 5, Subelement = 6 }

    public partial interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>The selected ids, and picks that answer from <see cref="Picks"/> (queued by the host); an empty queue is Esc.</summary>
    public partial class Selection
    {
        readonly Document doc;
        List<ElementId> ids = new List<ElementId>();
        internal Selection(Document document) { doc = document; }

        /// <summary>Stand-in: the elements the "user" will pick, in order.</summary>
        public Queue<ElementId> Picks { get; } = new Queue<ElementId>();

        public ICollection<ElementId> GetElementIds() => ids.ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) => ids = elementIds.ToList();

        /// <summary>
        /// The object type and status prompt are ignored here, and no prompt is shown. Revit shows
        /// the prompt in the status bar and waits for the user to pick.
        /// </summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var r = Next(selectionFilter);
            return r ?? throw new Exceptions.OperationCanceledException();
        }

        // The next queued pick that the filter allows (the user cannot pick the others).
        Reference Next(ISelectionFilter filter)
        {
            while (Picks.Count > 0)
            {
                var e = doc.GetElement(Picks.Dequeue());
                if (e != null && (filter == null || filter.AllowElement(e))) return new Reference(e);
            }
            return null;
        }
    }
}
