/*
 * LINQ-style extensions: random sampling of distinct positions from an array or sequence, plus
 * TryGetFirst helpers that report through a bool and an out value instead of throwing when nothing
 * is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tesserae;

namespace Mosaik.Helpers
{
    public static class LinqExt
    {
        /// <summary>
        /// Returns a ReadOnlyArray with randomly selected items from the IEnumerable
        /// </summary>
        public static ReadOnlyArray<TSource> TakeRandom<TSource>(this TSource[] source, int count)
        {
            // The generator is seeded from the current millisecond (0 to 999), so calls made in
            // the same millisecond draw the same sequence.
            var rnd = new System.Random(DateTime.Now.Millisecond);
            // result holds distinct indices, and a drawn index already present is redrawn. The
            // loop therefore stops after min(count, source.Length) picks: count 5 on 3 items
            // returns all 3 in random order, and count 0 or a negative count returns an empty
            // array.
            var result = new List<int>();
            var index = 0;
            while (index < count && index < source.Length)
            {
                var newIndex = rnd.Next(0, source.Length);
                if (result.Contains(newIndex) == false)
                {
                    result.Add(newIndex);
                    index++;
                }
            }

            return result.Select(_index => source[_index]).ToArray();
        }

        /// <summary>
        /// Returns a ReadOnlyArray with randomly selected items from the IEnumerable
        /// </summary>
        public static ReadOnlyArray<TSource> TakeRandom<TSource>(this IEnumerable<TSource> source, int count)
        {
            // The whole sequence is materialized into an array before sampling.
            return source.ToArray().TakeRandom(count);
        }

        public static bool TryGetFirst<T>(this IEnumerable<T> source, out T firstElement)
        {
            // The method returns on the first iteration, so at most one element is read from the
            // source; an empty source gives false and default.
            foreach (var element in source)
            {
                firstElement = element;
                return true;
            }

            firstElement = default;
            return false;
        }

        /// <summary>The first element that matches the predicate; false and default when none does.</summary>
        public static bool TryGetFirst<T>(this IEnumerable<T> source, Func<T, bool> predicate, out T firstElement)
        {
            foreach (var element in source)
            {
                if (predicate(element))
                {
                    firstElement = element;
                    return true;
                }
            }

            firstElement = default;
            return false;
        }

    }
}
