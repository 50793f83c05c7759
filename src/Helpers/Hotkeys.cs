// Binding over the hotkeys-js library (npm "hotkeys-js", page script node_modules/hotkeys-js/dist/hotkeys.min.js).
using System;
using H5;
using static H5.Core.dom;

namespace Mosaik
{
    /// <summary>Keyboard shortcuts in named scopes: only the bindings of the current scope fire.</summary>
    public static class Hotkeys
    {
        public sealed class Option
        {
            public string scope;
        }

        /// <summary>Binds keys such as "Control+f, Control+s"; the handler gets the key event and the library's handler info.</summary>
        public static void Bind(string keys, Option option, Action<KeyboardEvent, object> handler)
        {
            Script.Write("if (typeof hotkeys !== 'undefined') hotkeys({0}, { scope: {1} || 'all' }, (e, h) => {2}(e, h));",
                keys.ToLowerInvariant(), option?.scope, handler);
        }

        public static void SetScope(string scope) => Script.Write("if (typeof hotkeys !== 'undefined') hotkeys.setScope({0});", scope);

        public static void DeleteScope(string scope) => Script.Write("if (typeof hotkeys !== 'undefined') hotkeys.deleteScope({0});", scope);
    }
}
