// Stand-in for the maker's licence service client (JalmeNia.Licensing), which can't be had.
// It always refuses: every licence check records a global error, so licensed commands end Failed.
using System;
using JalmeNia.Global;

namespace JalmeNia.Licensing
{
    public static class Licenses
    {
        public static bool LaunchProtectedToolFunction(Func<bool> function)
        {
            return function();
        }

        public static void CheckForRHeatingLicense()
        {
            GlobalErrorHandler.AddGlobalError("No licence for this product: the licence service is not available.");
        }
    }
}
