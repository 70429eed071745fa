using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;
using JalmeNia.ElementExtentions;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Chooses and orders the parameters (grid columns) to show: the available ones on the left
    /// (all, or only those common to every element), the chosen ones on the right.
    /// </summary>
    public class SelectElementsForm : Form
    {
        private readonly Dictionary<string, ParameterInfo> all;
        private readonly Dictionary<string, ParameterInfo> common;
        private readonly ListBox listBoxAvailable = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended, Sorted = true, Name = "listBoxAvailable" };
        private readonly ListBox listBoxSelected = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended, Name = "listBoxSelected" };
        private readonly CheckBox checkBoxCommon = new CheckBox { AutoSize = true, Name = "checkBoxCommon" };

        public SelectElementsForm(Dictionary<string, ParameterInfo> all, Dictionary<string, ParameterInfo> common, List<ParameterInfo> selected)
        {
            this.all = all ?? new Dictionary<string, ParameterInfo>();
            this.common = common ?? new Dictionary<string, ParameterInfo>();
            Name = "SelectElementsForm";
            Text = Localization.GetString("SelectElementsForm", "Select Parameters");
            Size = new System.Drawing.Size(560, 420);
            StartPosition = FormStartPosition.CenterParent;
            checkBoxCommon.Text = Localization.GetString("checkBoxCommon", "Only parameters common to all elements");
            checkBoxCommon.CheckedChanged += (s, e) => FillAvailable();
            foreach (var p in selected ?? new List<ParameterInfo>())
                listBoxSelected.Items.Add(new Item(this.all.ContainsKey(p.Name) ? this.all[p.Name] : p));

            var moves = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            moves.Controls.Add(NewButton("buttonAdd", ">", (s, e) => MoveItems(listBoxAvailable, listBoxSelected)));
            moves.Controls.Add(NewButton("buttonRemove", "<", (s, e) => MoveItems(listBoxSelected, listBoxAvailable)));
            moves.Controls.Add(NewButton("buttonUp", Localization.GetString("buttonUp", "Up"), (s, e) => Shift(-1)));
            moves.Controls.Add(NewButton("buttonDown", Localization.GetString("buttonDown", "Down"), (s, e) => Shift(1)));
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
            var cancel = NewButton("buttonCancel", Localization.GetString("buttonCancel", "Cancel"), null);
            cancel.DialogResult = DialogResult.Cancel;
            var ok = NewButton("buttonOK", "OK", null);
            ok.DialogResult = DialogResult.OK;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 3 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            layout.ColumnStyles.Add(new ColumnStyle());
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle());
            layout.RowStyles.Add(new RowStyle());
            layout.Controls.Add(listBoxAvailable, 0, 0);
            layout.Controls.Add(moves, 1, 0);
            layout.Controls.Add(listBoxSelected, 2, 0);
            layout.Controls.Add(checkBoxCommon, 0, 1);
            layout.SetColumnSpan(checkBoxCommon, 3);
            layout.Controls.Add(buttons, 0, 2);
            layout.SetColumnSpan(buttons, 3);
            Controls.Add(layout);
            FillAvailable();
        }

        /// <summary>
        /// The chosen parameters in the chosen order.
        /// </summary>
        public List<ParameterInfo> SelectedParameters
        {
            get { return listBoxSelected.Items.Cast<Item>().Select(i => i.Parameter).ToList(); }
        }

        private void FillAvailable()
        {
            var chosen = new HashSet<string>(listBoxSelected.Items.Cast<Item>().Select(i => i.Parameter.Name));
            listBoxAvailable.Items.Clear();
            foreach (var p in (checkBoxCommon.Checked ? common : all).Values.Where(p => !chosen.Contains(p.Name)))
                listBoxAvailable.Items.Add(new Item(p));
        }

        private void MoveItems(ListBox from, ListBox to)
        {
            foreach (var item in from.SelectedItems.Cast<Item>().ToList())
            {
                from.Items.Remove(item);
                if (to == listBoxSelected)
                    to.Items.Add(item);
            }
            FillAvailable();
        }

        /// <summary>
        /// A list entry showing the parameter's caption, or its name when the caption is blank.
        /// </summary>
        private class Item
        {
            public Item(ParameterInfo parameter) { Parameter = parameter; }
            public ParameterInfo Parameter { get; }
            public override string ToString() => string.IsNullOrWhiteSpace(Parameter.Caption) ? Parameter.Name : Parameter.Caption;
        }

        private void Shift(int step)
        {
            if (listBoxSelected.SelectedIndex < 0)
                return;
            int index = listBoxSelected.SelectedIndex, target = index + step;
            if (target < 0 || target >= listBoxSelected.Items.Count)
                return;
            object item = listBoxSelected.Items[index];
            listBoxSelected.Items.RemoveAt(index);
            listBoxSelected.Items.Insert(target, item);
            listBoxSelected.ClearSelected();
            listBoxSelected.SelectedIndex = target;
        }

        private static Button NewButton(string name, string text, EventHandler click)
        {
            var button = new Button { Name = name, Text = text, AutoSize = true };
            if (click != null)
                button.Click += click;
            return button;
        }
    }
}
