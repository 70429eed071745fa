namespace JalmeNia.Wpf.Controls
{
    /// <summary>
    /// Resources shared by the controls (the message dialog icon templates), loaded on first use.
    /// </summary>
    public static class SharedResources
    {
        private static readonly SharedResourceDictionary Resources = new SharedResourceDictionary();

        /// <summary>
        /// The resource stored under the key, or null if there is none.
        /// </summary>
        public static object GetResource(string key)
        {
            return Resources[key];
        }
    }
}
