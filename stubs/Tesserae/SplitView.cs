// Stand-in for the Tesserae UI library: two panes side by side (left, splitter, right), optionally resizable.
using static H5.Core.dom;

namespace Tesserae
{
    public class SplitView : ComponentBase<SplitView, HTMLElement>
    {
        private readonly HTMLElement _left;
        private readonly HTMLElement _splitter;
        private readonly HTMLElement _right;
        private bool _resizable = true;
        private int _smaller; // -1 left sized, 1 right sized, 0 halves

        public SplitView(UnitSize splitterSize = null)
        {
            InnerElement = TssDom.Div("tss-splitview");
            _left = TssDom.Div("tss-splitview-left");
            _splitter = TssDom.Div("tss-splitview-splitter");
            _right = TssDom.Div("tss-splitview-right");
            if (splitterSize != null) _splitter.style.width = splitterSize.ToString();
            InnerElement.appendChild(_left);
            InnerElement.appendChild(_splitter);
            InnerElement.appendChild(_right);
            SplitInMiddle();
            HookResize();
        }

        public SplitView Left(IComponent content, string background = "")
        {
            TssDom.ClearChildren(_left);
            if (content != null) _left.appendChild(content.Render());
            if (!string.IsNullOrEmpty(background)) _left.style.background = background;
            return this;
        }

        public SplitView Right(IComponent content, string background = "")
        {
            TssDom.ClearChildren(_right);
            if (content != null) _right.appendChild(content.Render());
            if (!string.IsNullOrEmpty(background)) _right.style.background = background;
            return this;
        }

        public SplitView SplitInMiddle()
        {
            _smaller = 0;
            _left.style.flex = "1 1 0"; _left.style.width = "";
            _right.style.flex = "1 1 0"; _right.style.width = "";
            return this;
        }

        public SplitView LeftIsSmaller(UnitSize size, UnitSize maxSize = null, UnitSize minSize = null)
        {
            _smaller = -1;
            _left.style.flex = "0 0 auto"; _left.style.width = size.ToString();
            if (maxSize != null) _left.style.maxWidth = maxSize.ToString();
            if (minSize != null) _left.style.minWidth = minSize.ToString();
            _right.style.flex = "1 1 0"; _right.style.width = "";
            return this;
        }

        public SplitView RightIsSmaller(UnitSize size, UnitSize maxSize = null, UnitSize minSize = null)
        {
            _smaller = 1;
            _right.style.flex = "0 0 auto"; _right.style.width = size.ToString();
            if (maxSize != null) _right.style.maxWidth = maxSize.ToString();
            if (minSize != null) _right.style.minWidth = minSize.ToString();
            _left.style.flex = "1 1 0"; _left.style.width = "";
            return this;
        }

        public SplitView NotResizable() { _resizable = false; _splitter.classList.add("tss-splitview-fixed"); return this; }
        public SplitView Resizable() { _resizable = true; _splitter.classList.remove("tss-splitview-fixed"); return this; }
        public SplitView NoSplitter() { _splitter.style.display = "none"; return this; }

        private void HookResize()
        {
            TssDom.On(_splitter, "mousedown", down =>
            {
                if (!_resizable || _smaller == 0) return;
                down.preventDefault();
                var pane = _smaller < 0 ? _left : _right;
                var startX = ((MouseEvent)down).clientX;
                var startW = pane.getBoundingClientRect().width;
                System.Action<Event> move = null, up = null;
                move = e =>
                {
                    var dx = ((MouseEvent)e).clientX - startX;
                    pane.style.width = TssDom.Px(System.Math.Max(50, startW + (_smaller < 0 ? dx : -dx)));
                };
                up = e =>
                {
                    document.removeEventListener("mousemove", move);
                    document.removeEventListener("mouseup", up);
                };
                document.addEventListener("mousemove", move);
                document.addEventListener("mouseup", up);
            });
        }
    }
}
