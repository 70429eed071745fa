/*
 * A modal dialog with two drop-down lists. Picking a family file calls the loadTypes callback, and
 * the symbols it returns fill the type list. The family list shows file names without extension in
 * familyFiles' order, so its index is also an index into familyFiles. Nothing is preselected, so
 * the type list stays empty until a family is chosen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using JalmeNia.Revit.Extentions.Utilities;

namespace JalmeNia.Revit.Extentions.VB.InsertElements
{
    /// <summary>
    /// Chooses a family of the library and one of its types.
    /// </summary>
    internal class InsertElementsForm : Form
    {
        private readonly ComboBox _families = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 110, Top = 12, Width = 250 };
        private readonly ComboBox _types = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 110, Top = 42, Width = 250 };
        /// <summary>
        /// Kept in step with _types.Items, since both are rebuilt together on each family change;
        /// an index into one is valid in the other.
        /// </summary>
        private List<FamilySymbol> _symbols = new List<FamilySymbol>();

        public FamilySymbol SelectedType => _types.SelectedIndex < 0 ? null : _symbols[_types.SelectedIndex];

        public InsertElementsForm(string caption, List<string> familyFiles, Func<string, List<FamilySymbol>> loadTypes)
        {
            Text = caption;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(372, 112);
            foreach (string file in familyFiles)
            {
                _families.Items.Add(Path.GetFileNameWithoutExtension(file));
            }
            _families.SelectedIndexChanged += (s, e) =>
            {
                _symbols = loadTypes(familyFiles[_families.SelectedIndex]);
                _types.Items.Clear();
                foreach (FamilySymbol symbol in _symbols)
                {
                    _types.Items.Add(symbol.Name);
                }
                // The first type is preselected; a family with no types leaves the index at -1, so
                // SelectedType is null.
                _types.SelectedIndex = _symbols.Count > 0 ? 0 : -1;
            };

            Button ok = new Button { Text = TranslationUtilities.GetText("globalCaptionOK", "OK"), DialogResult = DialogResult.OK, Left = 184, Top = 78, Width = 85 };
            Button cancel = new Button { Text = TranslationUtilities.GetText("globalCaptionCancel", "Cancel"), DialogResult = DialogResult.Cancel, Left = 275, Top = 78, Width = 85 };
            Controls.AddRange(new Control[]
            {
                new Label { Text = TranslationUtilities.GetText("globalCaptionFamily", "Family"), Left = 12, Top = 15, Width = 95 }, _families,
                new Label { Text = TranslationUtilities.GetText("globalCaptionType", "Type"), Left = 12, Top = 45, Width = 95 }, _types, ok, cancel
            });
            // Enter and Escape act as OK and Cancel, and each button's DialogResult closes the
            // form with that result.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
