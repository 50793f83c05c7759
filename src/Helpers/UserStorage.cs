/*
 * Keeps a client-side cache of the user's settings that serves every read. InitializeAsync fills
 * it once, and each write updates it locally first. Set and Clear then post the change in the
 * background when a user is signed in. ReceivedUpdate and ReceivedRemove change only the cache, so
 * changes made elsewhere are not posted back. Typed reads parse JSON, except for string, which
 * comes back untouched.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Tesserae;

namespace Mosaik.Helpers
{
    /// <summary>
    /// Small per-user key/value settings kept on the server (GET/POST user/storage), cached here after sign-in.
    /// Strings are stored as they are, anything else as JSON. Changes made in another window arrive over the
    /// websocket (ReceivedUpdate / ReceivedRemove).
    /// </summary>
    public static class UserStorage
    {
        /// <summary>
        /// Empty until InitializeAsync finishes, so reads before then return null or default.
        /// </summary>
        private static Dictionary<string, string> _values = new Dictionary<string, string>();

        public static async Task InitializeAsync()
        {
            // A failed or empty load leaves an empty cache instead of throwing, so the app carries
            // on with no saved settings.
            try
            {
                var all = await REQ.New("user", "storage").GetAsync<Dictionary<string, string>>();
                _values = all ?? new Dictionary<string, string>();
            }
            catch (Exception e)
            {
                H5.Core.dom.console.error("Failed to load user storage: " + e.Message);
                _values = new Dictionary<string, string>();
            }
        }

        public static string Get(string key) => _values.TryGetValue(key, out var v) ? v : null;

        public static T Get<T>(string key) => TryGet<T>(key, out var value) ? value : default;

        public static bool TryGet<T>(string key, out T value)
        {
            value = default;
            // A missing key and a stored null both count as absent.
            if (!_values.TryGetValue(key, out var raw) || raw is null) return false;
            // Strings are stored as they are, so they skip JSON parsing; plain text like abc would
            // not parse as JSON.
            if (typeof(T) == typeof(string))
            {
                value = (T)(object)raw;
                return true;
            }
            try
            {
                // Text that does not parse as T gives false instead of throwing; e.g. SetInt("n",
                // 5) stores "5", and TryGet<int> reads back 5.
                value = JsonConvert.DeserializeObject<T>(raw);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void Set(string key, string value)
        {
            if (value is null)
            {
                Clear(key);
                return;
            }
            // The cache changes before the post, so reads see the new value even if the post
            // fails.
            _values[key] = value;
            Send(key, value);
        }

        /// <summary>
        /// Uses the same format as the typed reads: SetBool("x", true) and Set("x", true) both
        /// store "true".
        /// </summary>
        public static void Set<T>(string key, T value) => Set(key, value is string s ? s : JsonConvert.SerializeObject(value));

        public static void Store(string key, string value) => Set(key, value);

        public static bool GetBool(string key) => bool.TryParse(Get(key), out var b) && b;

        public static void SetBool(string key, bool value) => Set(key, value ? "true" : "false");

        public static void SetInt(string key, int value) => Set(key, value.ToString());

        public static void Clear(string key)
        {
            _values.Remove(key);
            // Posts the key with a null Value.
            Send(key, null);
        }

        public static void ReceivedUpdate(string key, string value) => _values[key] = value;

        public static void ReceivedRemove(string key) => _values.Remove(key);

        private static void Send(string key, string value)
        {
            // A signed-out page keeps the value for this session only.
            if (string.IsNullOrEmpty(CurrentUser.AuthToken)) return;
            // Fire-and-forget: a failed post is not reported to the caller, and the cache is not
            // rolled back.
            REQ.New("user", "storage").WithBody(new UserStorageEntry { Key = key, Value = value }).PostAsync().FireAndForget();
        }

        private sealed class UserStorageEntry
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }
    }
}
