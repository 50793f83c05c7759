/*
 * Returns new arrays rather than changing the input: InsertAt adds one item at an index, and
 * Remove drops every element equal to the given item.
 */
using System.Linq;

namespace Mosaik.Components.NodeRendering
{
    public static class ArrayExtensions
    {
        public static T[] InsertAt<T>(this T[] items, int index, T item)
        {
            // A null or empty array yields a one-element array, whatever index is passed.
            if (items == null || !items.Any())
                return new T[] { item };

            var result = items.ToList();
            result.Insert(index, item);
            return result.ToArray();
        }

        public static T[] Remove<T>(this T[] items, T item)
        {
            if (items == null)
                return null;

            return items.Where(i => !Equals(i, item)).ToArray();
        }
    }
}
