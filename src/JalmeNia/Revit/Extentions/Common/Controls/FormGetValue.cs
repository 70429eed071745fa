using System;
using System.Globalization;
using System.Windows.Forms;
using Ac.Mui;

namespace JalmeNia.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Asks for one value of the type of a grid cell, starting from the cell's value.
    /// </summary>
    public class FormGetValue : Form
    {
        private readonly Type valueType;
        private readonly TextBox textBox = new TextBox { Dock = DockStyle.Fill, Name = "textBoxValue" };
        private readonly CheckBox checkBox = new CheckBox { AutoSize = true, Name = "checkBoxValue" };

        public FormGetValue(string caption, DataGridViewCell templateCell)
        {
            Text = caption;
            Name = "FormGetValue";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            Size = new System.Drawing.Size(320, 130);
            valueType = templateCell.ValueType ?? typeof(string);
            object value = templateCell.Value;
            checkBox.Text = templateCell.OwningColumn.HeaderText;
            checkBox.Checked = value is bool && (bool)value;
            textBox.Text = value == null || value == DBNull.Value ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);

            var ok = new Button { Text = "OK", Name = "buttonOK", AutoSize = true };
            ok.Click += buttonOK_Click;
            var cancel = new Button { Text = Localization.GetString("buttonCancel", "Cancel"), Name = "buttonCancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            AcceptButton = ok;
            CancelButton = cancel;
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            Control editor = valueType == typeof(bool) ? checkBox : textBox;
            layout.Controls.Add(editor, 0, 0);
            layout.SetColumnSpan(editor, 2);
            layout.Controls.Add(ok, 0, 1);
            layout.Controls.Add(cancel, 1, 1);
            Controls.Add(layout);
        }

        /// <summary>
        /// The value entered, of the cell's value type.
        /// </summary>
        public object ReturnValue { get; private set; }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                ReturnValue = valueType == typeof(bool) ? checkBox.Checked : Convert.ChangeType(textBox.Text, valueType, CultureInfo.CurrentCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
