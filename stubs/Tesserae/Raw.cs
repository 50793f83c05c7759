// Stand-in for the Tesserae UI library: wraps a plain DOM element (or an empty div) as a component.
using static H5.Core.dom;

namespace Tesserae
{
    public class Raw : ComponentBase<Raw, HTMLElement>
    {
        private HTMLElement _content;

        // An element already on the page (e.g. from OnRendered) stays where it is: the component is that element.
        public Raw(HTMLElement content = null)
        {
            if (content?.parentElement != null) { InnerElement = content; return; }
            InnerElement = TssDom.Div("tss-raw");
            Content(content);
        }

        public Raw Content(HTMLElement content)
        {
            _content = content;
            TssDom.ClearChildren(InnerElement);
            if (content != null) InnerElement.appendChild(content);
            // The wrapper of a full-height element is full height too, so the element's 100% means its place's.
            if (content?.style.height == "100%") InnerElement.style.height = "100%";
            return this;
        }

        public Raw Content(IComponent content) => Content(content?.Render());
    }
}
