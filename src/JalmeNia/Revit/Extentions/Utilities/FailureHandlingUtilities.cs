using Autodesk.Revit.DB;

namespace JalmeNia.Revit.Extentions.Utilities
{
    public static class FailureHandlingUtilities
    {
        /// <summary>
        /// Lets the preprocessor handle the failures of the transaction; call before Start.
        /// </summary>
        public static void SetFailureHandling(ref Transaction transaction, IFailuresPreprocessor preprocessor)
        {
            FailureHandlingOptions options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(preprocessor);
            transaction.SetFailureHandlingOptions(options);
        }
    }
}
