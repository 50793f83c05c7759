/*
 * Adds bulk removal to HashSet. Each given item is removed, and items not in the set are ignored.
 */
using System.Collections.Generic;

namespace Mosaik.FrontEnd.Helpers
{
    internal static class HashSetExt
    {
        public static void RemoveRange<T>(this HashSet<T> set, IEnumerable<T> toRemove)
        {
            foreach (T item in toRemove)
                set.Remove(item);
        }
    }
}
