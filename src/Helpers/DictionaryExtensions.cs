using System;
using System.Collections.Generic;

namespace Mosaik
{
    public static class DictionaryExtensions
    {
        /// <summary>The value under the key; made with the factory and stored first when missing.</summary>
        public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> factory)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = factory(key);
                dictionary[key] = value;
            }
            return value;
        }
    }
}
