using System.Collections.Generic;

namespace JalmeNia.Utilities
{
    public static class CollectionUtils
    {
        public static bool IsNullOrEmptyIList<T>(IList<T> list)
        {
            // Null counts as empty.
            return list == null || list.Count == 0;
        }
    }
}
