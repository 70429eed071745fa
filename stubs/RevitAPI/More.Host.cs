// Stand-in for Autodesk Revit's API: what the host's part (example/) needs to end a command as Revit does.
namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        /// <summary>Stand-in: the transaction still open (Revit rolls back one a command leaves open).</summary>
        public Transaction OpenTransaction => openTransaction;
    }
}
