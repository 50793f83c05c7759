// Stand-in for the H5 toolchain's JS-style array methods on C# arrays (filter, map, join, sort).
using System;
using System.Collections.Generic;
using System.Linq;

// In the global namespace, so they are in scope in every file, as the toolchain's were.
public static class H5ArrayJsExtensions
{
    /// <summary>JS Array.prototype.filter: a new array of the items the predicate keeps.</summary>
    public static T[] Filter<T>(this T[] array, Func<T, bool> predicate) => array.Where(predicate).ToArray();

    /// <summary>JS Array.prototype.map: a new array of the results.</summary>
    public static TResult[] Map<T, TResult>(this T[] array, Func<T, TResult> selector) => array.Select(selector).ToArray();

    /// <summary>JS Array.prototype.join (separator "," by default).</summary>
    public static string Join<T>(this T[] array, string separator = ",") => string.Join(separator, array);

    /// <summary>JS Array.prototype.sort with a compare function: sorts in place (stable) and returns the array.</summary>
    public static T[] JsSort<T>(this T[] array, Func<T, T, int> compare)
    {
        var sorted = array.Select((item, index) => (item, index)).OrderBy(p => p, Comparer<(T item, int index)>.Create((a, b) =>
        {
            var c = compare(a.item, b.item);
            return c != 0 ? c : a.index.CompareTo(b.index);
        })).Select(p => p.item).ToArray();
        Array.Copy(sorted, array, array.Length);
        return array;
    }
}
