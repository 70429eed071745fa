/*
 * Gathers every element reachable through the connectors of the selected elements and can drop the
 * end elements, select the result, show it, or do any combination of these.
 * ShowSelectedElementsSystem runs Walk once per selected element. Every walk shares found and
 * links, and a key in links marks an element as visited. So a start that an earlier walk already
 * reached is not walked again, and each element appears once. The number stored in links is how
 * many joins the walks counted for that element, and it decides which elements count as ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using JalmeNia.Revit.Extentions.Utilities;

namespace JalmeNia.Revit.Extentions.MEP.SystemElementsWalker
{
    /// <summary>
    /// Walks the system of the selected elements from connector to joined connector, staying on connectors of
    /// the same system, and lists the elements found or selects them. End elements are those joined to the
    /// rest of the system through one connector only (terminals such as radiators, caps).
    /// </summary>
    public class SystemElementsWalkerManager
    {
        private readonly bool _select;
        private readonly bool _withoutEnds;
        private readonly bool _show;

        /// <summary>
        /// Defaults: show the list, keep end elements, and leave the selection unchanged.
        /// </summary>
        public SystemElementsWalkerManager() : this(false, false, true)
        {
        }

        public SystemElementsWalkerManager(bool select, bool withoutEnds, bool show)
        {
            _select = select;
            _withoutEnds = withoutEnds;
            _show = show;
        }

        public void ShowSelectedElementsSystem(UIApplication uiApp, string caption)
        {
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            List<Element> selected = uiDoc.Selection.GetElementIds().Select(id => uiDoc.Document.GetElement(id)).Where(e => e != null).ToList();
            if (selected.Count == 0)
            {
                MessageBoxUtilities.ShowText(TranslationUtilities.GetText("messageSelectSystemElement", "Select an element of a system."), MessageBoxIcon.Information);
                return;
            }

            List<Element> found = new List<Element>();
            Dictionary<ElementId, int> links = new Dictionary<ElementId, int>();
            foreach (Element start in selected)
            {
                Walk(start, found, links);
            }
            // Without ends, only elements with more than one counted join remain. For example, a
            // pipe between two fittings has 2 and stays, a cap has 1 and is dropped, and an
            // element with no joins has 0 and is dropped.
            List<Element> elements = found.Where(e => !_withoutEnds || links[e.Id] > 1).ToList();

            if (_select)
            {
                uiDoc.Selection.SetElementIds(elements.Select(e => e.Id).ToList());
            }
            if (_show)
            {
                Show(elements, caption);
            }
        }

        /// <summary>
        /// Adds the elements of the start element's system to found, and to links the number of each one's
        /// connectors joined to other elements of the system.
        /// </summary>
        private static void Walk(Element start, List<Element> found, Dictionary<ElementId, int> links)
        {
            List<Connector> own = Connectors(start);
            // The walk follows only connectors in the system of the first connector of the start
            // element that has one.
            ElementId systemId = own.Select(c => c.MEPSystem?.Id).FirstOrDefault(id => id != null);
            Queue<Element> queue = new Queue<Element>();
            // A start that an earlier walk already reached is skipped, so its queue stays empty.
            if (!links.ContainsKey(start.Id))
            {
                links[start.Id] = 0;
                found.Add(start);
                queue.Enqueue(start);
            }
            while (queue.Count > 0)
            {
                Element element = queue.Dequeue();
                foreach (Connector connector in Connectors(element).Where(c => c.MEPSystem?.Id == systemId))
                {
                    foreach (Connector joined in connector.AllRefs)
                    {
                        Element other = joined.Owner;
                        // Skips joins to the element itself, logical connections, and connectors
                        // in another system.
                        if (other == null || other.Id == element.Id || joined.ConnectorType == ConnectorType.Logical || joined.MEPSystem?.Id != systemId)
                        {
                            continue;
                        }
                        // Every accepted join is counted, even to an element already found, so
                        // links holds all joins of the element, not only the ones that led to a
                        // new element.
                        links[element.Id]++;
                        if (!links.ContainsKey(other.Id))
                        {
                            links[other.Id] = 0;
                            found.Add(other);
                            queue.Enqueue(other);
                        }
                    }
                }
            }
        }

        private static List<Connector> Connectors(Element element)
        {
            // Family instances expose connectors through MEPModel and MEP curves (pipes, ducts)
            // through their own manager. Any other element gives an empty list, so it has no joins
            // and is never reached from another element.
            ConnectorManager manager = (element as FamilyInstance)?.MEPModel?.ConnectorManager ?? (element as MEPCurve)?.ConnectorManager;
            return manager == null ? new List<Connector>() : manager.Connectors.Cast<Connector>().ToList();
        }

        private static void Show(List<Element> elements, string caption)
        {
            using (Form form = new Form { Text = caption, Width = 420, Height = 400, StartPosition = FormStartPosition.CenterScreen, MinimizeBox = false })
            {
                ListBox list = new ListBox { Dock = DockStyle.Fill };
                foreach (Element e in elements)
                {
                    // Each line reads "Category: Name [Id]"; an element without a category has no
                    // prefix.
                    list.Items.Add((e.Category != null ? e.Category.Name + ": " : "") + e.Name + " [" + e.Id + "]");
                }
                Button ok = new Button { Text = TranslationUtilities.GetText("globalCaptionOK", "OK"), Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.ShowDialog();
            }
        }
    }
}
