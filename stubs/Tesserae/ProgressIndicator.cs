// Stand-in for the Tesserae UI library: a progress bar (a fraction, or indeterminate).
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public class ProgressIndicator : ComponentBase<ProgressIndicator, HTMLElement>
    {
        private readonly HTMLElement _bar;

        public ProgressIndicator()
        {
            InnerElement = TssDom.Div("tss-progress");
            _bar = TssDom.Div("tss-progress-bar");
            InnerElement.appendChild(_bar);
            Progress(0);
        }

        public ProgressIndicator Progress(float percent)
        {
            InnerElement.classList.remove("tss-progress-indeterminate");
            _bar.style.width = Math.Max(0, Math.Min(100, percent)).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
            return this;
        }

        public ProgressIndicator Progress(int position, int total) => Progress(total <= 0 ? 0f : 100f * position / total);

        public string Foreground
        {
            get => _bar.style.background;
            set => _bar.style.background = value ?? "";
        }

        public ProgressIndicator Indeterminated()
        {
            InnerElement.classList.add("tss-progress-indeterminate");
            _bar.style.width = "";
            return this;
        }
    }
}
