// Stand-in for the hosted support-chat widget the app embeds. That outside service can't be had here: the chat
// is kept as local state (who is signed in, the plan), and opening or closing it is written to console.debug.
using System;
using static H5.Core.dom;

namespace Mosaik.FrontEnd.Core
{
    public static class SupportChat
    {
        /// <summary>Set by windows that must never show the chat (the desktop search box).</summary>
        public static bool Disable { get; set; }

        public static bool IsActive { get; private set; }

        /// <summary>Raised for each iframe / link the widget adds to the page (the desktop app reroutes them).</summary>
        public static event Action<HTMLIFrameElement> OnIFrameCreated;
        public static event Action<HTMLAnchorElement> OnAnchorCreated;

        private static string _name;
        private static string _email;
        private static string _planType;
        private static bool _open;

        public static void Activate(string name, string email)
        {
            if (Disable) return;
            _name = name;
            _email = email;
            IsActive = true;
            console.debug($"[support-chat] active for {name} <{email}>");
        }

        public static void AddPlanType(object planType)
        {
            _planType = planType?.ToString();
            console.debug("[support-chat] plan " + _planType);
        }

        public static void OpenChat()
        {
            if (!IsActive || Disable) return;
            _open = true;
            console.debug($"[support-chat] open for {_name} <{_email}> (plan: {_planType ?? "unknown"})");
        }

        public static void CloseChat()
        {
            if (!_open) return;
            _open = false;
            console.debug("[support-chat] closed");
        }
    }
}
