// Stand-in for the Tesserae UI library: a path of text crumbs in one line, separated by chevrons.
using static H5.Core.dom;

namespace Tesserae
{
    public class TextBreadcrumbs : ComponentBase<TextBreadcrumbs, HTMLElement>
    {
        public TextBreadcrumbs()
        {
            InnerElement = TssDom.Div("tss-text-breadcrumbs");
            TssDom.Css(InnerElement, "display", "flex");
            TssDom.Css(InnerElement, "align-items", "center");
            TssDom.Css(InnerElement, "overflow", "hidden");
            TssDom.Css(InnerElement, "white-space", "nowrap");
        }

        public TextBreadcrumbs Add(TextBreadcrumb crumb)
        {
            if (InnerElement.childElementCount > 0)
            {
                var separator = TssDom.Span("tss-text-breadcrumbs-separator");
                separator.textContent = "›";
                TssDom.Css(separator, "padding", "0 6px");
                InnerElement.appendChild(separator);
            }
            InnerElement.appendChild(crumb.Render());
            return this;
        }
    }
}
