// Stand-in for the Tesserae UI library: tooltips and popups next to an element (Tesserae's wrapper of tippy.js), drawn with plain DOM.
using System;
using System.Collections.Generic;
using static H5.Core.dom;

namespace Tesserae
{
    public static partial class Tippy
    {
        private sealed class Attached
        {
            public Func<HTMLElement> Content;
            public TooltipPlacement Placement;
            public int Delay, MaxWidth;
            public string Theme;
            public bool Interactive;
            public Action Hide;
            public double Timer;
        }

        private static readonly Dictionary<HTMLElement, Attached> _attached = new();
        private static readonly List<Action> _open = new();

        internal static void Attach(HTMLElement target, Func<HTMLElement> content, TooltipPlacement placement, int delay, int maxWidth, string theme, bool interactive = false)
        {
            if (_attached.TryGetValue(target, out var existing))
            {
                existing.Content = content; existing.Placement = placement; existing.Delay = delay; existing.MaxWidth = maxWidth; existing.Theme = theme; existing.Interactive = interactive;
                return;
            }
            var a = new Attached { Content = content, Placement = placement, Delay = delay, MaxWidth = maxWidth, Theme = theme, Interactive = interactive };
            _attached[target] = a;
            TssDom.On(target, "mouseenter", e =>
            {
                if (!_attached.ContainsKey(target)) return;
                window.clearTimeout(a.Timer);
                a.Timer = window.setTimeout(_ =>
                {
                    if (a.Hide != null || !TssDom.IsMounted(target)) return;
                    var content = a.Content();
                    ShowFor(target, content, out a.Hide, TooltipAnimation.None, a.Placement, 0, 0, a.MaxWidth, false, a.Theme, a.Interactive, null, () => a.Hide = null);
                    // An interactive popup stays while the pointer is over it, and hides as the pointer leaves it, as it does leaving the target.
                    if (!a.Interactive) return;
                    TssDom.On(content.parentElement, "mouseenter", __ => window.clearTimeout(a.Timer));
                    TssDom.On(content.parentElement, "mouseleave", __ => { window.clearTimeout(a.Timer); a.Timer = window.setTimeout(___ => { a.Hide?.Invoke(); }, 300); });
                }, Math.Max(a.Delay, 1));
            });
            TssDom.On(target, "mouseleave", e =>
            {
                window.clearTimeout(a.Timer);
                if (a.Interactive) a.Timer = window.setTimeout(_ => { a.Hide?.Invoke(); }, 300);
                else a.Hide?.Invoke();
            });
            TssDom.On(target, "mousedown", e => { window.clearTimeout(a.Timer); a.Hide?.Invoke(); });
        }

        internal static void Detach(HTMLElement target)
        {
            if (_attached.TryGetValue(target, out var a)) { a.Hide?.Invoke(); _attached.Remove(target); }
        }

        public static void ShowFor(IComponent target, IComponent content, out Action hide, TooltipAnimation animation = TooltipAnimation.None, TooltipPlacement placement = TooltipPlacement.Top, int delayShow = 0, int delayHide = 0, int maxWidth = 350, bool arrow = false, string theme = null, bool allowHTML = false, Action onHiding = null, Action onHidden = null)
            => ShowFor(target.Render(), content.Render(), out hide, animation, placement, delayShow, delayHide, maxWidth, arrow, theme, true, onHiding, onHidden);

        /// <summary>
        /// The animation, delayShow, delayHide and arrow arguments are ignored in this stub, which
        /// shows the popup at once and with no arrow; Tesserae hands them to tippy.js, which
        /// honours them.
        /// </summary>
        public static void ShowFor(HTMLElement target, HTMLElement content, out Action hide, TooltipAnimation animation = TooltipAnimation.None, TooltipPlacement placement = TooltipPlacement.Top, int delayShow = 0, int delayHide = 0, int maxWidth = 350, bool arrow = false, string theme = null, bool allowHTML = true, Action onHiding = null, Action onHidden = null)
            => hide = Open(target, content, placement, maxWidth, theme, onHiding, onHidden, null);

        // Shows content next to target and returns what hides it; a click outside both hides it
        // unless hideOnClickOutside says no.
        private static Action Open(HTMLElement target, HTMLElement content, TooltipPlacement placement, int maxWidth, string theme, Action onHiding, Action onHidden, Func<bool> hideOnClickOutside)
        {
            var popup = TssDom.Div("tss-tippy" + (string.IsNullOrEmpty(theme) ? "" : " tss-tippy-" + theme));
            popup.style.maxWidth = maxWidth > 0 ? TssDom.Px(maxWidth) : "";
            popup.appendChild(content);
            document.body.appendChild(popup);
            Position(target, popup, placement);

            bool hidden = false;
            Action doHide = null;
            Action<Event> outside = null;
            doHide = () =>
            {
                if (hidden) return;
                hidden = true;
                onHiding?.Invoke();
                _open.Remove(doHide);
                document.removeEventListener("mousedown", outside);
                popup.remove();
                onHidden?.Invoke();
            };
            outside = e =>
            {
                var t = e.target as Node;
                if (t != null && (popup.contains(t) || target.contains(t))) return;
                if (hideOnClickOutside == null || hideOnClickOutside()) doHide();
            };
            window.setTimeout(_ => { if (!hidden) document.addEventListener("mousedown", outside); }, 1);
            _open.Add(doHide);
            return doHide;
        }

        public static void ShowFor(IComponent target, HTMLElement content, out Action hide, TooltipAnimation animation = TooltipAnimation.None, TooltipPlacement placement = TooltipPlacement.Top, int delayShow = 0, int delayHide = 0, int maxWidth = 350, bool arrow = false, string theme = null, bool allowHTML = false, Action onHiding = null, Action onHidden = null)
            => ShowFor(target.Render(), content, out hide, animation, placement, delayShow, delayHide, maxWidth, arrow, theme, true, onHiding, onHidden);

        public static void ShowFor(HTMLElement target, IComponent content, out Action hide, TooltipAnimation animation = TooltipAnimation.None, TooltipPlacement placement = TooltipPlacement.Top, int delayShow = 0, int delayHide = 0, int maxWidth = 350, bool arrow = false, string theme = null, bool allowHTML = false, Action onHiding = null, Action onHidden = null)
            => ShowFor(target, content.Render(), out hide, animation, placement, delayShow, delayHide, maxWidth, arrow, theme, true, onHiding, onHidden);

        public static void HideAll()
        {
            foreach (var h in _open.ToArray()) h();
        }

        /// <summary>
        /// Only a Top placement moves below its target when it lacks room above, and other
        /// placements are just clamped inside the window; tippy.js, through Popper, flips any
        /// placement that lacks room.
        /// </summary>
        private static void Position(HTMLElement target, HTMLElement popup, TooltipPlacement placement)
        {
            var r = target.getBoundingClientRect();
            var p = popup.getBoundingClientRect();
            double top, left;
            var name = placement.ToString();
            if (name.StartsWith("Bottom")) { top = r.bottom + 6; left = Align(name, r.left, r.width, p.width); }
            else if (name.StartsWith("Left")) { left = r.left - p.width - 6; top = AlignV(name, r.top, r.height, p.height); }
            else if (name.StartsWith("Right")) { left = r.right + 6; top = AlignV(name, r.top, r.height, p.height); }
            else
            {
                top = r.top - p.height - 6;
                left = Align(name, r.left, r.width, p.width);
                if (top < 0) top = r.bottom + 6;
            }
            // A tooltip that allows overflow stays next to its target even past the window's edge.
            if (!target.hasAttribute("data-tss-tooltip-allow-overflow"))
            {
                left = Math.Max(4, Math.Min(left, window.innerWidth - p.width - 4));
                top = Math.Max(4, Math.Min(top, window.innerHeight - p.height - 4));
            }
            popup.style.left = TssDom.Px(left);
            popup.style.top = TssDom.Px(top);
        }

        private static double Align(string name, double start, double size, double own) =>
            name.EndsWith("Start") ? start : name.EndsWith("End") ? start + size - own : start + (size - own) / 2;

        private static double AlignV(string name, double start, double size, double own) =>
            name.EndsWith("Start") ? start : name.EndsWith("End") ? start + size - own : start + (size - own) / 2;
    }
}
