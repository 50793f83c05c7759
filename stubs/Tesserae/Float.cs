// Stand-in for the Tesserae UI library: places a component floating at a corner or edge of its parent.
using static H5.Core.dom;

namespace Tesserae
{
    public class Float : ComponentBase<Float, HTMLElement>
    {
        public enum Position { TopLeft, TopMiddle, TopRight, LeftCenter, Center, RightCenter, BottomLeft, BottomMiddle, BottomRight }

        public Float(IComponent content, Position position)
        {
            InnerElement = TssDom.Div("tss-float tss-float-" + position.ToString().ToLowerInvariant());
            if (content != null) InnerElement.appendChild(content.Render());
        }
    }
}
