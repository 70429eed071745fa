using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Ac.Mui;
using Autodesk.Revit.DB;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.RHeating.FamilyData
{
    /// <summary>
    /// Shows the input values of a RadiatorParameters bag (blank where the rows differ) for editing. OK writes each
    /// value typed, in the type the value had, back into the bag, so that value is then the same for every row.
    /// </summary>
    public class RadiatorParametersForm : Form
    {
        private static readonly string[] InputParameters =
        {
            GlobalRadiatorParameters.TemperatureValues_ParameterName, GlobalRadiatorParameters.FSL_ParameterName,
            GlobalRadiatorParameters.Length_ParameterName, GlobalRadiatorParameters.FactorFSL_ParameterName,
            GlobalRadiatorParameters.n_ParameterName, GlobalRadiatorParameters.Factora_ParameterName,
            GlobalRadiatorParameters.Factorb_ParameterName, GlobalRadiatorParameters.kv_ParameterName,
            GlobalRadiatorParameters.KCoefficient_ParameterName, GlobalRadiatorParameters.NominalDiameter_ParameterName,
            GlobalRadiatorParameters.PressureDropB_ParameterName
        };

        private readonly RadiatorParameters _radiatorParameters;
        private readonly Dictionary<string, TextBox> _textBoxes = new Dictionary<string, TextBox>();
        private Element _radiatorElement;

        public RadiatorParametersForm(RadiatorParameters radiatorParameters)
        {
            _radiatorParameters = radiatorParameters;
            Text = Localization.GetString("menuItemRadiatorParameters");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
            foreach (string name in InputParameters)
            {
                // Names the bag lacks get no row and no text box, so OK never reads or writes
                // them.
                if (!radiatorParameters.Contains(name))
                {
                    continue;
                }
                TextBox textBox = new TextBox { Name = name, Width = 160, Text = radiatorParameters.IsValueTheSame(name) ? Convert.ToString(radiatorParameters.GetValue(name), CultureInfo.CurrentCulture) : "" };
                table.Controls.Add(new Label { Text = name, AutoSize = true, Anchor = AnchorStyles.Left });
                table.Controls.Add(textBox);
                _textBoxes.Add(name, textBox);
            }

            // OK has no DialogResult of its own; it is set only once every entry has converted.
            Button buttonOK = new Button { Name = "buttonOK", Text = "OK" };
            Button buttonCancel = new Button { Name = "buttonCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
            buttonOK.Click += ButtonOK_Click;
            FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(8) };
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOK);
            Controls.Add(table);
            Controls.Add(buttons);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Localization.SetControlsText(this);
        }

        public RadiatorParametersForm(Element radiator, RadiatorParameters radiatorParameters) : this(radiatorParameters)
        {
            RadiatorElement = radiator;
        }

        /// <summary>
        /// The radiator the values come from; its name is shown in the caption.
        /// </summary>
        public Element RadiatorElement
        {
            get { return _radiatorElement; }
            set
            {
                _radiatorElement = value;
                // The caption is rebuilt from the base string each time, so setting another
                // radiator replaces the name rather than appending to it.
                Text = Localization.GetString("menuItemRadiatorParameters") + (value != null ? ": " + value.Name : "");
            }
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // Every box is converted before anything is written, so one bad entry leaves the bag
            // untouched.
            Dictionary<string, object> changed = new Dictionary<string, object>();
            foreach (KeyValuePair<string, TextBox> item in _textBoxes)
            {
                bool same = _radiatorParameters.IsValueTheSame(item.Key);
                object old = _radiatorParameters.GetValue(item.Key);
                string text = item.Value.Text.Trim();
                // A value shared by all rows is changed only when its text differs from how it was
                // shown; a value that differs between rows is changed only when something is
                // typed, so a blank box leaves each row as it was.
                if (same ? text == Convert.ToString(old, CultureInfo.CurrentCulture) : text.Length == 0)
                {
                    continue;
                }
                try
                {
                    // Text is converted to the type of the current value, in the current culture,
                    // as it was displayed. Null, DBNull and string values take the text as is.
                    changed.Add(item.Key, old == null || old is DBNull || old is string ? text : Convert.ChangeType(text, old.GetType(), CultureInfo.CurrentCulture));
                }
                catch (Exception)
                {
                    // Returning without setting DialogResult keeps the dialog open, with focus on
                    // the box that failed.
                    MessageBox.Show(item.Key + ": " + text, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    item.Value.Focus();
                    return;
                }
            }
            foreach (KeyValuePair<string, object> item in changed)
            {
                _radiatorParameters.SetValue(item.Key, item.Value);
            }
            DialogResult = DialogResult.OK;
        }
    }
}
