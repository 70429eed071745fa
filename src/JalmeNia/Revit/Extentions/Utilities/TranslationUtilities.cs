using Ac.Mui;

namespace JalmeNia.Revit.Extentions.Utilities
{
    public static class TranslationUtilities
    {
        public static string GetMessageText(string key)
        {
            return Localization.GetString(key);
        }

        /// <summary>
        /// The localized text of the key, or defaultText when the current language has none.
        /// </summary>
        public static string GetText(string key, string defaultText)
        {
            return Localization.GetString(key, defaultText);
        }
    }
}
