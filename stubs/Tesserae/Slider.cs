// Stand-in for the Tesserae UI library: a range slider.
using static H5.Core.dom;

namespace Tesserae
{
    public class Slider : ComponentBase<Slider, HTMLInputElement>
    {
        private readonly HTMLElement _container;
        private event ComponentEventHandler<Slider, Event> _onChange;
        private event ComponentEventHandler<Slider, Event> _onInput;

        public Slider(int val = 0, int min = 0, int max = 100, int step = 10)
        {
            InnerElement = (HTMLInputElement)document.createElement("input");
            InnerElement.type = "range";
            InnerElement.className = "tss-slider";
            InnerElement.min = min.ToString();
            InnerElement.max = max.ToString();
            InnerElement.step = step.ToString();
            InnerElement.value = val.ToString();
            _container = TssDom.Div("tss-slider-container");
            _container.appendChild(InnerElement);
            TssDom.On(InnerElement, "change", e => _onChange?.Invoke(this, e));
            TssDom.On(InnerElement, "input", e => _onInput?.Invoke(this, e));
        }

        public override HTMLElement Render() => _container;

        public int Value
        {
            get => int.TryParse(InnerElement.value, out var v) ? v : 0;
            set => InnerElement.value = value.ToString();
        }

        public int Min { get => int.Parse(InnerElement.min); set => InnerElement.min = value.ToString(); }
        public int Max { get => int.Parse(InnerElement.max); set => InnerElement.max = value.ToString(); }
        public int Step { get => int.Parse(InnerElement.step); set => InnerElement.step = value.ToString(); }

        public bool IsEnabled { get => !InnerElement.disabled; set => InnerElement.disabled = !value; }

        public Slider SetValue(int v) { Value = v; return this; }
        public Slider SetMin(int v) { Min = v; return this; }
        public Slider SetMax(int v) { Max = v; return this; }
        public Slider SetStep(int v) { Step = v; return this; }
        public Slider Disabled(bool value = true) { IsEnabled = !value; return this; }
        public Slider OnChange(ComponentEventHandler<Slider, Event> handler) { _onChange += handler; return this; }
        public Slider OnInput(ComponentEventHandler<Slider, Event> handler) { _onInput += handler; return this; }
    }
}
