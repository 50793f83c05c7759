/*
 * Finds a task setting by name, ignoring case and returning the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mosaik.Schema
{
    public static class TaskSettingExtensions
    {
        /// <summary>Finds a task's setting by name (ignoring case).</summary>
        public static bool TryGet(this IEnumerable<TaskSetting> settings, string name, out TaskSetting setting)
        {
            // A null sequence or no match gives null and false, and a null entry never counts as
            // found; "timeout" finds a setting named "Timeout".
            setting = settings?.FirstOrDefault(s => string.Equals(s?.Name, name, StringComparison.OrdinalIgnoreCase));
            return setting is object;
        }
    }
}
