// Stand-in for the Tesserae UI library: a multi-line text input.
using static H5.Core.dom;

namespace Tesserae
{
    public class TextArea : TextInputBase<TextArea, HTMLTextAreaElement>
    {
        public TextArea(string text = "") : base((HTMLTextAreaElement)document.createElement("textarea"), "tss-textarea-container")
        {
            InnerElement.className = "tss-textarea";
            Text = text;
        }

        public int MaxLength
        {
            get => (int)InnerElement.maxLength;
            set => InnerElement.maxLength = value;
        }

        protected override string RawValue { get => InnerElement.value; set => InnerElement.value = value; }
    }
}
