using System.Windows.Forms;

namespace JalmeNia.Revit.Extentions.Utilities
{
    /// <summary>
    /// A form that opens the help on F1 (wired to its HelpRequested event).
    /// </summary>
    public interface IF1Help
    {
        void OpenHelp(object sender, HelpEventArgs hlpevent);
    }
}
