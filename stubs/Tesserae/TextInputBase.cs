// Stand-in for the Tesserae UI library: shared behaviour of TextBox and TextArea (text, placeholder, events, validation display).
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public abstract class TextInputBase<T, TInput> : ComponentBase<T, TInput>, ICanValidate<T> where T : TextInputBase<T, TInput> where TInput : HTMLElement
    {
        protected readonly HTMLElement Container;
        private readonly HTMLElement _error;
        private event ComponentEventHandler<T, Event> _onChange;
        private event ComponentEventHandler<T, Event> _onInput;
        private event ComponentEventHandler<T> _onValueChanged;

        protected TextInputBase(TInput input, string cls)
        {
            InnerElement = input;
            Container = TssDom.Div(cls);
            _error = TssDom.Div("tss-input-error");
            Container.appendChild(InnerElement);
            Container.appendChild(_error);
            TssDom.On(InnerElement, "input", e => { _onInput?.Invoke((T)this, e); _onValueChanged?.Invoke((T)this); });
            TssDom.On(InnerElement, "change", e => _onChange?.Invoke((T)this, e));
        }

        public override HTMLElement Render() => Container;
        protected override HTMLElement EventTarget => InnerElement;

        protected abstract string RawValue { get; set; }

        public string Text
        {
            get => RawValue ?? "";
            set { RawValue = value ?? ""; _onValueChanged?.Invoke((T)this); }
        }

        public string Placeholder
        {
            get => InnerElement.getAttribute("placeholder") ?? "";
            set => InnerElement.setAttribute("placeholder", value ?? "");
        }

        public bool IsEnabled
        {
            get => !InnerElement.hasAttribute("disabled");
            set { if (value) InnerElement.removeAttribute("disabled"); else InnerElement.setAttribute("disabled", ""); }
        }

        public bool IsReadOnly
        {
            get => InnerElement.hasAttribute("readonly");
            set { if (value) InnerElement.setAttribute("readonly", ""); else InnerElement.removeAttribute("readonly"); }
        }

        public bool IsRequired
        {
            get => Container.classList.contains("tss-required");
            set => Container.classList.toggle("tss-required", value);
        }

        public string Error
        {
            get => _error.textContent;
            set => _error.textContent = value ?? "";
        }

        public bool IsInvalid
        {
            get => Container.classList.contains("tss-invalid");
            set => Container.classList.toggle("tss-invalid", value);
        }

        public void Attach(ComponentEventHandler<T> handler) => _onValueChanged += handler;

        public T SetText(string text) { Text = text; return (T)this; }
        public T SetPlaceholder(string placeholder) { Placeholder = placeholder; return (T)this; }
        public T ClearText() => SetText("");
        public T Disabled(bool value = true) { IsEnabled = !value; return (T)this; }
        public T ReadOnly(bool value = true) { IsReadOnly = value; return (T)this; }
        public T Required() { IsRequired = true; return (T)this; }
        public T NoSpellCheck() { InnerElement.setAttribute("spellcheck", "false"); return (T)this; }
        public T NoBorder() { InnerElement.style.border = "none"; return (T)this; }
        public T Focus() { TssDom.WhenMounted(InnerElement, () => InnerElement.focus()); return (T)this; }

        public T OnChange(ComponentEventHandler<T, Event> handler) { _onChange += handler; return (T)this; }
        public T OnInput(ComponentEventHandler<T, Event> handler) { _onInput += handler; return (T)this; }
        public T OnKeyDown(ComponentEventHandler<T, KeyboardEvent> handler) { TssDom.On(InnerElement, "keydown", e => handler((T)this, (KeyboardEvent)e)); return (T)this; }
        public T OnKeyUp(ComponentEventHandler<T, KeyboardEvent> handler) { TssDom.On(InnerElement, "keyup", e => handler((T)this, (KeyboardEvent)e)); return (T)this; }
        public T OnKeyPress(ComponentEventHandler<T, KeyboardEvent> handler) { TssDom.On(InnerElement, "keypress", e => handler((T)this, (KeyboardEvent)e)); return (T)this; }
        public T OnPasted(ComponentEventHandler<T, Event> handler) { TssDom.On(InnerElement, "paste", e => handler((T)this, e)); return (T)this; }
        public T OnBlur(ComponentEventHandler<T, Event> handler) { TssDom.On(InnerElement, "blur", e => handler((T)this, e)); return (T)this; }
        public T OnFocus(ComponentEventHandler<T, Event> handler) { TssDom.On(InnerElement, "focus", e => handler((T)this, e)); return (T)this; }

        public T Validation(Func<T, string> validate, Validator validator = null, bool triggerOnInit = true)
        {
            if (validator != null) { validator.Register((T)this, validate, triggerOnInit); return (T)this; }
            Attach(_ => { var err = validate((T)this); Error = err ?? ""; IsInvalid = !string.IsNullOrEmpty(err); });
            if (triggerOnInit) { var err = validate((T)this); Error = err ?? ""; IsInvalid = !string.IsNullOrEmpty(err); }
            return (T)this;
        }
    }
}
