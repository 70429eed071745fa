/*
 * Builds a three-level tree of category, family and type nodes from the element types that
 * CategoryBrowserController finds. One of the Initialize overloads must run before the form is
 * shown, because FillTree needs uiApp, controller and categoryIds. Each node carries a
 * TreeNodeTagInfo with its ids. Finish reads the selected node's tag to set SelectedElementId and
 * exitCode and to close the dialog. hiddenFamilies, edited through a checklist subform, removes
 * families from the tree, and FillTree rebuilds the tree after each edit. Results are reset each
 * time the form becomes visible, so one instance can be shown repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.Mui;
using JalmeNia.Revit.Extentions.Common.Controls;

namespace JalmeNia.Revit.Extentions.Forms
{
    /// <summary>
    /// Tree of the families and types of some categories loaded in the project. OK returns the
    /// selected type (SelectedElementId); with EnableDragDropWithSymbolPlace dragging a type ends
    /// the dialog with exitCode "DragDrop" and the type in selectedFamilySymbolForDrag, for the
    /// caller to place. "Edit family set" chooses the families the tree shows.
    /// </summary>
    public class CategoryBrowserForm : Form
    {
        public RadioButton radioButtonMaleConnection;
        public RadioButton radioButtonFemaleConnection;
        /// <summary>
        /// OK needs a type (not a family or category) selected.
        /// </summary>
        public bool oneSelected;
        /// <summary>
        /// "DragDrop", "OK" or "Close" after the dialog; null when closed otherwise.
        /// </summary>
        public string exitCode;
        public ElementType selectedFamilySymbolForDrag;
        private readonly TreeView treeView;
        private readonly CheckBox checkBoxKeepOldDimensions;
        private readonly Button buttonEditFamilySet, buttonOk, buttonClose;
        /// <summary>
        /// Family names, as FamilyName returns them, that the tree leaves out. The set lives as
        /// long as the form, so it persists across refills and showings.
        /// </summary>
        private readonly HashSet<string> hiddenFamilies = new HashSet<string>();
        private UIApplication uiApp;
        private List<ElementId> categoryIds = new List<ElementId>();
        private CategoryBrowserController controller;
        /// <summary>
        /// Type whose node FillTree selects when it builds the tree; null selects nothing.
        /// </summary>
        private ElementId preselectedTypeId;

        public CategoryBrowserForm()
        {
            Name = "CategoryBrowserForm";
            Size = new System.Drawing.Size(420, 560);
            StartPosition = FormStartPosition.CenterScreen;
            ShowIcon = false;
            treeView = new TreeView { Dock = DockStyle.Fill, Name = "treeView", HideSelection = false };
            // With oneSelected false, OK stays enabled for any node. With it true, only a node
            // whose tag has a TypeId (a type node) enables OK.
            treeView.AfterSelect += (s, e) => buttonOk.Enabled = !oneSelected || SelectedTag()?.TypeId != null;
            treeView.ItemDrag += treeView_ItemDrag;
            radioButtonMaleConnection = new RadioButton { Name = "radioButtonMaleConnection", Text = Localization.GetString("radioButtonMaleConnection", "Male connection"), AutoSize = true, Checked = true, Visible = false };
            radioButtonFemaleConnection = new RadioButton { Name = "radioButtonFemaleConnection", Text = Localization.GetString("radioButtonFemaleConnection", "Female connection"), AutoSize = true, Visible = false };
            checkBoxKeepOldDimensions = new CheckBox { Name = "checkBoxKeepOldDimensions", Text = Localization.GetString("checkBoxKeepOldDimensions", "Keep old dimensions"), AutoSize = true };
            buttonEditFamilySet = NewButton("buttonEditFamilySet", "Edit Family Set...", buttonEditFamilySet_Click);
            buttonEditFamilySet.Visible = false;
            buttonOk = NewButton("buttonOk", "OK", (s, e) => Finish(DialogResult.OK, "OK"));
            buttonClose = NewButton("buttonClose", "Close", (s, e) => Finish(DialogResult.Cancel, "Close"));

            var options = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            options.Controls.AddRange(new Control[] { radioButtonMaleConnection, radioButtonFemaleConnection, checkBoxKeepOldDimensions });
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { buttonClose, buttonOk, buttonEditFamilySet });
            Controls.Add(treeView);
            Controls.Add(options);
            Controls.Add(buttons);
        }

        public bool EnableDragDropWithSymbolPlace { get; set; }
        public ElementId SelectedElementId { get; private set; }

        /// <summary>
        /// Adds to filtered (made when null) the ids of those categories, less the excluded ones,
        /// that have types loaded in the document.
        /// </summary>
        public static void FillCategories(Document document, ref HashSet<ElementId> filtered, HashSet<BuiltInCategory> categories, HashSet<ElementId> excluded)
        {
            // filtered is passed by ref so that a new set created here reaches the caller. Ids
            // already in the set stay there.
            if (filtered == null)
                filtered = new HashSet<ElementId>();
            var controller = new CategoryBrowserController();
            foreach (var category in categories)
            {
                var id = new ElementId(category);
                // A category is skipped when it is excluded or has no element types in the
                // document.
                if ((excluded == null || !excluded.Contains(id)) && controller.GetTypes(document, id).Any())
                    filtered.Add(id);
            }
        }

        public void Initialize(UIApplication uiApp, HashSet<ElementId> categoryIds)
        {
            Initialize(uiApp, categoryIds, null, new CategoryBrowserController());
        }

        /// <summary>
        /// One category; the given type (if any) is selected, else the first of the given family.
        /// </summary>
        public void Initialize(UIApplication uiApp, ElementId categoryId, ElementId familyId, ElementId typeId, CategoryBrowserController controller)
        {
            // An explicit typeId wins. Otherwise the family's first symbol id is used; a family
            // with no symbols, or an id that is not a Family, leaves nothing preselected.
            preselectedTypeId = typeId ?? (familyId == null ? null : (uiApp.ActiveUIDocument.Document.GetElement(familyId) as Family)?.GetFamilySymbolIds().FirstOrDefault());
            Initialize(uiApp, new[] { categoryId }, preselectedTypeId, controller ?? new CategoryBrowserController());
        }

        private void Initialize(UIApplication uiApp, IEnumerable<ElementId> categoryIds, ElementId typeId, CategoryBrowserController controller)
        {
            this.uiApp = uiApp;
            this.categoryIds = categoryIds.ToList();
            this.controller = controller;
            preselectedTypeId = typeId;
            FillTree();
        }

        public void ShowKeepOldDimensionsCheckBox(bool visible) => checkBoxKeepOldDimensions.Visible = visible;
        public void buttonEditFamilySetVisible(bool visible) => buttonEditFamilySet.Visible = visible;
        public void buttonCloseVisible(bool visible) => buttonClose.Visible = visible;
        public void buttonOkVisible(bool visible) => buttonOk.Visible = visible;
        public void SetFormCaption(string caption) => Text = caption;

        /// <summary>
        /// Clears the previous showing's results and recomputes the OK state, because the tree
        /// selection can survive from the last time the form was shown.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                exitCode = null;
                selectedFamilySymbolForDrag = null;
                SelectedElementId = null;
                buttonOk.Enabled = !oneSelected || SelectedTag()?.TypeId != null;
            }
            base.OnVisibleChanged(e);
        }

        private Document Document => uiApp.ActiveUIDocument.Document;

        private TreeNodeTagInfo SelectedTag() => treeView.SelectedNode?.Tag as TreeNodeTagInfo;

        private static string FamilyName(ElementType type) => type.FamilyName ?? "";

        /// <summary>
        /// BeginUpdate/EndUpdate suppress repainting while the tree is rebuilt. Clear makes each
        /// call replace the tree, which a refill after the family set changes relies on.
        /// </summary>
        private void FillTree()
        {
            treeView.BeginUpdate();
            treeView.Nodes.Clear();
            foreach (var categoryId in categoryIds)
            {
                var types = controller.GetTypes(Document, categoryId).Where(t => !hiddenFamilies.Contains(FamilyName(t))).ToList();
                // A category with no types left after hiding families gets no node at all.
                if (types.Count == 0)
                    continue;
                // If the category cannot be resolved, its id text is used as the label.
                string categoryName = Category.GetCategory(Document, categoryId)?.Name ?? categoryId.ToString();
                var categoryNode = treeView.Nodes.Add(categoryName);
                categoryNode.Tag = new TreeNodeTagInfo(categoryId, null, null);
                // Types are grouped under their family name, and families are sorted by that name.
                // Types with no family name form the "" group, which is labelled with the category
                // name.
                foreach (var family in types.GroupBy(FamilyName).OrderBy(g => g.Key))
                {
                    // The family id comes from the group's first type, and only when that type is
                    // a FamilySymbol. Other types leave it null, so their tags carry only category
                    // and type ids.
                    var familyId = (family.First() as FamilySymbol)?.Family?.Id;
                    var familyNode = categoryNode.Nodes.Add(family.Key == "" ? categoryName : family.Key);
                    familyNode.Tag = new TreeNodeTagInfo(categoryId, familyId, null, null);
                    foreach (var type in family.OrderBy(t => t.Name))
                    {
                        var typeNode = familyNode.Nodes.Add(type.Name);
                        typeNode.Tag = new TreeNodeTagInfo(categoryId, familyId, type.Id, null) { NoImage = true };
                        if (type.Id == preselectedTypeId)
                            treeView.SelectedNode = typeNode;
                    }
                }
                // Only a single-category tree is opened fully; with several categories, every
                // category node starts collapsed.
                if (categoryIds.Count == 1)
                    categoryNode.ExpandAll();
            }
            treeView.EndUpdate();
        }

        private void treeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Drags end the dialog only when drag-and-drop placement is enabled and the dragged
            // node is a type node; anything else is ignored.
            var tag = (e.Item as TreeNode)?.Tag as TreeNodeTagInfo;
            if (!EnableDragDropWithSymbolPlace || tag?.TypeId == null)
                return;
            selectedFamilySymbolForDrag = Document.GetElement(tag.TypeId) as ElementType;
            // Finish takes SelectedElementId from the selected node, which may differ from the
            // dragged node. The dragged type is held only in selectedFamilySymbolForDrag.
            Finish(DialogResult.OK, "DragDrop");
        }

        private void Finish(DialogResult result, string code)
        {
            var tag = SelectedTag();
            // The most specific id wins: type, then family, then category. For example, a family
            // node whose family id is null yields its category id. With no selection the result is
            // null.
            SelectedElementId = tag == null ? null : tag.TypeId ?? tag.FamilyId ?? tag.CategoryId;
            exitCode = code;
            // Setting DialogResult closes a form shown modally, returning result to the caller of
            // ShowDialog.
            DialogResult = result;
        }

        /// <summary>
        /// Lets the user tick the families the tree shows.
        /// </summary>
        private void buttonEditFamilySet_Click(object sender, EventArgs e)
        {
            // Names come from every type of the categories, hidden or not, so a family can be
            // ticked back in. Ticked means shown.
            var names = categoryIds.SelectMany(id => controller.GetTypes(Document, id)).Select(FamilyName).Distinct().OrderBy(n => n).ToList();
            var list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
            foreach (var name in names)
                list.Items.Add(name, !hiddenFamilies.Contains(name));
            var form = new Form { Text = buttonEditFamilySet.Text.TrimEnd('.'), Size = new System.Drawing.Size(320, 400), StartPosition = FormStartPosition.CenterParent, ShowIcon = false };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            form.Controls.Add(list);
            form.Controls.Add(ok);
            form.AcceptButton = ok;
            if (form.ShowDialog(this) != DialogResult.OK)
                return;
            // The set is rebuilt from the unticked names only after OK; closing the subform any
            // other way leaves the hidden families unchanged.
            hiddenFamilies.Clear();
            for (int i = 0; i < list.Items.Count; i++)
                if (!list.GetItemChecked(i))
                    hiddenFamilies.Add((string)list.Items[i]);
            FillTree();
        }

        private static Button NewButton(string name, string text, EventHandler click)
        {
            // The caption comes from Localization under the control's name, with text as the
            // default. MinimumSize keeps auto-sized buttons at least 80 pixels wide.
            var button = new Button { Name = name, Text = Localization.GetString(name, text), AutoSize = true, MinimumSize = new System.Drawing.Size(80, 0) };
            button.Click += click;
            return button;
        }
    }
}
