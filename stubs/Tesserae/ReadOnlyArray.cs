// Stand-in for the Tesserae UI library: an array that cannot be changed after it is made.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tesserae
{
    public sealed class ReadOnlyArray<T> : IReadOnlyList<T>
    {
        private readonly T[] _items;

        public ReadOnlyArray(params T[] items) => _items = items == null ? new T[0] : (T[])items.Clone();

        // Also lets JSON readers fill one from an array.
        public ReadOnlyArray(IEnumerable<T> items) => _items = items?.ToArray() ?? new T[0];

        public T this[int index] => _items[index];
        public int Count => _items.Length;
        public int Length => _items.Length;

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

        public static implicit operator ReadOnlyArray<T>(T[] items) => items == null ? null : new ReadOnlyArray<T>(items);
    }

    public static class ReadOnlyArrayExtensions
    {
        public static ReadOnlyArray<T> AsReadOnlyArray<T>(this T[] items) => new ReadOnlyArray<T>(items);
    }
}
