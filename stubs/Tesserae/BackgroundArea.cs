// Stand-in for the Tesserae UI library: a full area with the page background, centering its content.
using static H5.Core.dom;

namespace Tesserae
{
    public class BackgroundArea : ComponentBase<BackgroundArea, HTMLElement>
    {
        public BackgroundArea(IComponent content)
        {
            InnerElement = TssDom.Div("tss-backgroundarea");
            if (content != null) InnerElement.appendChild(content.Render());
        }

        public BackgroundArea Children(params IComponent[] children)
        {
            foreach (var c in children) if (c != null) InnerElement.appendChild(c.Render());
            return this;
        }

        public BackgroundArea NoAnimation() => this;
    }
}
