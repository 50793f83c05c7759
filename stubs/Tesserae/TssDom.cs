// Stand-in for the Tesserae UI library: small DOM helpers the components share.
using System;
using System.Collections.Generic;
using H5;
using static H5.Core.dom;

namespace Tesserae
{
    internal static class TssDom
    {
        public static HTMLElement El(string tag, string cls = null)
        {
            var el = document.createElement(tag);
            if (!string.IsNullOrEmpty(cls)) el.className = cls;
            return el;
        }

        public static HTMLDivElement Div(string cls = null) => (HTMLDivElement)El("div", cls);
        public static HTMLSpanElement Span(string cls = null) => (HTMLSpanElement)El("span", cls);

        public static void Css(HTMLElement el, string prop, string value)
        {
            if (string.IsNullOrEmpty(value)) el.style.removeProperty(prop);
            else el.style.setProperty(prop, value);
        }

        public static void On(HTMLElement el, string type, Action<Event> handler) => el.addEventListener(type, handler);

        public static void ClearChildren(HTMLElement el)
        {
            while (el.lastChild != null) el.removeChild(el.lastChild);
        }

        public static void SetChildren(HTMLElement el, params HTMLElement[] children)
        {
            ClearChildren(el);
            foreach (var c in children) if (c != null) el.appendChild(c);
        }

        public static string Px(double v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture) + "px";

        // Mounted / removed notifications through one MutationObserver on the document.
        private static readonly List<(HTMLElement el, Action action)> _whenMounted = new();
        private static readonly List<(HTMLElement el, Action action)> _whenRemoved = new();
        private static bool _observing;

        public static bool IsMounted(HTMLElement el) => el != null && document.body != null && document.body.contains(el);

        public static void WhenMounted(HTMLElement el, Action action)
        {
            if (IsMounted(el)) { action(); return; }
            _whenMounted.Add((el, action));
            EnsureObserver();
        }

        public static void WhenRemoved(HTMLElement el, Action action)
        {
            if (!IsMounted(el))
            {
                // Wait until it is first mounted, then watch for its removal.
                WhenMounted(el, () => { _whenRemoved.Add((el, action)); EnsureObserver(); });
                return;
            }
            _whenRemoved.Add((el, action));
            EnsureObserver();
        }

        // Forgets pending mount callbacks of elements that were dropped without ever being shown.
        public static void DropDetached()
        {
            _whenMounted.RemoveAll(p => p.el.parentElement == null && !IsMounted(p.el));
        }

        private static void EnsureObserver()
        {
            if (_observing) return;
            _observing = true;
            Script.Write("new MutationObserver(function(){ {0}(); }).observe(document, { childList: true, subtree: true });", (Action)Check);
        }

        private static void Check()
        {
            if (_whenMounted.Count > 0)
            {
                var ready = new List<Action>();
                for (int i = _whenMounted.Count - 1; i >= 0; i--)
                {
                    if (IsMounted(_whenMounted[i].el)) { ready.Insert(0, _whenMounted[i].action); _whenMounted.RemoveAt(i); }
                }
                foreach (var a in ready) Run(a);
            }
            if (_whenRemoved.Count > 0)
            {
                var gone = new List<Action>();
                for (int i = _whenRemoved.Count - 1; i >= 0; i--)
                {
                    if (!IsMounted(_whenRemoved[i].el)) { gone.Insert(0, _whenRemoved[i].action); _whenRemoved.RemoveAt(i); }
                }
                foreach (var a in gone) Run(a);
            }
        }

        private static void Run(Action a)
        {
            try { a(); } catch (Exception e) { console.error(e.ToString()); }
        }
    }
}
