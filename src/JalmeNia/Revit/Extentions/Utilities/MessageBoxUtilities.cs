/*
 * Wraps MessageBox.Show so every box carries the component name as its caption, as returned by
 * ConfigAppDomain.GetComponentName.
 */
using System.Windows.Forms;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.Extentions.Utilities
{
    /// <summary>
    /// Message boxes captioned with the component name.
    /// </summary>
    public static class MessageBoxUtilities
    {
        public static void ShowText(string text, MessageBoxIcon icon)
        {
            MessageBox.Show(text, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, icon);
        }

        public static DialogResult ShowTextOKCancel(string text)
        {
            // Returns OK or Cancel; closing the box with Esc or the title bar's close button gives
            // Cancel.
            return MessageBox.Show(text, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }
    }
}
