// Stand-in for the Tesserae UI library: one clickable crumb of a TextBreadcrumbs path.
using static H5.Core.dom;

namespace Tesserae
{
    public class TextBreadcrumb : ComponentBase<TextBreadcrumb, HTMLElement>
    {
        public TextBreadcrumb(string text)
        {
            InnerElement = TssDom.Span("tss-text-breadcrumb");
            InnerElement.textContent = text ?? "";
            TssDom.Css(InnerElement, "cursor", "pointer");
            TssDom.Css(InnerElement, "overflow", "hidden");
            TssDom.Css(InnerElement, "text-overflow", "ellipsis");
        }
    }
}
