// Stand-in for the Tesserae UI library: the parameters of a route (its ":name" segments and query).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Tesserae
{
    public sealed class Parameters : IReadOnlyDictionary<string, string>
    {
        private readonly Dictionary<string, string> _values;

        public Parameters() => _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Parameters(IDictionary<string, string> values) : this()
        {
            if (values != null) foreach (var kv in values) _values[kv.Key] = kv.Value;
        }

        public string this[string key] => _values[key];

        public bool TryGetValue(string key, out string value) => _values.TryGetValue(key, out value);
        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public Parameters With(string key, string value)
        {
            _values[key] = value;
            return this;
        }

        public Parameters Remove(string key)
        {
            _values.Remove(key);
            return this;
        }

        public int Count => _values.Count;
        public IEnumerable<string> Keys => _values.Keys;
        public IEnumerable<string> Values => _values.Values;
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _values.GetEnumerator();

        // The query form: "a=1&b=x%20y" (URI-encoded, "" when empty).
        public string ToQueryString()
        {
            var parts = new List<string>();
            foreach (var kv in _values)
                parts.Add(Uri.EscapeDataString(kv.Key) + (string.IsNullOrEmpty(kv.Value) ? "" : "=" + Uri.EscapeDataString(kv.Value)));
            return string.Join("&", parts);
        }
    }
}
