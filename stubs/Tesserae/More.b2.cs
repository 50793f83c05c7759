// Stand-in for the Tesserae UI library: more members the code calls (icon class by weight, fade with a
// follow-up, a draggable split between stacked panes, progress as double, sections with a padding,
// the search box of a searchable list, components as finished tasks).
using System;
using System.Threading.Tasks;
using static H5.Core.dom;

namespace Tesserae
{
    public static class MoreExtensionsB2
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

        public static ProgressIndicator Progress(this ProgressIndicator indicator, double percent) => indicator.Progress((float)percent);

        /// <summary>The right pane takes the width of its content.</summary>
        public static SplitView RightIsSmaller(this SplitView view) => view.RightIsSmaller(UnitSize.Auto());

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
