using System;

namespace JalmeNia.Utilities.AppDomainUtils
{
    /// <summary>
    /// Configuration of the add-in kept in the application domain's data: language, product and sub-product
    /// (the application-data folder), help address and component name.
    /// </summary>
    public static class ConfigAppDomain
    {
        /// <summary>
        /// The prefix keeps these entries apart from other data in the same AppDomain.
        /// </summary>
        private const string Prefix = "JalmeNia.ConfigAppDomain.";

        public static void InitAppDomain(string language, string product, string subProduct, string helpUrl)
        {
            // Stores a null component name, erasing any name set earlier.
            InitAppDomain(language, product, subProduct, helpUrl, null);
        }

        public static void InitAppDomain(string language, string product, string subProduct, string helpUrl, string componentDisplayName)
        {
            Set("Language", language);
            Set("Product", product);
            Set("SubProduct", subProduct);
            Set("Help", helpUrl);
            Set("Component", componentDisplayName);
        }

        public static string GetDesiredLanguage(string defaultLanguage)
        {
            string language = Get("Language");
            return string.IsNullOrEmpty(language) ? defaultLanguage : language;
        }

        public static string GetComponentName()
        {
            // Only a missing value falls through; a stored empty component name is returned as it
            // is.
            return Get("Component") ?? Get("SubProduct") ?? string.Empty;
        }

        public static string GetComponentDisplayName()
        {
            return GetComponentName();
        }

        /// <summary>
        /// The help address configured for the component; blank when none is configured for it.
        /// </summary>
        public static string GetHelpAdress(Ac.Products.Component component)
        {
            string configured = Get("Component");
            // Help is withheld only when a component name is stored and a different component is
            // given; a null on either side returns the help.
            if (configured != null && component != null && configured != component.DisplayName)
            {
                return string.Empty;
            }
            return Get("Help") ?? string.Empty;
        }

        public static void ShowHelp()
        {
            string help = Get("Help");
            // A blank or missing address opens nothing.
            if (!string.IsNullOrWhiteSpace(help))
            {
                Ac.Gui.HttpLinkLauncher.OpenLink(help);
            }
        }

        internal static string Product => Get("Product") ?? string.Empty;

        internal static string SubProduct => Get("SubProduct") ?? string.Empty;

        private static void Set(string key, string value)
        {
            // This data is shared by all code in the AppDomain, so the last InitAppDomain call
            // wins.
            AppDomain.CurrentDomain.SetData(Prefix + key, value);
        }

        private static string Get(string key)
        {
            // Missing keys and non-string data both give null.
            return AppDomain.CurrentDomain.GetData(Prefix + key) as string;
        }
    }
}
