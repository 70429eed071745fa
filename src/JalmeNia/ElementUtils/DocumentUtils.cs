/*
 * Small helpers over a Revit document: listing it together with its linked documents, checking
 * whether it is the active one, and rotating or deleting elements.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace JalmeNia.ElementUtils
{
    public static class DocumentUtils
    {
        /// <summary>
        /// The document and the documents linked into it.
        /// </summary>
        public static List<Document> GetAllDocuments(Document document)
        {
            var documents = new List<Document> { document };
            // The host comes first, then each of its linked documents once.
            documents.AddRange(DocumentInfo.GetLinkedDocumentsInformation(document).LinkedDocuments);
            return documents;
        }

        public static bool IsActiveUIDocument(UIApplication uiApplication, Document document)
        {
            // Returns false when no document is active in the UI.
            return uiApplication.ActiveUIDocument != null && uiApplication.ActiveUIDocument.Document == document;
        }

        /// <summary>
        /// The angle is in radians about the axis line. Like Delete below, this changes the model,
        /// so Revit requires an open transaction.
        /// </summary>
        public static void RotateElement(this Document document, ElementId elementId, Line axis, double angle)
        {
            ElementTransformUtils.RotateElement(document, elementId, axis, angle);
        }

        public static void DeleteElement(this Document document, ICollection<ElementId> elementIds)
        {
            document.Delete(elementIds);
        }
    }
}
