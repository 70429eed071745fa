using System.Windows.Forms;
using JalmeNia.Revit.Extentions.Common.Interfaces;
using JalmeNia.Revit.Extentions.Utilities;

namespace JalmeNia.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// Shows the name of the configuration a form edits and saves it under a new name through the
    /// form's IMulticonfigurationController.
    /// </summary>
    public class MulticonfigurationControl : UserControl
    {
        private readonly Label _label = new Label { Left = 0, Top = 7, Width = 100 };
        private readonly TextBox _name = new TextBox { Left = 100, Top = 4, Width = 200, Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right };
        private readonly Button _save = new Button { Top = 3, Width = 110, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private IMulticonfigurationController _controller;

        public MulticonfigurationControl()
        {
            Height = 30;
            Width = 420;
            _save.Left = Width - _save.Width;
            _name.Width = _save.Left - _name.Left - 6;
            _save.Click += (s, e) => SaveAs();
            Controls.AddRange(new Control[] { _label, _name, _save });
        }

        /// <summary>
        /// helpId and serializationName name the form's help topic and the stored configuration,
        /// which the controller reads and writes; caption labels the name (blank: "Configuration").
        /// </summary>
        public void Init(string helpId, string caption, string serializationName, IMulticonfigurationController controller)
        {
            _controller = controller;
            _label.Text = string.IsNullOrEmpty(caption) ? TranslationUtilities.GetText("globalCaptionConfiguration", "Configuration") : caption;
            _save.Text = TranslationUtilities.GetText("globalCaptionSaveAs", "Save as");
            _name.Text = controller.GetConfigurationName();
        }

        private void SaveAs()
        {
            if (!_controller.ChangeConfigurationName(_name.Text))
            {
                MessageBoxUtilities.ShowText(TranslationUtilities.GetText("messageConfigurationNotSaved", "The configuration could not be saved."), MessageBoxIcon.Warning);
            }
            _name.Text = _controller.GetConfigurationName();
        }
    }
}
