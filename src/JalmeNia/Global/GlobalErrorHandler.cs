using System.Collections.Generic;

namespace JalmeNia.Global
{
    /// <summary>
    /// Errors recorded for the whole session (e.g. a refused licence check); commands do not run while any is recorded.
    /// </summary>
    public static class GlobalErrorHandler
    {
        private static readonly List<string> errors = new List<string>();

        public static void AddGlobalError(string message)
        {
            errors.Add(message);
        }

        public static bool HaveGlobalErrors()
        {
            return errors.Count > 0;
        }
    }
}
