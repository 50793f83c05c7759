// Stand-in for the Tesserae UI library: a label with a content component beside or below it.
using static H5.Core.dom;

namespace Tesserae
{
    public class Label : ComponentBase<Label, HTMLElement>
    {
        private readonly HTMLElement _label;
        private readonly HTMLElement _content;

        public Label(string text = "") : this(new TextBlock(text)) { }

        public Label(IComponent label)
        {
            InnerElement = TssDom.Div("tss-label");
            _label = TssDom.Div("tss-label-text");
            _content = TssDom.Div("tss-label-content");
            if (label != null) _label.appendChild(label.Render());
            InnerElement.appendChild(_label);
            InnerElement.appendChild(_content);
        }

        public string Text
        {
            get => _label.textContent;
            set => _label.textContent = value ?? "";
        }

        public Label SetText(string text) { Text = text; return this; }

        public Label SetContent(IComponent content)
        {
            TssDom.ClearChildren(_content);
            if (content != null) _content.appendChild(content.Render());
            return this;
        }

        public Label Inline() { InnerElement.classList.add("tss-label-inline"); return this; }

        public Label AutoWidth(int minWidth = 0, bool alignRight = false)
        {
            _label.style.width = "auto";
            _label.style.flexShrink = "0";
            if (minWidth > 0) _label.style.minWidth = TssDom.Px(minWidth);
            if (alignRight) _label.style.textAlign = "right";
            return this;
        }

        public Label AutoSize() => AutoWidth();
        public Label SetMinLabelWidth(UnitSize width) { _label.style.minWidth = width.ToString(); return this; }
        public Label WithContentMargin() { _content.style.marginTop = "4px"; return this; }
        public Label Required() { _label.classList.add("tss-required"); return this; }
    }
}
