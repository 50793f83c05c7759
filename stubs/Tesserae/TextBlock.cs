// Stand-in for the Tesserae UI library: a block of text (plain or HTML).
using static H5.Core.dom;

namespace Tesserae
{
    public class TextBlock : ComponentBase<TextBlock, HTMLElement>
    {
        public TextBlock(string text = "", bool treatAsHTML = false, bool selectable = false, TextSize textSize = TextSize.Small, TextWeight textWeight = TextWeight.Regular)
        {
            InnerElement = TssDom.Div("tss-textblock");
            IsHtml = treatAsHTML;
            Text = text;
            if (selectable) InnerElement.classList.add("tss-selectable");
            this.SetTextSize(textSize);
            this.SetTextWeight(textWeight);
        }

        public bool IsHtml { get; }

        public string Text
        {
            get => IsHtml ? InnerElement.innerHTML : InnerElement.textContent;
            set { if (IsHtml) InnerElement.innerHTML = value ?? ""; else InnerElement.textContent = value ?? ""; }
        }

        public string HTML
        {
            get => InnerElement.innerHTML;
            set => InnerElement.innerHTML = value ?? "";
        }

        public string Foreground
        {
            get => InnerElement.style.color;
            set => InnerElement.style.color = value ?? "";
        }

        public string Title
        {
            get => InnerElement.title;
            set => InnerElement.title = value ?? "";
        }

        public string Cursor
        {
            get => InnerElement.style.cursor;
            set => InnerElement.style.cursor = value ?? "";
        }

        public TextBlock SetText(string text) { Text = text; return this; }
        public TextBlock SetTitle(string title) { Title = title; return this; }
        public TextBlock SetHTML(string html) { HTML = html; return this; }
        public TextBlock Selectable(bool value = true) { InnerElement.classList.toggle("tss-selectable", value); return this; }
        public TextBlock NonSelectable() => Selectable(false);
        public TextBlock Required() { InnerElement.classList.add("tss-required"); return this; }
    }
}
