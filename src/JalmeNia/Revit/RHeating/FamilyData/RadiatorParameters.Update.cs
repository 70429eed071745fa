using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using JalmeNia.ElementExtentions.StorageClasses;
using JalmeNia.ElementUtils;
using JalmeNia.ProgressBar;

namespace JalmeNia.Revit.RHeating.FamilyData
{
    /// <summary>
    /// Sizing of the radiators inserted for rooms and spaces from the rooms' heat loads.
    /// </summary>
    public partial class RadiatorParameters
    {
        /// <summary>
        /// The layout choice ("1".."5") of SetLayoutValue; kept for the session only.
        /// </summary>
        public static string LayoutValue = "1";

        /// <summary>
        /// Text of the progress window while radiators are updated.
        /// </summary>
        public string Caption;

        public LinkedDocumentsInformation LinkedDocumentInformationData;

        /// <summary>
        /// Room or space → radiator pairs of the host and linked documents (InsertedRadiatorDataPersistence).
        /// </summary>
        public InsertedElementData InsertedRadiatorDataPersistenceData;

        /// <summary>
        /// Keep each radiator's type; only its power values (factor, flow, pressure drops) are refreshed.
        /// </summary>
        public bool JustPower;

        /// <summary>
        /// Also refresh the power values of a radiator whose type stays; otherwise only changed types are refreshed.
        /// </summary>
        public bool UpdateJustPower;

        internal bool Contains(string parameter)
        {
            return values.ContainsKey(parameter);
        }

        public void UpdateRadiators(ref ElementSet updatedRadiators)
        {
            UpdateRadiators2(ref updatedRadiators, null, false);
        }

        public void UpdateRadiators(ref ElementSet updatedRadiators, List<Element> selectedSpatialElements, bool silent)
        {
            UpdateRadiators2(ref updatedRadiators, selectedSpatialElements, silent);
        }

        /// <summary>
        /// Sizes the host document's radiators inserted for the selected rooms or spaces (all when null) with
        /// GetData, per radiator family, and adds each radiator changed to updatedRadiators. Silent shows no
        /// progress window.
        /// </summary>
        public void UpdateRadiators2(ref ElementSet updatedRadiators, List<Element> selectedSpatialElements, bool silent)
        {
            if (!silent)
            {
                Progress.Show(Caption, true, false);
                Progress.ProgressMargue();
            }
            if (InsertedRadiatorDataPersistenceData == null || InsertedRadiatorDataPersistenceData.Items == null)
            {
                return;
            }
            HashSet<ElementId> selectedIds = selectedSpatialElements == null ? null : new HashSet<ElementId>(selectedSpatialElements.Select(e => e.Id));
            List<FamilyInstance> radiators = InsertedRadiatorDataPersistenceData.Items
                .Where(i => selectedIds == null || (i.RelatedElement.Document == _document && selectedIds.Contains(i.RelatedElement.Id)))
                .Select(i => i.InsertedElement as FamilyInstance)
                .Where(fi => fi != null && fi.Document == _document && fi.Symbol != null && fi.Symbol.Family != null)
                .GroupBy(fi => fi.Id).Select(g => g.First()).ToList();

            foreach (var family in radiators.GroupBy(fi => fi.Symbol.Family.Id))
            {
                foreach (InsertRadiatorData data in GetData(family.First().Symbol, family.Cast<Element>().ToList()))
                {
                    FamilyInstance radiator = (FamilyInstance)data.RelatedElement;
                    bool changeType = !JustPower && data.FamilySymbol.Id != radiator.GetTypeId();
                    if (changeType)
                    {
                        radiator.ChangeTypeId(data.FamilySymbol.Id);
                    }
                    if (changeType || UpdateJustPower)
                    {
                        UpdateParameters(radiator);
                        updatedRadiators.Insert(radiator);
                    }
                }
            }
        }
    }
}
