/*
 * Reads, clears and prompts for the Revit selection in the active document. Reading turns the
 * selected ids into elements and can narrow them to the given built-in categories. The prompt
 * loops on PickObject until a picked element's text parameter has the wanted value or the user
 * cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using JalmeNia.Utilities.Extensions;

namespace JalmeNia.ElementUtils
{
    public static class SelectionUtils
    {
        public static List<Element> GetSelectionElements(UIDocument uiDocument)
        {
            // Ids whose element cannot be found are dropped.
            return uiDocument.Selection.GetElementIds().Select(id => uiDocument.Document.GetElement(id)).Where(e => e != null).ToList();
        }

        public static List<Element> GetElementsSelected(UIApplication uiApplication)
        {
            return GetSelectionElements(uiApplication.ActiveUIDocument);
        }

        /// <summary>
        /// The selected elements of the given categories.
        /// </summary>
        public static List<Element> GetElementsSelected(UIApplication uiApplication, BuiltInCategory[] categories)
        {
            // An element without a category never passes. Categories are matched as numbers: the
            // IntOrLong value of the category id against the enum value.
            return GetElementsSelected(uiApplication)
                .Where(e => e.Category != null && categories.Any(c => e.Category.Id.IntOrLong() == (long)c)).ToList();
        }

        public static void ClearSelection(UIDocument uiDocument)
        {
            // Setting an empty id list is how the selection is emptied.
            uiDocument.Selection.SetElementIds(new List<ElementId>());
        }

        /// <summary>
        /// Lets the user pick elements until one has the text parameter <paramref name="parameterName"/> (its own or its
        /// type's) equal to <paramref name="parameterValue"/>, ignoring case; null when the user cancels.
        /// </summary>
        public static Element PromptUserToSelectInModelWithParameterCheck(UIApplication uiApplication, ObjectType objectType, ISelectionFilter filter,
            string prompt, string parameterName, string parameterValue)
        {
            UIDocument uiDocument = uiApplication.ActiveUIDocument;
            // The number of tries has no limit. An element that fails the check is ignored without
            // any message, and the user is asked to pick again.
            while (true)
            {
                Reference reference;
                try
                {
                    // PickObject throws OperationCanceledException when the user cancels, for
                    // example with Esc. That exception ends the loop with a null result.
                    reference = uiDocument.Selection.PickObject(objectType, filter, prompt);
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                    return null;
                }
                Element element = uiDocument.Document.GetElement(reference.ElementId);
                // GetParameter looks at the instance first, then at its type.
                Parameter parameter = element?.GetParameter(parameterName);
                // Only a String parameter can match, and case is ignored. Example: the wanted
                // value "Radiator" matches "RADIATOR", but a numeric parameter never matches.
                if (parameter != null && parameter.StorageType == StorageType.String &&
                    string.Equals(parameter.AsString(), parameterValue, StringComparison.OrdinalIgnoreCase))
                {
                    return element;
                }
            }
        }
    }
}
