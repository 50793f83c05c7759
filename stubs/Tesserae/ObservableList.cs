// Stand-in for the Tesserae UI library: a list whose observers are told of every change.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Tesserae
{
    public class ObservableList<T> : IList<T>, IReadOnlyList<T>, IObservable<IReadOnlyList<T>>
    {
        private readonly List<T> _list;
        private event ObservableEvent.ValueChanged<IReadOnlyList<T>> ValueChanged;

        public ObservableList(params T[] initialValues) => _list = new List<T>(initialValues ?? new T[0]);

        public ObservableList(IEnumerable<T> initialValues) => _list = new List<T>(initialValues ?? new T[0]);

        public IReadOnlyList<T> Value => _list.AsReadOnly();

        public void Observe(ObservableEvent.ValueChanged<IReadOnlyList<T>> valueGetter)
        {
            ValueChanged += valueGetter;
            valueGetter(Value);
        }

        public void ObserveFutureChanges(ObservableEvent.ValueChanged<IReadOnlyList<T>> valueGetter) => ValueChanged += valueGetter;

        public void StopObserving(ObservableEvent.ValueChanged<IReadOnlyList<T>> valueGetter) => ValueChanged -= valueGetter;

        private void Changed() => ValueChanged?.Invoke(Value);

        public T this[int index]
        {
            get => _list[index];
            set { _list[index] = value; Changed(); }
        }

        public int Count => _list.Count;
        public bool IsReadOnly => false;

        public void Add(T item) { _list.Add(item); Changed(); }

        public void AddRange(IEnumerable<T> items) { _list.AddRange(items); Changed(); }

        public void Insert(int index, T item) { _list.Insert(index, item); Changed(); }

        public bool Remove(T item)
        {
            if (!_list.Remove(item)) return false;
            Changed();
            return true;
        }

        public void RemoveAt(int index) { _list.RemoveAt(index); Changed(); }

        public int RemoveAll(Predicate<T> match)
        {
            var removed = _list.RemoveAll(match);
            if (removed > 0) Changed();
            return removed;
        }

        public void Clear()
        {
            if (_list.Count == 0) return;
            _list.Clear();
            Changed();
        }

        // Swaps the whole content and tells observers once.
        public void ReplaceAll(IEnumerable<T> items)
        {
            _list.Clear();
            _list.AddRange(items);
            Changed();
        }

        public bool Contains(T item) => _list.Contains(item);
        public int IndexOf(T item) => _list.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => _list.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();
    }
}
