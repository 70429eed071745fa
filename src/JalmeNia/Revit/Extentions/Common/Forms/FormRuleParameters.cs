using System.Windows.Forms;
using JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters;
using JalmeNia.Revit.Extentions.Utilities;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// Edits one parameter set; OK writes the edits into ParameterSet.
    /// </summary>
    public class FormRuleParameters : Form, IF1Help
    {
        public RuleParameterSet ParameterSet { get; private set; }

        public FormRuleParameters(RuleParameterSet parameterSet, string caption)
        {
            ParameterSet = parameterSet;
            Text = caption;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            HelpRequested += OpenHelp;
            ClientSize = new System.Drawing.Size(440, 260);

            RuleParameterSetBox box = new RuleParameterSetBox(parameterSet) { Left = 8, Top = 8 };
            box.Width = ClientSize.Width - 16;
            box.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(box);

            Button ok = new Button { Text = TranslationUtilities.GetText("globalCaptionOK", "OK"), Width = 85, DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            Button cancel = new Button { Text = TranslationUtilities.GetText("globalCaptionCancel", "Cancel"), Width = 85, DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            cancel.Location = new System.Drawing.Point(ClientSize.Width - 93, ClientSize.Height - cancel.Height - 8);
            ok.Location = new System.Drawing.Point(cancel.Left - 93, cancel.Top);
            ok.Click += (s, e) => box.Apply();
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            ConfigAppDomain.ShowHelp();
        }
    }
}
