// Stand-in for the Tesserae UI library: a value that may be absent.
using System.Collections.Generic;

namespace Tesserae
{
    public readonly struct Optional<T>
    {
        private readonly T _value;

        public Optional(T value, bool hasValue = true)
        {
            _value = value;
            HasValue = hasValue;
        }

        public bool HasValue { get; }

        public T Value => HasValue ? _value : throw new System.InvalidOperationException("Optional has no value");

        public bool TryGetValue(out T value)
        {
            value = _value;
            return HasValue;
        }

        public static implicit operator Optional<T>(T value) => new Optional<T>(value, true);

        public override bool Equals(object obj) => obj is Optional<T> o && o.HasValue == HasValue && EqualityComparer<T>.Default.Equals(o._value, _value);
        public override int GetHashCode() => HasValue ? EqualityComparer<T>.Default.GetHashCode(_value) : 0;
        public override string ToString() => HasValue ? _value?.ToString() : "";
    }
}
