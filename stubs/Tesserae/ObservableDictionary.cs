// Stand-in for the Tesserae UI library: a dictionary whose observers are told of every change.
using System.Collections;
using System.Collections.Generic;

namespace Tesserae
{
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>, IObservable<IReadOnlyDictionary<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> _dict = new Dictionary<TKey, TValue>();
        private event ObservableEvent.ValueChanged<IReadOnlyDictionary<TKey, TValue>> ValueChanged;

        private readonly bool _forceUpdateOnInsert;

        // With forceUpdateOnInsert, setting a key to the value it already has still tells the observers.
        public ObservableDictionary(bool forceUpdateOnInsert = false) => _forceUpdateOnInsert = forceUpdateOnInsert;

        public ObservableDictionary(IEnumerable<KeyValuePair<TKey, TValue>> values, bool forceUpdateOnInsert = false) : this(forceUpdateOnInsert)
        {
            foreach (var kv in values) _dict[kv.Key] = kv.Value;
        }

        public IReadOnlyDictionary<TKey, TValue> Value => _dict;

        public void Observe(ObservableEvent.ValueChanged<IReadOnlyDictionary<TKey, TValue>> valueGetter)
        {
            ValueChanged += valueGetter;
            valueGetter(Value);
        }

        public void ObserveFutureChanges(ObservableEvent.ValueChanged<IReadOnlyDictionary<TKey, TValue>> valueGetter) => ValueChanged += valueGetter;

        public void StopObserving(ObservableEvent.ValueChanged<IReadOnlyDictionary<TKey, TValue>> valueGetter) => ValueChanged -= valueGetter;

        private void Changed() => ValueChanged?.Invoke(Value);

        public TValue this[TKey key]
        {
            get => _dict[key];
            set
            {
                if (!_forceUpdateOnInsert && _dict.TryGetValue(key, out var old) && EqualityComparer<TValue>.Default.Equals(old, value)) return;
                _dict[key] = value;
                Changed();
            }
        }

        public ICollection<TKey> Keys => _dict.Keys;
        public ICollection<TValue> Values => _dict.Values;
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => _dict.Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => _dict.Values;
        public int Count => _dict.Count;
        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value) { _dict.Add(key, value); Changed(); }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool Remove(TKey key)
        {
            if (!_dict.Remove(key)) return false;
            Changed();
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_dict).Contains(item) && Remove(item.Key);

        public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> values)
        {
            foreach (var kv in values) _dict[kv.Key] = kv.Value;
            Changed();
        }

        public void Clear()
        {
            if (_dict.Count == 0) return;
            _dict.Clear();
            Changed();
        }

        // Swaps the whole content and tells observers once.
        public void ReplaceAll(IEnumerable<KeyValuePair<TKey, TValue>> values)
        {
            _dict.Clear();
            foreach (var kv in values) _dict[kv.Key] = kv.Value;
            Changed();
        }

        public bool ContainsKey(TKey key) => _dict.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => _dict.TryGetValue(key, out value);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_dict).Contains(item);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_dict).CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _dict.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _dict.GetEnumerator();
    }
}
