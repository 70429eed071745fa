using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters;

namespace JalmeNia.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// A box with one caption and one editor per shown parameter of a set: a list of choices for a
    /// lookup table or key/caption pairs, else a text box. Apply writes the edits back.
    /// </summary>
    internal class RuleParameterSetBox : GroupBox
    {
        private const int RowHeight = 27;
        private readonly Dictionary<RuleParameter, Control> _editors = new Dictionary<RuleParameter, Control>();

        public RuleParameterSetBox(RuleParameterSet set)
        {
            Text = set.Caption;
            int captionWidth = set.CaptionWidth > 0 ? set.CaptionWidth : 150;
            int valueWidth = set.ValueWidth > 0 ? set.ValueWidth : 200;
            List<RuleParameter> shown = set.RuleParameters.FindAll(p => !p.Hidden);
            Size = new System.Drawing.Size(captionWidth + valueWidth + 24, 28 + shown.Count * RowHeight);
            int y = 20;
            foreach (RuleParameter p in shown)
            {
                Controls.Add(new Label { Text = p.Caption, Left = 8, Top = y + 3, Width = captionWidth - 8, AutoEllipsis = true });
                Control editor = CreateEditor(p);
                editor.SetBounds(captionWidth + 8, y, valueWidth, 21);
                editor.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                Controls.Add(editor);
                _editors[p] = editor;
                y += RowHeight;
            }
        }

        private static Control CreateEditor(RuleParameter p)
        {
            if (p.Table == null && p.KeyValues.Count == 0)
            {
                return new TextBox { Text = p.ValueString, ReadOnly = p.ReadOnly };
            }
            ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = !p.ReadOnly };
            if (p.Table != null)
            {
                foreach (DataRow row in p.Table.Rows)
                {
                    combo.Items.Add(System.Convert.ToString(row[p.DisplayMember]));
                }
                combo.SelectedIndex = p.GetRow() == null ? -1 : p.Table.Rows.IndexOf(p.GetRow());
            }
            else
            {
                foreach (RuleParameterKeyValue kv in p.KeyValues)
                {
                    combo.Items.Add(kv.Caption);
                }
                combo.SelectedIndex = p.KeyValues.FindIndex(kv => kv.Key == p.ValueString);
            }
            return combo;
        }

        public void Apply()
        {
            foreach (KeyValuePair<RuleParameter, Control> pair in _editors)
            {
                RuleParameter p = pair.Key;
                ComboBox combo = pair.Value as ComboBox;
                if (combo == null)
                {
                    p.ValueString = pair.Value.Text;
                }
                else if (combo.SelectedIndex >= 0)
                {
                    p.ValueString = p.Table != null ? p.GetKey(p.Table.Rows[combo.SelectedIndex]) : p.KeyValues[combo.SelectedIndex].Key;
                }
            }
        }
    }
}
