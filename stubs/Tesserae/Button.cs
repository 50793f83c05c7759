// Stand-in for the Tesserae UI library: a button with text and an optional icon; runs its click handlers.
using System;
using System.Threading.Tasks;
using static H5.Core.dom;

namespace Tesserae
{
    public class Button : ComponentBase<Button, HTMLButtonElement>
    {
        private readonly HTMLElement _textSpan;
        private HTMLElement _iconEl;
        private bool _iconAfterText;
        private bool _spinning;
        // While SpinWhile's action runs: what the action itself set IsEnabled to, which stays when it ends.
        private bool _busy;
        private bool? _enabledSetWhileBusy;
        private HTMLElement[] _savedContent;

        public Button(string text = "")
        {
            InnerElement = (HTMLButtonElement)document.createElement("button");
            InnerElement.className = "tss-btn tss-btn-default";
            InnerElement.type = "button";
            _textSpan = TssDom.Span("tss-btn-text");
            InnerElement.appendChild(_textSpan);
            Text = text;
        }

        public string Text
        {
            get => _textSpan.textContent;
            set
            {
                _textSpan.textContent = value ?? "";
                _textSpan.style.display = string.IsNullOrEmpty(value) ? "none" : "";
            }
        }

        public string Title
        {
            get => InnerElement.title;
            set => InnerElement.title = value ?? "";
        }

        public bool IsEnabled
        {
            get => !InnerElement.disabled;
            set { if (_busy) _enabledSetWhileBusy = value; InnerElement.disabled = !value; InnerElement.classList.toggle("tss-disabled", !value); }
        }

        public bool IsPrimary
        {
            get => InnerElement.classList.contains("tss-btn-primary");
            set => SetVariant(value ? "tss-btn-primary" : null);
        }

        public string Icon => _iconEl?.className;

        private void SetVariant(string cls)
        {
            foreach (var v in new[] { "tss-btn-primary", "tss-btn-danger", "tss-btn-success", "tss-btn-link" }) InnerElement.classList.remove(v);
            if (cls != null) InnerElement.classList.add(cls);
            InnerElement.classList.toggle("tss-btn-default", cls == null);
        }

        public Button Primary() { SetVariant("tss-btn-primary"); return this; }
        public Button Danger() { SetVariant("tss-btn-danger"); return this; }
        public Button Success() { SetVariant("tss-btn-success"); return this; }
        public Button Link() { SetVariant("tss-btn-link"); return this; }
        public Button NoBorder() { InnerElement.classList.add("tss-btn-noborder"); return this; }
        public Button NoBackground() { InnerElement.classList.add("tss-btn-nobg"); return this; }
        public Button NoHover() { InnerElement.classList.add("tss-btn-nohover"); return this; }
        public Button Compact() { InnerElement.classList.add("tss-btn-compact"); return this; }
        public Button LessPadding() { InnerElement.classList.add("tss-btn-lesspadding"); return this; }
        public Button NoPadding() { InnerElement.style.padding = "0"; return this; }
        public Button NoMinSize() { InnerElement.style.minWidth = "0"; InnerElement.style.minHeight = "0"; return this; }
        public Button Disabled(bool value = true) { IsEnabled = !value; return this; }
        public Button Enabled(bool value = true) { IsEnabled = value; return this; }
        public Button SetTitle(string title) { Title = title; return this; }
        public Button Focus() { InnerElement.focus(); return this; }

        public Button SetText(string text) { Text = text; return this; }

        public Button SetIcon(string icon, string color = "", bool afterText = false, bool hideTextIfIcon = false)
        {
            if (hideTextIfIcon && !string.IsNullOrWhiteSpace(icon)) _textSpan.style.display = "none";
            _iconEl?.remove();
            _iconEl = null;
            if (string.IsNullOrWhiteSpace(icon)) return this;
            _iconEl = TssDom.El("i", "tss-btn-icon " + UIconsExtensions.WithIconClasses(icon));
            if (!string.IsNullOrEmpty(color)) _iconEl.style.color = color;
            _iconAfterText = afterText;
            if (afterText) InnerElement.appendChild(_iconEl);
            else InnerElement.insertBefore(_iconEl, InnerElement.firstChild);
            return this;
        }

        public Button SetIcon(UIcons icon, string color = "", TextSize size = TextSize.Small, UIconsWeight weight = UIconsWeight.Regular, bool afterText = false)
        {
            SetIcon(icon.ToClassName(weight), color, afterText);
            _iconEl.style.fontSize = size.ToFontSize();
            return this;
        }

        public Button SetIcon(UIcons icon, UIconsWeight iconWeight) => SetIcon(icon, "", TextSize.Small, iconWeight);
        public Button SetIcon(UIcons icon, TextSize iconSize) => SetIcon(icon, "", iconSize);
        public Button SetIcon(Emoji emoji, bool afterText = false) => SetIcon("ec " + emoji, "", afterText);

        public TextSize Size
        {
            set => InnerElement.style.fontSize = value.ToFontSize();
        }

        public Button Color(string background, string textColor = null, string borderColor = null, string iconColor = null)
        {
            TssDom.Css(InnerElement, "background", background);
            TssDom.Css(InnerElement, "color", textColor);
            TssDom.Css(InnerElement, "border-color", borderColor);
            if (_iconEl != null) TssDom.Css(_iconEl, "color", iconColor);
            return this;
        }

        public Button LinkOnHover() { InnerElement.classList.add("tss-btn-link-on-hover"); return this; }

        // Clicks the button when the key is pressed while the button is on the page.
        public Button WithHotKey(string key)
        {
            Action<Event> handler = null;
            handler = e =>
            {
                if (!TssDom.IsMounted(InnerElement)) return;
                if (((KeyboardEvent)e).key == key && IsEnabled) { e.preventDefault(); InnerElement.click(); }
            };
            TssDom.WhenMounted(InnerElement, () =>
            {
                document.addEventListener("keydown", handler);
                TssDom.WhenRemoved(InnerElement, () => document.removeEventListener("keydown", handler));
            });
            return this;
        }

        public bool IsLink
        {
            get => InnerElement.classList.contains("tss-btn-link");
            set => SetVariant(value ? "tss-btn-link" : null);
        }

        public bool IsSuccess
        {
            get => InnerElement.classList.contains("tss-btn-success");
            set => SetVariant(value ? "tss-btn-success" : null);
        }

        public bool IsDanger
        {
            get => InnerElement.classList.contains("tss-btn-danger");
            set => SetVariant(value ? "tss-btn-danger" : null);
        }

        public Button RemoveIcon() => SetIcon((string)null);

        public Button ReplaceContent(IComponent content)
        {
            TssDom.ClearChildren(InnerElement);
            if (content != null) InnerElement.appendChild(content.Render());
            return this;
        }

        public Button ReplaceContent(HTMLElement content)
        {
            TssDom.ClearChildren(InnerElement);
            if (content != null) InnerElement.appendChild(content);
            return this;
        }

        public Button ToSpinner(string text = null)
        {
            if (_spinning) return this;
            _spinning = true;
            var kids = new HTMLElement[(int)InnerElement.children.length];
            for (int i = 0; i < kids.Length; i++) kids[i] = (HTMLElement)InnerElement.children[i];
            _savedContent = kids;
            TssDom.ClearChildren(InnerElement);
            InnerElement.appendChild(TssDom.Div("tss-spinner tss-spinner-small"));
            if (!string.IsNullOrEmpty(text)) { var s = TssDom.Span("tss-btn-text"); s.textContent = text; InnerElement.appendChild(s); }
            InnerElement.classList.add("tss-btn-spinning");
            return this;
        }

        public Button UndoSpinner()
        {
            if (!_spinning) return this;
            _spinning = false;
            TssDom.ClearChildren(InnerElement);
            foreach (var k in _savedContent) InnerElement.appendChild(k);
            InnerElement.classList.remove("tss-btn-spinning");
            return this;
        }

        public new Button OnClick(Action action, bool clearPrevious = true, bool preventDefault = false) => base.OnClick(action, clearPrevious, preventDefault);

        public Button OnClickSpinWhile(Func<Task> action, string text = null, Action<Button, Exception> onError = null, string busyLabel = null)
        {
            OnClick((s, e) => { _ = SpinWhile(action, busyLabel ?? text, onError); });
            return this;
        }

        public async Task SpinWhile(Func<Task> action, string text = null, Action<Button, Exception> onError = null)
        {
            if (_spinning) return;
            var wasEnabled = IsEnabled;
            IsEnabled = false;
            ToSpinner(text);
            _busy = true;
            _enabledSetWhileBusy = null;
            try { await action(); }
            catch (Exception ex)
            {
                if (onError != null) onError(this, ex);
                else console.error(ex.ToString());
            }
            finally
            {
                _busy = false;
                UndoSpinner();
                IsEnabled = _enabledSetWhileBusy ?? wasEnabled;
            }
        }
    }
}
