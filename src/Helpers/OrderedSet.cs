/*
 * Keeps distinct items in first-insertion order. The dictionary answers membership and points to
 * each item's node in the linked list, which holds the order. Remove can therefore unlink an item
 * directly, without scanning the list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Mosaik.Helpers
{
    /// <summary>A set that enumerates its items in the order they were first added.</summary>
    public sealed class OrderedSet<T> : IEnumerable<T>
    {
        private readonly Dictionary<T, LinkedListNode<T>> _nodes = new Dictionary<T, LinkedListNode<T>>();
        private readonly LinkedList<T> _order = new LinkedList<T>();

        public int Count => _nodes.Count;

        public bool Add(T item)
        {
            // A duplicate is refused and keeps its original position; an item that is removed and
            // added again goes to the end.
            if (_nodes.ContainsKey(item)) return false;
            _nodes[item] = _order.AddLast(item);
            return true;
        }

        public bool Remove(T item)
        {
            if (!_nodes.TryGetValue(item, out var node)) return false;
            _nodes.Remove(item);
            _order.Remove(node);
            return true;
        }

        public void Clear()
        {
            _nodes.Clear();
            _order.Clear();
        }

        public bool Contains(T item) => _nodes.ContainsKey(item);

        /// <summary>
        /// Enumerates the linked list directly, so changing the set during enumeration throws.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => _order.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
