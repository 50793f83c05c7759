// Stand-in for the Tesserae UI library: a spinning loading indicator with an optional text.
using static H5.Core.dom;

namespace Tesserae
{
    public class Spinner : ComponentBase<Spinner, HTMLElement>
    {
        public Spinner(string text = "")
        {
            InnerElement = TssDom.Div("tss-spinner-container");
            InnerElement.appendChild(TssDom.Div("tss-spinner"));
            if (!string.IsNullOrEmpty(text)) { var t = TssDom.Span("tss-spinner-text"); t.textContent = text; InnerElement.appendChild(t); }
        }

        private Spinner Size(string cls)
        {
            var s = (HTMLElement)InnerElement.firstElementChild;
            foreach (var c in new[] { "tss-spinner-xsmall", "tss-spinner-small", "tss-spinner-medium", "tss-spinner-large" }) s.classList.remove(c);
            s.classList.add(cls);
            return this;
        }

        public Spinner XSmall() => Size("tss-spinner-xsmall");
        public Spinner Small() => Size("tss-spinner-small");
        public Spinner Medium() => Size("tss-spinner-medium");
        public Spinner Large() => Size("tss-spinner-large");
    }
}
