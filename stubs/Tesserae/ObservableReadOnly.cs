// Stand-in for the Tesserae UI library: an observable value that only its owner can change.
using System.Collections.Generic;

namespace Tesserae
{
    public class ReadOnlyObservable<T> : IObservable<T>
    {
        private readonly IEqualityComparer<T> _comparer;
        private T _value;
        private event ObservableEvent.ValueChanged<T> ValueChanged;

        public ReadOnlyObservable(T value = default, IEqualityComparer<T> comparer = null)
        {
            _value = value;
            _comparer = comparer ?? EqualityComparer<T>.Default;
        }

        public T Value => _value;
        public T CurrentValue => _value;

        // Observers are called at once with the value, and again on each change.
        public void Observe(ObservableEvent.ValueChanged<T> valueGetter)
        {
            ValueChanged += valueGetter;
            valueGetter(_value);
        }

        public void ObserveFutureChanges(ObservableEvent.ValueChanged<T> valueGetter) => ValueChanged += valueGetter;

        public void StopObserving(ObservableEvent.ValueChanged<T> valueGetter) => ValueChanged -= valueGetter;

        // Observers are told only when the new value differs from the old one.
        protected void SetValue(T value)
        {
            if (_comparer.Equals(_value, value)) return;
            _value = value;
            RaiseOnValueChanged();
        }

        protected void RaiseOnValueChanged() => ValueChanged?.Invoke(_value);
    }
}
