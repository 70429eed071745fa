using System.Drawing;
using System.Windows.Forms;

namespace Ac.Gui
{
    public static class MyGUI
    {
        /// <summary>
        /// Places the form with its centre at the mouse pointer, kept inside the pointer's screen.
        /// </summary>
        public static void SetFormLocationByMouse(Form form)
        {
            Point mouse = Cursor.Position;
            Rectangle area = Screen.FromPoint(mouse).WorkingArea;
            int x = System.Math.Max(area.Left, System.Math.Min(mouse.X - form.Width / 2, area.Right - form.Width));
            int y = System.Math.Max(area.Top, System.Math.Min(mouse.Y - form.Height / 2, area.Bottom - form.Height));
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(x, y);
        }
    }
}
