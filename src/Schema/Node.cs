using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UID;

namespace Mosaik.Schema
{
    /// <summary>
    /// A node of the graph as the server sends it: UID, Type and Timestamp, and every other field
    /// of the node's schema as a property of the same JSON object (e.g. "Name", "Email").
    /// </summary>
    public class Node : NodeOrEdge
    {
        public Node() { }

        /// <summary>A node made on the client, e.g. a stand-in for a well-known group.</summary>
        public Node(UID128 uid, string type, string name, string description)
        {
            UID = uid;
            Type = type;
            this["Name"] = name;
            this["Description"] = description;
        }

        public UID128 UID { get; set; }
        public string Type { get; set; }
        /// <summary>The node's schema: the name of its type.</summary>
        [JsonIgnore]
        public string Schema => Type;
        public DateTime Timestamp { get; set; }

        /// <summary>The node's edges, when the server sends them along.</summary>
        public NodeEdge[] Edges { get; set; } = new NodeEdge[0];
        public bool ShouldSerializeEdges() => Edges?.Length > 0;

        /// <summary>Every other field, by name: JSON values (JToken) as read, or plain values set by code.</summary>
        [JsonExtensionData]
        public IDictionary<string, object> Fields { get; set; } = new Dictionary<string, object>();

        /// <summary>A field as plain values: text, numbers, booleans, object[] for lists and Dictionary&lt;string, object&gt; for objects.</summary>
        [JsonIgnore]
        public object this[string field]
        {
            get => TryGetToken(field, out var token) ? ToPlain(token) : null;
            set => Fields[field] = value is null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        public bool HasOwnProperty(string field)
        {
            switch (field)
            {
                case nameof(UID): return !UID128.IsNull(UID);
                case nameof(Type): return Type is object;
                case nameof(Timestamp): return true;
            }
            return Fields != null && Fields.ContainsKey(field);
        }

        private static object ToPlain(JToken token)
        {
            switch (token)
            {
                case JObject obj:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in obj.Properties()) dict[p.Name] = ToPlain(p.Value);
                    return dict;
                case JArray arr:
                    var list = new object[arr.Count];
                    for (int i = 0; i < arr.Count; i++) list[i] = ToPlain(arr[i]);
                    return list;
                case JValue v:
                    return v.Value;
                default:
                    return null;
            }
        }

        private bool TryGetToken(string field, out JToken token)
        {
            token = null;
            if (Fields is null || !Fields.TryGetValue(field, out var value) || value is null) return false;
            token = value as JToken ?? JToken.FromObject(value);
            return token.Type != JTokenType.Null && token.Type != JTokenType.Undefined;
        }

        public override string GetString(string field)
        {
            switch (field)
            {
                case nameof(UID): return UID128.IsNull(UID) ? null : UID.ToString();
                case nameof(Type): return Type;
            }
            if (!TryGetToken(field, out var token)) return null;
            switch (token.Type)
            {
                case JTokenType.String: return (string)token;
                case JTokenType.Date: return token.Value<DateTime>().ToString("o", CultureInfo.InvariantCulture);
                case JTokenType.Boolean: return (bool)token ? "true" : "false";
                case JTokenType.Integer:
                case JTokenType.Float: return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
                case JTokenType.Object:
                case JTokenType.Array: return token.ToString(Formatting.None);
                default: return token.ToString();
            }
        }

        public UID128 GetUID128(string field)
        {
            var text = GetString(field);
            return string.IsNullOrEmpty(text) ? default : new UID128(text);
        }

        public bool GetBool(string field)
        {
            if (!TryGetToken(field, out var token)) return false;
            if (token.Type == JTokenType.Boolean) return (bool)token;
            if (token.Type == JTokenType.String) return bool.TryParse((string)token, out var b) && b;
            if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float) return (double)token != 0;
            return false;
        }

        public float GetFloat(string field)
        {
            if (!TryGetToken(field, out var token)) return 0;
            if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float) return (float)token;
            return float.TryParse(GetString(field), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : 0;
        }

        /// <summary>Time fields travel as ISO 8601 text; a missing or unreadable one is DateTime.MinValue.</summary>
        public DateTime GetTime(string field)
        {
            if (field == nameof(Timestamp)) return Timestamp;
            if (!TryGetToken(field, out var token)) return default;
            if (token.Type == JTokenType.Date) return token.Value<DateTime>();
            if (token.Type == JTokenType.String && DateTime.TryParse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d)) return d;
            if (token.Type == JTokenType.Integer) return DateTimeOffset.FromUnixTimeMilliseconds((long)token).UtcDateTime;
            return default;
        }

        /// <summary>Reads a field as T without checking that it holds a T; a missing field gives default(T).</summary>
        public override T UnsafeGetAs<T>(string field)
        {
            UnsafeTryGetAs<T>(field, out var value);
            return value;
        }

        public bool UnsafeTryGetAs<T>(string field, out T value)
        {
            value = default;
            switch (field)
            {
                case nameof(UID): if (UID128.IsNull(UID)) return false; value = JToken.FromObject(UID).ToObject<T>(); return true;
                case nameof(Type): if (Type is null) return false; value = JToken.FromObject(Type).ToObject<T>(); return true;
                case nameof(Timestamp): value = JToken.FromObject(Timestamp).ToObject<T>(); return true;
            }
            if (!TryGetToken(field, out var token)) return false;
            try
            {
                // As object, a field is what JS would hold: a plain value, dictionary or array.
                value = typeof(T) == typeof(object) ? (T)ToPlain(token) : token.ToObject<T>();
                return true;
            }
            catch (Exception e) when (e is JsonException || e is InvalidCastException || e is FormatException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>The system a node came from (e.g. "Outlook", "Computer"), held in its "Source" field.</summary>
        public bool TryGetSource(out string source)
        {
            source = GetString("Source");
            return !string.IsNullOrWhiteSpace(source);
        }
    }
}
