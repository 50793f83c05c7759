using System;
using System.Linq;

namespace Mosaik.Schema
{
    /// <summary>The options of a scheduled task or AI model as the server sends and accepts them.</summary>
    public sealed class SettingsHolder
    {
        public Setting[] Settings { get; set; } = Array.Empty<Setting>();

        public SettingsHolder() { }

        public SettingsHolder(Setting[] settings) { Settings = settings ?? Array.Empty<Setting>(); }

        public bool TryGet(string name, out Setting setting)
        {
            setting = Settings?.FirstOrDefault(s => s.Name == name);
            return setting != null;
        }

        /// <summary>The option of that name; null when there is none.</summary>
        public Setting Get(string name) => TryGet(name, out var s) ? s : null;
    }
}
