// Stand-in for the Tesserae UI library: an observable value anyone holding it can set.
using System;
using System.Collections.Generic;

namespace Tesserae
{
    public class SettableObservable<T> : ReadOnlyObservable<T>
    {
        public SettableObservable(T value = default, IEqualityComparer<T> comparer = null) : base(value, comparer) { }

        public new T Value
        {
            get => base.Value;
            set => SetValue(value);
        }

        // Changes the value in place (e.g. a field of it) and tells the observers.
        public void Update(Action<T> update)
        {
            update(Value);
            RaiseOnValueChanged();
        }
    }
}
