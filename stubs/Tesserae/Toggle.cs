// Stand-in for the Tesserae UI library: an on/off switch with an optional label (or on/off texts).
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public class Toggle : ComponentBase<Toggle, HTMLInputElement>, IObservableComponent<bool>
    {
        private readonly HTMLElement _label;
        private readonly HTMLElement _text;
        private readonly IComponent _onContent, _offContent;
        private readonly SettableObservable<bool> _observable = new SettableObservable<bool>(false);
        private event ComponentEventHandler<Toggle, Event> _onChange;

        public Toggle(IComponent onContent = null, IComponent offContent = null)
        {
            _onContent = onContent;
            _offContent = offContent ?? onContent;
            InnerElement = (HTMLInputElement)document.createElement("input");
            InnerElement.type = "checkbox";
            _label = TssDom.El("label", "tss-toggle-container");
            var mark = TssDom.Span("tss-toggle-mark");
            _text = TssDom.Span("tss-toggle-text");
            _label.appendChild(InnerElement);
            _label.appendChild(mark);
            _label.appendChild(_text);
            TssDom.On(InnerElement, "change", e => { UpdateText(); _observable.Value = IsChecked; _onChange?.Invoke(this, e); });
            UpdateText();
        }

        public Toggle(string onText, string offText = null) : this(onText == null ? null : new TextBlock(onText), offText == null ? null : new TextBlock(offText)) { }

        private void UpdateText()
        {
            TssDom.ClearChildren(_text);
            var c = IsChecked ? _onContent : _offContent;
            if (c != null) _text.appendChild(c.Render());
        }

        public override HTMLElement Render() => _label;

        public bool IsChecked
        {
            get => InnerElement.@checked;
            set { InnerElement.@checked = value; UpdateText(); _observable.Value = value; }
        }

        public string Text => _text.textContent;

        public bool IsEnabled
        {
            get => !InnerElement.disabled;
            set { InnerElement.disabled = !value; _label.classList.toggle("tss-disabled", !value); }
        }

        public Toggle Checked(bool value = true) { IsChecked = value; return this; }
        public Toggle Disabled(bool value = true) { IsEnabled = !value; return this; }
        public Toggle OnChange(ComponentEventHandler<Toggle, Event> handler) { _onChange += handler; return this; }
        public IObservable<bool> AsObservable() => _observable;
    }
}
