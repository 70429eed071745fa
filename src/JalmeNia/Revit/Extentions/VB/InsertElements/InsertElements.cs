/*
 * Fills rooms and spaces that have no mechanical equipment with one radiator type taken from the
 * library folder's .rfa files. ElementParametersInsert lists the family files, and
 * InsertElementsForm lets the user pick a family and a type. The form calls LoadTypes as soon as a
 * family is picked, so that family is loaded into the document even if the dialog is then
 * cancelled. One instance is placed at the location point of each chosen room or space, with
 * HasEquipment filtering out those already equipped. The outcome is reported to the user in a
 * message box.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using JalmeNia.Revit.Extentions.Utilities;

namespace JalmeNia.Revit.Extentions.VB.InsertElements
{
    /// <summary>
    /// Inserts radiators: a type of a family of the library, chosen by the user, is placed at the point of each
    /// selected room or space (of every one, when none is selected) that has no mechanical equipment in it yet.
    /// The radiator then stands in that room or space, which is how the inserted radiator is linked to it.
    /// Runs inside the caller's transaction.
    /// </summary>
    public class InsertElements
    {
        private readonly UIApplication _uiApp;
        private readonly string _transactionName;
        private readonly string _libraryLocation;

        public InsertElements(UIApplication uiApp, string transactionName, string libraryLocation)
        {
            _uiApp = uiApp;
            _transactionName = transactionName;
            _libraryLocation = libraryLocation;
        }

        public Result ElementParametersInsert()
        {
            Document doc = _uiApp.ActiveUIDocument.Document;
            // A missing folder gives an empty list instead of an exception, so both a missing and
            // an empty folder end in the warning below with Failed.
            List<string> families = Directory.Exists(_libraryLocation) ? Directory.GetFiles(_libraryLocation, "*.rfa").OrderBy(f => f).ToList() : new List<string>();
            if (families.Count == 0)
            {
                MessageBoxUtilities.ShowText(TranslationUtilities.GetText("messageNoLibraryFamilies", "There is no family in the library: ") + _libraryLocation, MessageBoxIcon.Warning);
                return Result.Failed;
            }

            FamilySymbol symbol;
            using (InsertElementsForm form = new InsertElementsForm(_transactionName, families, LoadTypes))
            {
                // Cancel, closing the dialog, or a family with no types (SelectedType null) all
                // return Cancelled before anything is placed.
                if (form.ShowDialog() != DialogResult.OK || form.SelectedType == null)
                {
                    return Result.Cancelled;
                }
                symbol = form.SelectedType;
            }

            // Only rooms and spaces in the selection count and other selected elements are
            // ignored; if none remain, every spatial element of the document is used.
            List<SpatialElement> spatialElements = _uiApp.ActiveUIDocument.Selection.GetElementIds().Select(doc.GetElement).OfType<SpatialElement>().ToList();
            if (spatialElements.Count == 0)
            {
                spatialElements = new FilteredElementCollector(doc).OfClass(typeof(SpatialElement)).Cast<SpatialElement>().ToList();
            }

            // Activated once before the loop, because placing an instance of an inactive symbol is
            // refused by Revit.
            if (!symbol.IsActive)
            {
                symbol.Activate();
            }
            int inserted = 0;
            foreach (SpatialElement spatialElement in spatialElements)
            {
                LocationPoint point = spatialElement.Location as LocationPoint;
                // Spatial elements whose Location is not a point are skipped, as are those that
                // already hold equipment.
                if (point == null || HasEquipment(doc, spatialElement))
                {
                    continue;
                }
                // The instance is placed on the level of the room or space itself.
                doc.Create.NewFamilyInstance(point.Point, symbol, doc.GetElement(spatialElement.LevelId) as Level, StructuralType.NonStructural);
                inserted++;
            }

            // Zero inserts, whether every candidate already had equipment or had no location
            // point, ends as Cancelled with this information message.
            if (inserted == 0)
            {
                MessageBoxUtilities.ShowText(TranslationUtilities.GetText("messageNoSpaceWithoutRadiator", "Every room and space has a radiator already."), MessageBoxIcon.Information);
                return Result.Cancelled;
            }
            // With 3 placed, the default text reads "3 radiators inserted.".
            MessageBoxUtilities.ShowText(string.Format(TranslationUtilities.GetText("messageRadiatorsInserted", "{0} radiators inserted."), inserted), MessageBoxIcon.Information);
            return Result.Succeeded;
        }

        /// <summary>
        /// The types of the family of the file, loading the family when the document lacks it.
        /// </summary>
        private List<FamilySymbol> LoadTypes(string familyFile)
        {
            Document doc = _uiApp.ActiveUIDocument.Document;
            string name = Path.GetFileNameWithoutExtension(familyFile);
            Family family;
            // LoadFamily returns false when the family is already in the document, so it is then
            // looked up by the file name, which must equal the family name.
            if (!doc.LoadFamily(familyFile, out family))
            {
                family = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == name);
            }
            if (family == null)
            {
                // An empty list leaves the form's type list empty, so SelectedType stays null.
                return new List<FamilySymbol>();
            }
            // Sorted by name; the form keeps this order, so a type index maps straight back to a
            // symbol.
            return family.GetFamilySymbolIds().Select(doc.GetElement).Cast<FamilySymbol>().OrderBy(s => s.Name).ToList();
        }

        private static bool HasEquipment(Document doc, SpatialElement spatialElement)
        {
            // Any mechanical equipment instance counts, not only radiators, when its room or space
            // has this element's id; each call scans all equipment in the document.
            return new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_MechanicalEquipment).WhereElementIsNotElementType().OfType<FamilyInstance>()
                .Any(fi => fi.Space?.Id == spatialElement.Id || fi.Room?.Id == spatialElement.Id);
        }
    }
}
