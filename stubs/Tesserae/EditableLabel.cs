// Stand-in for the Tesserae UI library: a text that turns into an input on click and reports the saved value.
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public class EditableLabel : ComponentBase<EditableLabel, HTMLElement>
    {
        public delegate bool SaveEditHandler(EditableLabel sender, string newValue);

        private readonly HTMLElement _text;
        private readonly HTMLInputElement _input;
        private event SaveEditHandler _onSave;
        private bool _editing;

        public EditableLabel(string text = "")
        {
            InnerElement = TssDom.Div("tss-editablelabel");
            _text = TssDom.Div("tss-editablelabel-text");
            _input = (HTMLInputElement)document.createElement("input");
            _input.type = "text";
            _input.className = "tss-editablelabel-input";
            _input.style.display = "none";
            InnerElement.appendChild(_text);
            InnerElement.appendChild(_input);
            Text = text;
            TssDom.On(_text, "click", e => BeginEdit());
            TssDom.On(_input, "blur", e => EndEdit(true));
            TssDom.On(_input, "keydown", e =>
            {
                var key = ((KeyboardEvent)e).key;
                if (key == "Enter") { e.preventDefault(); EndEdit(true); }
                else if (key == "Escape") { e.preventDefault(); EndEdit(false); }
            });
        }

        public string Text
        {
            get => _text.textContent;
            set => _text.textContent = value ?? "";
        }

        public bool IsEditingMode => _editing;

        public EditableLabel OnSave(SaveEditHandler onSave) { _onSave += onSave; return this; }

        private void BeginEdit()
        {
            if (_editing) return;
            _editing = true;
            _input.value = Text;
            _text.style.display = "none";
            _input.style.display = "";
            _input.focus();
            _input.select();
        }

        private void EndEdit(bool save)
        {
            if (!_editing) return;
            _editing = false;
            var value = _input.value;
            if (save && value != Text)
            {
                var accepted = true;
                if (_onSave != null) foreach (SaveEditHandler h in _onSave.GetInvocationList()) accepted &= h(this, value);
                if (accepted) Text = value;
            }
            _input.style.display = "none";
            _text.style.display = "";
        }
    }
}
