/*
 * Wraps an array of Setting objects that are looked up by exact, case-sensitive name. Get and
 * AddProperty create missing entries by copying into a longer array, and AddProperty overwrites
 * the value and type of an existing entry in place. The typed getters parse the stored string.
 * Lookup and enumeration treat a null array as empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Mosaik.Schema
{
    /// <summary>The options of a scheduled task or AI model as the server sends and accepts them.</summary>
    [Newtonsoft.Json.JsonObject]
    public sealed class SettingsHolder : IEnumerable<Setting>
    {
        public Setting[] Settings { get; set; } = Array.Empty<Setting>();

        public SettingsHolder() { }

        public SettingsHolder(Setting[] settings) { Settings = settings ?? Array.Empty<Setting>(); }

        public bool TryGet(string name, out Setting setting)
        {
            setting = Settings?.FirstOrDefault(s => s.Name == name);
            return setting != null;
        }

        /// <summary>The option of that name, added (empty) when there is none yet.</summary>
        public Setting Get(string name)
        {
            if (TryGet(name, out var s)) return s;
            // Reading through Get adds a string-typed entry with a null value when none exists, so
            // it changes Settings.
            return AddProperty(name, null, "string");
        }

        public Setting AddProperty(string name, string value, string type)
        {
            if (TryGet(name, out var existing))
            {
                existing.Value = value;
                existing.Type = type;
                return existing;
            }
            var setting = new Setting { Name = name, Value = value, Type = type };
            // Appending builds a new array, so an array read from Settings earlier will not show
            // the new entry.
            Settings = (Settings ?? Array.Empty<Setting>()).Append(setting).ToArray();
            return setting;
        }

        /// <summary>
        /// Missing or unparsable values give null: "True" parses to true but "yes" gives null, and
        /// "12" gives 12 but "1.5" gives null.
        /// </summary>
        public bool? GetBoolValue(string name) => TryGet(name, out var s) && bool.TryParse(s.Value, out var b) ? b : (bool?)null;

        public int? GetIntValue(string name) => TryGet(name, out var s) && int.TryParse(s.Value, out var i) ? i : (int?)null;

        public IEnumerator<Setting> GetEnumerator() => ((IEnumerable<Setting>)(Settings ?? Array.Empty<Setting>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
