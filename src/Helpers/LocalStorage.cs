/*
 * Reads and writes the browser's localStorage under keys built by Key, storing plain strings,
 * booleans or JSON values. Set with null removes the key, so null is never written as text.
 */
using System.Collections.Generic;
using H5;
using Newtonsoft.Json;

namespace Mosaik.Helpers
{
    /// <summary>The browser's window.localStorage, with every key prefixed by the app name so apps on one origin keep apart.</summary>
    public static class LocalStorage
    {
        /// <summary>
        /// Set this before the first read or write; changing it later switches to a different set
        /// of keys. When it is empty, keys still get the colon, e.g. ":theme".
        /// </summary>
        public static string AppName { get; set; } = "";

        /// <summary>
        /// With AppName "Demo" and key "theme", this gives "Demo:theme".
        /// </summary>
        private static string Key(string key) => AppName + ":" + key;

        public static string Get(string key) => Script.Write<string>("window.localStorage.getItem({0})", Key(key));

        public static void Set(string key, string value)
        {
            if (value is null) Clear(key);
            else Script.Write("window.localStorage.setItem({0}, {1})", Key(key), value);
        }

        public static void Clear(string key) => Script.Write("window.localStorage.removeItem({0})", Key(key));

        /// <summary>
        /// A missing key, or any text other than true or false in any letter case, reads as false.
        /// </summary>
        public static bool GetBool(string key) => bool.TryParse(Get(key), out var b) && b;

        public static void SetBool(string key, bool value) => Set(key, value ? "true" : "false");

        /// <summary>Values kept as JSON: <c>LocalStorage.Saved.Json["UserName"] = "Ann"</c>.</summary>
        public static SavedValues Saved { get; } = new SavedValues();

        public sealed class SavedValues
        {
            public JsonValues Json { get; } = new JsonValues();
        }

        public sealed class JsonValues
        {
            public object this[string key]
            {
                get
                {
                    var raw = Get(key);
                    // Deserializes without a target type, so callers cannot rely on getting back
                    // the type they stored; a missing key gives null.
                    return raw is null ? null : JsonConvert.DeserializeObject(raw);
                }
                set => Set(key, value is null ? null : JsonConvert.SerializeObject(value));
            }
        }
    }
}
