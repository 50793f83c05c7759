using System;
using System.Collections.Generic;

namespace Mosaik
{
    public static class ListExtensions
    {
        /// <summary>The index of the first item the predicate accepts, or -1.</summary>
        public static int IndexOf<T>(this List<T> list, Func<T, bool> predicate) => list.FindIndex(i => predicate(i));
    }
}
