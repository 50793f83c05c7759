// Stand-in for the UID library: 128-bit ids written as 22 base62 characters, held as their text.
using System;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace UID
{
    [JsonConverter(typeof(UIDJsonConverter))]
    public sealed class UID128 : IEquatable<UID128>, IComparable<UID128>
    {
        internal const string Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        public const int Length = 22;

        public static readonly UID128 Empty = new UID128(null);

        private readonly string _value;

        public UID128(string value)
        {
            _value = string.IsNullOrEmpty(value) ? null : value;
        }

        public static UID128 New()
        {
            var bytes = RandomNumberGenerator.GetBytes(Length);
            var chars = new char[Length];
            for (int i = 0; i < Length; i++) chars[i] = Alphabet[bytes[i] % Alphabet.Length];
            return new UID128(new string(chars));
        }

        public static bool IsNull(UID128 uid) => uid is null || uid._value is null;

        public static bool LooksValid(string value)
        {
            if (value is null || value.Length != Length) return false;
            foreach (var c in value) if (Alphabet.IndexOf(c) < 0) return false;
            return true;
        }

        public static bool IsValid(string value) => LooksValid(value);

        public static UID128 Parse(string value)
        {
            if (!LooksValid(value)) throw new FormatException($"Not a valid id: '{value}'");
            return new UID128(value);
        }

        public override string ToString() => _value ?? "";
        public bool Equals(UID128 other) => string.Equals(_value, other?._value, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is UID128 other && Equals(other);
        public override int GetHashCode() => _value is null ? 0 : _value.GetHashCode();
        public int CompareTo(UID128 other) => string.CompareOrdinal(_value, other?._value);

        // Ids compare by their text; a null reference equals only a null reference, so UID128.Empty (an id with no value) is not null.
        public static bool operator ==(UID128 a, UID128 b) => a is null || b is null ? ReferenceEquals(a, b) : string.Equals(a._value, b._value, StringComparison.Ordinal);
        public static bool operator !=(UID128 a, UID128 b) => !(a == b);
        public static explicit operator UID128(string value) => value is null ? null : new UID128(value);
        public static implicit operator string(UID128 uid) => uid?._value;
    }

    public readonly struct UID64 : IEquatable<UID64>
    {
        private readonly string _value;
        public UID64(string value) { _value = value; }
        public override string ToString() => _value ?? "";
        public bool Equals(UID64 other) => string.Equals(_value, other._value, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is UID64 other && Equals(other);
        public override int GetHashCode() => _value is null ? 0 : _value.GetHashCode();
    }

    internal sealed class UIDJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(UID128);
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            => reader.TokenType == JsonToken.Null ? null : new UID128(reader.Value?.ToString());
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var uid = (UID128)value;
            if (UID128.IsNull(uid)) writer.WriteNull(); else writer.WriteValue(uid.ToString());
        }
    }
}
