// Stand-in for the Tesserae UI library: a horizontal line with optional content placed left, center or right.
using static H5.Core.dom;

namespace Tesserae
{
    public class HorizontalSeparator : ComponentBase<HorizontalSeparator, HTMLElement>
    {
        private readonly HTMLElement _content;

        public HorizontalSeparator(IComponent content = null)
        {
            InnerElement = TssDom.Div("tss-separator tss-separator-center");
            _content = TssDom.Div("tss-separator-content");
            if (content != null) _content.appendChild(content.Render());
            InnerElement.appendChild(_content);
        }

        private HorizontalSeparator Align(string side)
        {
            InnerElement.classList.remove("tss-separator-left");
            InnerElement.classList.remove("tss-separator-center");
            InnerElement.classList.remove("tss-separator-right");
            InnerElement.classList.add("tss-separator-" + side);
            return this;
        }

        public HorizontalSeparator Left() => Align("left");
        public HorizontalSeparator Center() => Align("center");
        public HorizontalSeparator Right() => Align("right");
        public HorizontalSeparator CenterV() => this;
        public HorizontalSeparator Primary() { InnerElement.classList.add("tss-separator-primary"); return this; }
    }
}
