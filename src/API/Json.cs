/*
 * Converts between .NET objects and the JSON text the server exchanges, using one shared setting;
 * REQ sends bodies through Stringify and reads answers through Parse.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mosaik.API
{
    /// <summary>JSON as the server writes and reads it (Newtonsoft).</summary>
    public static class Json
    {
        /// <summary>
        /// Null properties are written out, and enums are written and read by name instead of
        /// number.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() },
        };

        public static T Parse<T>(string json)
        {
            if (typeof(T) == typeof(string))
            {
                // Plain text answers stay as they are; a JSON string literal is unquoted.
                if (json is object && json.Length > 1 && json[0] == '"' && json[json.Length - 1] == '"')
                {
                    // If the quoted text is not valid JSON, the raw text, quotes included, is
                    // returned.
                    try { return (T)(object)JsonConvert.DeserializeObject<string>(json, Settings); } catch (JsonException) { }
                }
                return (T)(object)json;
            }
            // Empty or whitespace text gives default: null, 0 or false.
            if (string.IsNullOrWhiteSpace(json)) return default;
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static object Parse(string json, Type type) => string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject(json, type, Settings);

        public static string Stringify(object value) => JsonConvert.SerializeObject(value, Settings);

        /// <summary>
        /// Empty text gives null instead of a parse error.
        /// </summary>
        public static JObject ParseJObject(this string json) => string.IsNullOrWhiteSpace(json) ? null : JObject.Parse(json);
    }
}
