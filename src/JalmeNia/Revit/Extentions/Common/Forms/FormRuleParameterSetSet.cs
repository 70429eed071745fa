using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using JalmeNia.Revit.Extentions.Common.Serializations.RuleParameters;
using JalmeNia.Revit.Extentions.Utilities;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// Edits a configuration: its named configuration on top, one box per parameter set, and OK /
    /// Reset / Cancel, which set ExitCode. OK writes the edits into RuleParameterSetSet.
    /// </summary>
    public class FormRuleParameterSetSet : Form, IF1Help
    {
        public MulticonfigurationControl controlMulticonfiguration = new MulticonfigurationControl();
        private readonly List<RuleParameterSetBox> _boxes = new List<RuleParameterSetBox>();

        public RuleParameterSetSet RuleParameterSetSet { get; private set; }
        public FormExitCodes ExitCode { get; private set; } = FormExitCodes.Cancel;

        public FormRuleParameterSetSet(string caption, RuleParameterSetSet ruleParameterSetSet, Document doc)
        {
            RuleParameterSetSet = ruleParameterSetSet;
            Text = caption;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            HelpRequested += OpenHelp;

            int width = controlMulticonfiguration.Width;
            int y = 8 + controlMulticonfiguration.Height + 4;
            foreach (RuleParameterSet set in ruleParameterSetSet.Items)
            {
                RuleParameterSetBox box = new RuleParameterSetBox(set) { Left = 8, Top = y };
                _boxes.Add(box);
                y += box.Height + 6;
                width = System.Math.Max(width, box.Width);
            }
            ClientSize = new System.Drawing.Size(width + 16, y + 40);
            controlMulticonfiguration.SetBounds(8, 8, width, controlMulticonfiguration.Height);
            controlMulticonfiguration.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(controlMulticonfiguration);
            foreach (RuleParameterSetBox box in _boxes)
            {
                box.Width = width;
                box.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                Controls.Add(box);
            }

            Button ok = AddButton(TranslationUtilities.GetText("globalCaptionOK", "OK"), 3);
            Button reset = AddButton(TranslationUtilities.GetText("globalCaptionReset", "Reset"), 2);
            Button cancel = AddButton(TranslationUtilities.GetText("globalCaptionCancel", "Cancel"), 1);
            ok.Click += (s, e) => Finish(FormExitCodes.OK, DialogResult.OK);
            reset.Click += (s, e) => Finish(FormExitCodes.Reset, DialogResult.Retry);
            cancel.Click += (s, e) => Finish(FormExitCodes.Cancel, DialogResult.Cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// A button in the bottom right corner, the position-th from the right.
        /// </summary>
        private Button AddButton(string text, int position)
        {
            Button button = new Button { Text = text, Width = 85, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            button.Location = new System.Drawing.Point(ClientSize.Width - position * (button.Width + 8), ClientSize.Height - button.Height - 8);
            Controls.Add(button);
            return button;
        }

        private void Finish(FormExitCodes exitCode, DialogResult dialogResult)
        {
            if (exitCode == FormExitCodes.OK)
            {
                RefreshSets();
            }
            ExitCode = exitCode;
            DialogResult = dialogResult;
        }

        /// <summary>
        /// Writes what the form shows into the parameter sets.
        /// </summary>
        public void RefreshSets()
        {
            foreach (RuleParameterSetBox box in _boxes)
            {
                box.Apply();
            }
        }

        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            ConfigAppDomain.ShowHelp();
        }
    }
}
