using System.Collections.Generic;
using Autodesk.Revit.DB;
using JalmeNia.ElementExtentions.StorageClasses;
using JalmeNia.ElementUtils;
using JalmeNia.Revit.RHeating.FamilyData;

namespace JalmeNia.Revit.RHeating.Common
{
    /// <summary>
    /// Which radiator was inserted for which space: a space → radiator pair for each radiator of the host
    /// and the linked documents that stands in a space. Null when the documents can't be read.
    /// </summary>
    public static class InsertedRadiatorDataPersistence
    {
        public static InsertedElementData Init(Document document, LinkedDocumentsInformation linkedDocumentsInformation)
        {
            return InsertedRadiatorDataPersistence2.Read(document, linkedDocumentsInformation, false, false);
        }
    }

    /// <summary>
    /// As InsertedRadiatorDataPersistence, with room → radiator pairs as well, so radiators are found from
    /// selected rooms too; hostDocumentOnly leaves the linked documents out.
    /// </summary>
    public static class InsertedRadiatorDataPersistence2
    {
        public static InsertedElementData Init(Document document, LinkedDocumentsInformation linkedDocumentsInformation, bool hostDocumentOnly)
        {
            return Read(document, linkedDocumentsInformation, true, hostDocumentOnly);
        }

        internal static InsertedElementData Read(Document document, LinkedDocumentsInformation linkedDocumentsInformation, bool withRooms, bool hostDocumentOnly)
        {
            try
            {
                List<Document> documents = new List<Document> { document };
                if (!hostDocumentOnly && linkedDocumentsInformation != null)
                {
                    documents.AddRange(linkedDocumentsInformation.LinkedDocuments);
                }
                InsertedElementData data = new InsertedElementData();
                foreach (Document d in documents)
                {
                    foreach (Element e in new FilteredElementCollector(d).OfCategory(BuiltInCategory.OST_MechanicalEquipment).WhereElementIsNotElementType())
                    {
                        FamilyInstance radiator = e as FamilyInstance;
                        if (radiator == null || !RadiatorParameters.IsRadiator(radiator))
                        {
                            continue;
                        }
                        if (radiator.Space != null)
                        {
                            data.AddItem(radiator.Space, radiator);
                        }
                        if (withRooms && radiator.Room != null)
                        {
                            data.AddItem(radiator.Room, radiator);
                        }
                    }
                }
                return data;
            }
            catch
            {
                return null;
            }
        }
    }
}
