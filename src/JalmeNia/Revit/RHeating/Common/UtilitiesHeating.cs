using System.Windows.Forms;
using Ac.Mui;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.Revit.RHeating.Common
{
    public static class UtilitiesHeating
    {
        /// <summary>
        /// Shows the text of the key, its placeholders filled from args.
        /// </summary>
        public static void ShowMessage(string key, params string[] args)
        {
            MessageBox.Show(args.Length == 0 ? Localization.GetString(key) : Localization.GetString(key, args), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
