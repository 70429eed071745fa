/*
 * Shows one shared Windows Forms window with a message and a progress bar. The window is kept in
 * static fields, so every caller uses the same one. Show builds it on first use and reuses it
 * later, ProgressMargue turns the bar into a moving marquee, and Hide closes and disposes it. Show
 * and ProgressMargue pump the message queue so the window can paint while the calling code keeps
 * the UI thread busy.
 */
using System.Drawing;
using System.Windows.Forms;
using JalmeNia.Utilities.AppDomainUtils;

namespace JalmeNia.ProgressBar
{
    /// <summary>
    /// A small modeless window that shows a message and a progress bar while a long operation runs.
    /// </summary>
    public static class Progress
    {
        private static Form _form;
        private static Label _label;
        private static System.Windows.Forms.ProgressBar _bar;

        public static void Show(string message, bool topMost, bool showInTaskbar)
        {
            // The window is built once; later calls only change its title, flags and message until
            // Hide.
            if (_form == null)
            {
                _form = new Form
                {
                    FormBorderStyle = FormBorderStyle.FixedToolWindow,
                    ControlBox = false,
                    StartPosition = FormStartPosition.CenterScreen,
                    ClientSize = new Size(360, 70)
                };
                _label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
                _bar = new System.Windows.Forms.ProgressBar { Dock = DockStyle.Bottom, Height = 20 };
                _form.Controls.Add(_label);
                _form.Controls.Add(_bar);
            }
            _form.Text = ConfigAppDomain.GetComponentName();
            _form.TopMost = topMost;
            _form.ShowInTaskbar = showInTaskbar;
            _label.Text = message;
            _form.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Does nothing before Show or after Hide.
        /// </summary>
        public static void ProgressMargue()
        {
            if (_form == null)
            {
                return;
            }
            _bar.Style = ProgressBarStyle.Marquee;
            _bar.MarqueeAnimationSpeed = 30;
            Application.DoEvents();
        }

        public static void Hide()
        {
            if (_form == null)
            {
                return;
            }
            _form.Close();
            _form.Dispose();
            // Clearing the field lets the next Show build a new window, because the closed window
            // has been disposed.
            _form = null;
        }
    }
}
