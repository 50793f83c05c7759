// Stand-in for the Tesserae UI library: scroll areas (visible or with the scroll bar hidden).
using static H5.Core.dom;

namespace Tesserae
{
    public static class ScrollBar
    {
        public sealed class Handle
        {
            private readonly HTMLElement _element;
            internal Handle(HTMLElement element) { _element = element; }
            // The browser recomputes native scroll bars itself; kept for callers that ask after content changes.
            public void Recalculate() { }
        }

        public static T ScrollY<T>(T component) where T : IComponent => component.ScrollY();
        public static T ScrollX<T>(T component) where T : IComponent => component.ScrollX();
        public static T Scroll<T>(T component) where T : IComponent => component.Scroll();
        public static T InvisibleScroll<T>(T component) where T : IComponent => component.ScrollY().InvisibleScroll();

        public static Handle EnableInvisibleScroll(HTMLElement element, bool horizontal = false)
        {
            TssDom.Css(element, horizontal ? "overflow-x" : "overflow-y", "auto");
            element.classList.add("tss-invisible-scroll");
            return new Handle(element);
        }
    }
}
