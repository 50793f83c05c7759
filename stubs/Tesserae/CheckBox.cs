// Stand-in for the Tesserae UI library: a check box with a label.
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public class CheckBox : ComponentBase<CheckBox, HTMLInputElement>, IObservableComponent<bool>
    {
        private readonly HTMLElement _label;
        private readonly HTMLElement _text;
        private readonly SettableObservable<bool> _observable = new SettableObservable<bool>(false);
        private event ComponentEventHandler<CheckBox, Event> _onChange;

        public CheckBox(string text = "") : this("tss-checkbox-container", text) { }

        protected CheckBox(string cls, string text)
        {
            InnerElement = (HTMLInputElement)document.createElement("input");
            InnerElement.type = "checkbox";
            _label = TssDom.El("label", cls);
            _text = TssDom.Span("tss-checkbox-text");
            _text.textContent = text ?? "";
            _label.appendChild(InnerElement);
            _label.appendChild(_text);
            TssDom.On(InnerElement, "change", e => { _observable.Value = IsChecked; _onChange?.Invoke(this, e); });
        }

        protected HTMLElement Label => _label;
        protected HTMLElement TextElement => _text;

        public override HTMLElement Render() => _label;

        public bool IsChecked
        {
            get => InnerElement.@checked;
            set { InnerElement.@checked = value; _observable.Value = value; }
        }

        public bool IsEnabled
        {
            get => !InnerElement.disabled;
            set { InnerElement.disabled = !value; _label.classList.toggle("tss-disabled", !value); }
        }

        public string Text { get => _text.textContent; set => _text.textContent = value ?? ""; }

        public CheckBox Checked(bool value = true) { IsChecked = value; return this; }
        public CheckBox Disabled(bool value = true) { IsEnabled = !value; return this; }
        public CheckBox SetText(string text) { Text = text; return this; }
        public CheckBox OnChange(ComponentEventHandler<CheckBox, Event> handler) { _onChange += handler; return this; }
        public IObservable<bool> AsObservable() => _observable;
    }
}
