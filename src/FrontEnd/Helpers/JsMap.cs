/*
 * Wraps a native JavaScript Map behind a typed C# API. Every operation is inline script run
 * against the one private map object. Keys therefore follow Map's SameValueZero rule, so two
 * distinct key objects with equal content are different keys. Iteration follows insertion order.
 */
using H5;
using System.Collections.Generic;

namespace Mosaik.FrontEnd.Helpers
{
    public class JsMap<TKey, TValue>
    {
        private readonly object _map;

        public JsMap() => _map = Script.Write<object>("new Map()");

        public bool ContainsKey(TKey key) => Script.Write<bool>("{0}.has({1})", _map, key);

        public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> keys)
        {
            foreach (var k in keys)
                Add(k);
        }

        public void Remove(TKey key) => Script.Write("{0}.delete({1})", _map, key);

        /// <summary>
        /// Removal goes by key alone. Returns true only when the key was present.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (ContainsKey(item.Key))
            {
                Script.Write("{0}.delete({1})", _map, item.Key);

                return true;
            }

            return false;
        }

        public void RemoveRange(IEnumerable<KeyValuePair<TKey, TValue>> keys)
        {
            foreach (var k in keys)
                Remove(k);
        }

        public void Add(TKey key, TValue value) => Script.Write("{0}.set({1}, {2})", _map, key, value);

        public void Add(KeyValuePair<TKey, TValue> item) => Script.Write("{0}.set({1}, {2})", _map, item.Key, item.Value);

        public int Count => Script.Write<int>("{0}.size", _map);

        public bool IsReadOnly => false;

        internal void Clear() => Script.Write("{0}.clear()", _map);

        internal bool Any() => Script.Write<bool>("{0}.size > 0", _map);

        /// <summary>
        /// Gives the earliest-inserted key because Map iterates in insertion order. On an empty map
        /// the value is undefined.
        /// </summary>
        internal string First() => Script.Write<string>("{0}.keys().next().value", _map);

        /// <summary>
        /// get alone returns undefined for a missing key, so has decides the result. A missing key
        /// yields default and false.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            if (ContainsKey(key))
            {
                value = Script.Write<TValue>("{0}.get({1})", _map, key);
                return true;
            }
            value = default;
            return false;
        }

        public TValue this[TKey key]
        {
            // A missing key gives undefined rather than an exception.
            get => Script.Write<TValue>("{0}.get({1})", _map, key);
            set => Script.Write<TValue>("{0}.set({1}, {2})", _map, key, value);
        }

        public IEnumerable<KeyValuePair<TKey, TValue>> Entries()
        {
            // The iterator yields [key, value] arrays lazily, so later map changes show during
            // enumeration. Once the iterator is done its value is undefined, which ends the loop.
            var entries = Script.Write<object>("{0}[Symbol.iterator]()", _map);
            while (true)
            {
                var entry = Script.Write<object>("{0}.next().value", entries);
                if (!Script.IsDefined(entry))
                    break;

                var key = Script.Write<TKey>("{0}[0]", entry);
                var value = Script.Write<TValue>("{0}[1]", entry);
                yield return new KeyValuePair<TKey, TValue>(key, value);
            }
        }
    }
}
