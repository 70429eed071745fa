// Stand-in for Autodesk Revit's API (RevitAPI.dll): text notes, which the maker's DrawDataTable draws a grid with.
namespace Autodesk.Revit.DB
{
    public enum ElementTypeGroup { TextNoteType = 21 }

    public partial class TextNote : Element
    {
        public string Text { get; set; }
        public XYZ Coord { get; set; }
        public ElementId OwnerViewId { get; set; }

        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId)
        {
            var note = document.Add(new TextNote { Text = text, Coord = position, OwnerViewId = viewId });
            note.ChangeTypeId(typeId);
            return note;
        }
    }

    public partial class Document
    {
        /// <summary>Stand-in: the first type of the group's class in the document, else an invalid id.</summary>
        public ElementId GetDefaultElementTypeId(ElementTypeGroup group) =>
            new FilteredElementCollector(this).OfClass(typeof(TextNoteType)).FirstElementId();
    }

    public partial class TextNoteType : ElementType { }
}
