// Stand-in for the Tesserae UI library: two panes stacked (top, splitter, bottom).
using static H5.Core.dom;

namespace Tesserae
{
    public class HorizontalSplitView : ComponentBase<HorizontalSplitView, HTMLElement>
    {
        private readonly HTMLElement _top;
        private readonly HTMLElement _bottom;

        public HorizontalSplitView()
        {
            InnerElement = TssDom.Div("tss-hsplitview");
            _top = TssDom.Div("tss-hsplitview-top");
            _bottom = TssDom.Div("tss-hsplitview-bottom");
            InnerElement.appendChild(_top);
            InnerElement.appendChild(TssDom.Div("tss-hsplitview-splitter"));
            InnerElement.appendChild(_bottom);
            SplitInMiddle();
        }

        public HorizontalSplitView Top(IComponent content) { TssDom.SetChildren(_top, content?.Render()); return this; }
        public HorizontalSplitView Bottom(IComponent content) { TssDom.SetChildren(_bottom, content?.Render()); return this; }
        public HorizontalSplitView SplitInMiddle() { _top.style.flex = "1 1 0"; _bottom.style.flex = "1 1 0"; return this; }
        public HorizontalSplitView TopIsSmaller(UnitSize size, UnitSize maxSize = null)
        {
            _top.style.flex = "0 0 auto"; _top.style.height = size.ToString(); _top.style.maxHeight = maxSize?.ToString() ?? "";
            _bottom.style.flex = "1 1 0";
            return this;
        }

        public HorizontalSplitView BottomIsSmaller(UnitSize size, UnitSize maxSize = null)
        {
            _bottom.style.flex = "0 0 auto"; _bottom.style.height = size.ToString(); _bottom.style.maxHeight = maxSize?.ToString() ?? "";
            _top.style.flex = "1 1 0";
            return this;
        }
        public HorizontalSplitView NotResizable() => this;
    }
}
