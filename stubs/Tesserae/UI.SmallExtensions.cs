// Stand-in for the Tesserae UI library: more members the code calls (a search box without the underline, items spread apart, closing a split view's side pane,
// a cancel button set up in place, text breadcrumbs, a round picture of a given size).
using System;

namespace Tesserae
{
    public static class SearchBoxUnderlineExtensions
    {
        public static SearchBox NotUnderlined(this SearchBox searchBox)
        {
            searchBox.Render().classList.remove("tss-searchbox-underlined");
            return searchBox;
        }
    }

    public static class JustifyContentExtensions
    {
        /// <summary>Spreads the items apart: first at the start, last at the end.</summary>
        public static T JustifyContent<T>(this T c) where T : IComponent => c.JustifyContent(ItemJustify.Between);
    }

    public static class SplitViewCloseExtensions
    {
        /// <summary>Closes the side pane: the splitter and the right pane are hidden, the left takes the room.</summary>
        public static SplitView Close(this SplitView splitView)
        {
            var root = splitView.Render();
            foreach (var cls in new[] { "tss-splitview-splitter", "tss-splitview-right" })
            {
                var el = root.querySelector(":scope > ." + cls);
                if (el != null) ((H5.Core.dom.HTMLElement)el).style.display = "none";
            }
            return splitView;
        }
    }

    public static class ProgressModalCancelExtensions
    {
        /// <summary>A cancel button that the caller sets up in place (text, look, when it shows).</summary>
        public static ProgressModal WithCancel(this ProgressModal modal, Action<Button> onCancel, Action<Button> setupCancel)
            => modal.WithCancel(onCancel, b => { setupCancel(b); return b; });
    }

    public static partial class UI
    {
        public static TextBreadcrumbs TextBreadcrumbs() => new TextBreadcrumbs();
        public static TextBreadcrumb TextBreadcrumb(string text) => new TextBreadcrumb(text);
    }

    public static class CircleSizeExtensions
    {
        /// <summary>A round picture (or box) of the given size in pixels, its content cropped to fill it.</summary>
        public static T Circle<T>(this T c, int size) where T : IComponent
        {
            var el = c.Render();
            TssDom.Css(el, "border-radius", "50%");
            TssDom.Css(el, "width", size + "px");
            TssDom.Css(el, "height", size + "px");
            TssDom.Css(el, "object-fit", "cover");
            TssDom.Css(el, "overflow", "hidden");
            return c;
        }
    }
}
