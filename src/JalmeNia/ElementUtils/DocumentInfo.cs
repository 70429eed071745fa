/*
 * Collects the documents loaded through the Revit link instances of a host document. That list is
 * wrapped in a LinkedDocumentsInformation object, which DocumentUtils.GetAllDocuments reads.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace JalmeNia.ElementUtils
{
    /// <summary>
    /// The documents linked into a host document (each once).
    /// </summary>
    public class LinkedDocumentsInformation
    {
        public List<Document> LinkedDocuments { get; }

        public LinkedDocumentsInformation(Document hostDocument, List<Document> linkedDocuments)
        {
            LinkedDocuments = linkedDocuments;
        }
    }

    public static class DocumentInfo
    {
        public static LinkedDocumentsInformation GetLinkedDocumentsInformation(Document document)
        {
            // A link that is not loaded gives a null document and is dropped. Several instances of
            // one link give the same document, which Distinct keeps once. The host document itself
            // is left out.
            List<Document> linked = new FilteredElementCollector(document).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>()
                .Select(link => link.GetLinkDocument()).Where(d => d != null && d != document).Distinct().ToList();
            return new LinkedDocumentsInformation(document, linked);
        }
    }
}
