using System;
using System.Collections.Generic;
using System.Linq;

namespace Mosaik.Helpers
{
    public static class EnumerableKeyExtensions
    {
        /// <summary>The items whose key is not the key of any of the other items.</summary>
        public static IEnumerable<T> ExceptBy<T, TKey>(this IEnumerable<T> source, IEnumerable<T> other, Func<T, TKey> keySelector)
            => source.ExceptBy(other.Select(keySelector), keySelector);

        /// <summary>The items in their natural order.</summary>
        public static IOrderedEnumerable<T> OrderBy<T>(this IEnumerable<T> source) => source.OrderBy(x => x);
    }
}
