// Stand-in for the Tesserae UI library: a one-line text input.
using static H5.Core.dom;

namespace Tesserae
{
    public class TextBox : TextInputBase<TextBox, HTMLInputElement>
    {
        public TextBox(string text = "") : base((HTMLInputElement)document.createElement("input"), "tss-textbox-container")
        {
            InnerElement.type = "text";
            InnerElement.className = "tss-textbox";
            Text = text;
        }

        protected override string RawValue { get => InnerElement.value; set => InnerElement.value = value; }

        public int MaxLength
        {
            get => (int)InnerElement.maxLength;
            set => InnerElement.maxLength = value;
        }

        public int CaretPosition
        {
            get => (int)InnerElement.selectionStart;
            set => InnerElement.setSelectionRange(value, value);
        }

        public TextBox Password() { InnerElement.type = "password"; return this; }
        public TextBox UnlockHeight() { Container.classList.add("tss-textbox-unlock-height"); return this; }
        public TextBox SetType(string type) { InnerElement.type = type; return this; }
    }
}
