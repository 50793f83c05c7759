// Stand-in for the Tesserae UI library: more members the code calls (icon class by weight, fade with a
// follow-up, a draggable split between stacked panes, progress as double, sections with a padding,
// the search box of a searchable list, components as finished tasks).
using System;
using System.Threading.Tasks;
using static H5.Core.dom;

namespace Tesserae
{
    public static partial class UI
    {
        /// <summary>A text block whose text is set as HTML when bindInnerHtml is true.</summary>
        public static TextBlock TextBlock(string text, bool bindInnerHtml) => new TextBlock(text, treatAsHTML: bindInnerHtml);

        /// <summary>An icon in the given colour.</summary>
        public static Icon Icon(UIcons icon, string c) => Icon(icon, foregroundColor: c);

        /// <summary>A span with the attributes and the given text.</summary>
        public static HTMLSpanElement Span(Attributes a, string text)
        {
            var span = Span(a);
            span.textContent = text;
            return span;
        }
    }

    public static class LayoutAndTextExtensions
    {
        extension(UIcons icon)
        {
            /// <summary>The CSS class of the icon in its regular weight.</summary>
            public string Regular => icon.ToClassName(UIconsWeight.Regular);
        }

        /// <summary>Fades the component out, then runs the follow-up once the fade has played.</summary>
        public static T Fade<T>(this T c, Action onFaded) where T : IComponent
        {
            var el = c.Render();
            el.style.transition = "opacity 0.3s";
            el.style.opacity = "0";
            window.setTimeout(_ =>
            {
                c.Fade();
                el.style.opacity = "";
                el.style.transition = "";
                onFaded?.Invoke();
            }, 300);
            return c;
        }

        /// <summary>Lets the user drag the splitter to change the bottom pane's height.</summary>
        public static HorizontalSplitView Resizable(this HorizontalSplitView view)
        {
            var root = view.Render();
            var splitter = root.children[1] as HTMLElement;
            var bottom = root.children[2] as HTMLElement;
            if (splitter == null || bottom == null) return view;
            splitter.style.cursor = "row-resize";
            double startY = 0, startHeight = 0;
            Action<Event> onMove = null, onUp = null;
            onMove = e =>
            {
                var me = (MouseEvent)e;
                var h = Math.Max(0, startHeight + (startY - me.clientY));
                bottom.style.flex = "0 0 auto";
                bottom.style.height = h + "px";
            };
            onUp = e =>
            {
                document.removeEventListener("mousemove", onMove);
                document.removeEventListener("mouseup", onUp);
            };
            splitter.addEventListener("mousedown", e =>
            {
                var me = (MouseEvent)e;
                startY = me.clientY;
                startHeight = bottom.getBoundingClientRect().As<DOMRect>().height;
                document.addEventListener("mousemove", onMove);
                document.addEventListener("mouseup", onUp);
                e.preventDefault();
            });
            return view;
        }

        /// <summary>OK and Cancel buttons; the modifiers restyle them.</summary>
        public static void OkCancel(this Dialog dialog, Action onOk, Func<Button, Button> okModifier = null, Func<Button, Button> cancelModifier = null)
            => dialog.OkCancel(onOk, null, okModifier, cancelModifier);

        public static TutorialModal OnHide(this TutorialModal modal, Action<TutorialModal> onHide) => modal.OnHide(() => onHide(modal));

        /// <summary>A tab whose header and content are made when first shown.</summary>
        public static Pivot Pivot(this Pivot pivot, string id, Func<IComponent> header, Func<IComponent> content) => pivot.Pivot(id, title: header, content: content);

        /// <summary>Key releases on the text block (when it or a child has the focus).</summary>
        public static TextBlock OnKeyUp(this TextBlock textBlock, ComponentEventHandler<TextBlock, KeyboardEvent> handler)
        {
            textBlock.Render().addEventListener("keyup", e => handler(textBlock, (KeyboardEvent)e));
            return textBlock;
        }

        /// <summary>Reads a CSS length ("120px", "50%", "10vh", "20vw", "1fr", "auto"); a bare number is pixels.</summary>
        public static UnitSize ToUnitSize(this string css)
        {
            var t = (css ?? "").Trim().ToLowerInvariant();
            if (t.Length == 0 || t == "auto") return UnitSize.Auto();
            (string suffix, UnitSize.Unit unit)[] units =
            {
                ("px", UnitSize.Unit.Pixels), ("%", UnitSize.Unit.Percent), ("vh", UnitSize.Unit.ViewportHeight),
                ("vw", UnitSize.Unit.ViewportWidth), ("fr", UnitSize.Unit.Fraction),
            };
            foreach (var (suffix, unit) in units)
                if (t.EndsWith(suffix) && double.TryParse(t.Substring(0, t.Length - suffix.Length), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n))
                    return new UnitSize(n, unit);
            return double.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var px) ? new UnitSize(px, UnitSize.Unit.Pixels) : UnitSize.Auto();
        }

        /// <summary>Runs the action on the component and hands the component on.</summary>
        public static T O<T>(this T c, Action<T> action) where T : IComponent { action(c); return c; }

        public static ProgressIndicator Progress(this ProgressIndicator indicator, double percent) => indicator.Progress((float)percent);

        /// <summary>The right pane takes the width of its content.</summary>
        public static SplitView RightIsSmaller(this SplitView view) => view.RightIsSmaller(UnitSize.Auto());

        public static T MarginTop<T>(this T c, UnitSize u) where T : IComponent => c.MT(u);

        /// <summary>A light colour picked from the text, the same for the same text.</summary>
        public static string LighterFor(this string key) => Colors.LighterFor(key);

        /// <summary>No padding.</summary>
        public static T P<T>(this T c) where T : IComponent => c.P(0);

        /// <summary>A section whose padding is given as CSS (empty keeps the default).</summary>
        public static SectionStack Section(this SectionStack stack, IComponent content, bool grow, bool customPadding, string padding)
        {
            stack.Section(content, grow, customPadding);
            if (!string.IsNullOrEmpty(padding) && content != null)
            {
                var section = content.Render().parentElement;
                if (section != null) section.style.padding = padding;
            }
            return stack;
        }

        /// <summary>Hands the list's search box to the caller.</summary>
        public static SearchableList<T> SearchBox<T>(this SearchableList<T> list, Action<SearchBox> withSearchBox) where T : ISearchableItem
        {
            list.CaptureSearchBox(out var sb);
            withSearchBox?.Invoke(sb);
            return list;
        }

        /// <summary>The component as a finished task of the named component type, e.g. AsTask&lt;IComponent&gt;().</summary>
        public static Task<T> AsTask<T>(this IComponent component) where T : IComponent => Task.FromResult((T)component);
    }
}
