/*
 * Wraps a native JavaScript Set of strings, with each method a single script call on the private
 * set. Adding a string that is already present, or removing an absent one, changes nothing. First
 * returns the earliest-added string, or undefined when the set is empty.
 */
using H5;
using System.Collections.Generic;

namespace Mosaik.FrontEnd.Helpers
{
    internal class JsSet
    {
        private readonly object _set;

        public JsSet() => _set = Script.Write<object>("new Set()");

        public bool Contains(string key) => Script.Write<bool>("{0}.has({1})", _set, key);

        public void Add(string key) => Script.Write("{0}.add({1})", _set, key);

        public void AddRange(IEnumerable<string> keys)
        {
            foreach (var k in keys)
                Add(k);
        }

        public void Remove(string key) => Script.Write("{0}.delete({1})", _set, key);

        public void RemoveRange(IEnumerable<string> keys)
        {
            foreach (var k in keys)
                Remove(k);
        }

        internal void Clear() => Script.Write("{0}.clear()", _set);

        internal bool Any() => Script.Write<bool>("{0}.size > 0", _set);

        internal string First() => Script.Write<string>("{0}.keys().next().value", _set);
    }
}
