using System;
using System.Windows.Forms;

namespace Ac.Gui
{
    public static class ExceptionHandler
    {
        /// <summary>
        /// Shows the error to the user in a message box.
        /// </summary>
        public static void Show(Exception ex)
        {
            MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
