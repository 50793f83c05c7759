// Stand-in for the Tesserae UI library: a modal box shown over the page on a dimmed overlay.
using System;
using System.Collections.Generic;
using static H5.Core.dom;

namespace Tesserae
{
    public class Modal : IComponent
    {
        private static readonly List<Modal> _openModals = new();

        private readonly HTMLElement _overlay;
        private readonly HTMLElement _modal;
        private readonly HTMLElement _header;
        private readonly HTMLElement _headerTitle;
        private readonly HTMLElement _headerLeftCommands;
        private readonly HTMLElement _headerCommands;
        private readonly HTMLElement _closeButton;
        private readonly HTMLElement _content;
        private readonly HTMLElement _footer;
        private bool _lightDismiss;
        private bool _isVisible;
        private bool _embedded;
        private Action<KeyboardEvent> _escListener;
        private Action<Event> _escHandler;

        // The modal box's size (the same as H and W on it).
        public UnitSize Height { set => this.H(value); }
        public UnitSize Width { set => this.W(value); }

        public delegate void OnHideHandler(Modal sender);
        public delegate void OnShowHandler(Modal sender);
        private event OnHideHandler onHide;
        private event OnShowHandler onShow;

        public Modal(IComponent header = null)
        {
            _overlay = TssDom.Div("tss-modal-overlay");
            _modal = TssDom.Div("tss-modal");
            _header = TssDom.Div("tss-modal-header");
            _headerLeftCommands = TssDom.Div("tss-modal-header-commands-left");
            _headerTitle = TssDom.Div("tss-modal-header-title");
            _headerCommands = TssDom.Div("tss-modal-header-commands");
            _closeButton = TssDom.El("button", "tss-modal-close tss-btn tss-btn-nobg tss-btn-noborder");
            _closeButton.innerHTML = "&#x2715;";
            TssDom.On(_closeButton, "click", e => Hide());
            _header.appendChild(_headerLeftCommands);
            _header.appendChild(_headerTitle);
            _header.appendChild(_headerCommands);
            _header.appendChild(_closeButton);
            _content = TssDom.Div("tss-modal-content");
            _footer = TssDom.Div("tss-modal-footer");
            _footer.style.display = "none";
            _modal.appendChild(_header);
            _modal.appendChild(_content);
            _modal.appendChild(_footer);
            _overlay.appendChild(_modal);
            TssDom.On(_overlay, "mousedown", e => { if (_lightDismiss && e.target == _overlay) Hide(); });
            _escHandler = e => { if (_lightDismiss && IsTopmost && ((KeyboardEvent)e).key == "Escape") Hide(); };
            SetHeader(header);
        }

        public Modal(string title, bool showCloseButton = true) : this(string.IsNullOrEmpty(title) ? null : new TextBlock(title).SemiBold().MediumPlus())
        {
            ShowCloseIcon = showCloseButton;
        }

        public HTMLElement StylingContainer => _modal;
        public HTMLElement Render() => _modal;

        public bool IsVisible => _isVisible;

        public bool IsDark
        {
            get => _overlay.classList.contains("tss-modal-dark");
            set => _overlay.classList.toggle("tss-modal-dark", value);
        }
        public bool IsTopmost => _openModals.Count > 0 && _openModals[_openModals.Count - 1] == this;

        public bool CanLightDismiss { get => _lightDismiss; set => _lightDismiss = value; }

        public bool ShowCloseIcon
        {
            get => _closeButton.style.display != "none";
            set => _closeButton.style.display = value ? "" : "none";
        }

        public Modal SetHeader(IComponent header)
        {
            TssDom.ClearChildren(_headerTitle);
            if (header != null) _headerTitle.appendChild(header.Render());
            return this;
        }

        public Modal SetHeaderCommands(params IComponent[] commands)
        {
            TssDom.ClearChildren(_headerCommands);
            foreach (var c in commands) if (c != null) _headerCommands.appendChild(c.Render());
            return this;
        }

        public Modal SetLeftHeaderCommands(params IComponent[] commands)
        {
            TssDom.ClearChildren(_headerLeftCommands);
            foreach (var c in commands) if (c != null) _headerLeftCommands.appendChild(c.Render());
            return this;
        }

        public Modal Content(IComponent content)
        {
            TssDom.ClearChildren(_content);
            if (content != null) _content.appendChild(content.Render());
            return this;
        }

        public Modal SetContent(IComponent content) => Content(content);

        public Modal SetFooter(IComponent footer)
        {
            TssDom.ClearChildren(_footer);
            _footer.style.display = footer == null ? "none" : "";
            if (footer != null) _footer.appendChild(footer.Render());
            return this;
        }

        public Modal SetFooterCommands(params IComponent[] commands)
        {
            TssDom.ClearChildren(_footer);
            _footer.style.display = commands.Length == 0 ? "none" : "";
            foreach (var c in commands) if (c != null) _footer.appendChild(c.Render());
            return this;
        }

        // The box can be moved by dragging its header.
        public Modal Draggable()
        {
            _header.style.cursor = "move";
            TssDom.On(_header, "mousedown", down =>
            {
                if (((Node)down.target) != _header && ((Node)down.target) != _headerTitle && !_headerTitle.contains((Node)down.target)) return;
                var r = _modal.getBoundingClientRect();
                var md = (MouseEvent)down;
                double dx = md.clientX - r.left, dy = md.clientY - r.top;
                _overlay.classList.add("tss-modal-positioned");
                _modal.style.position = "absolute";
                Action<Event> move = null, up = null;
                move = e => { var me = (MouseEvent)e; _modal.style.left = TssDom.Px(me.clientX - dx); _modal.style.top = TssDom.Px(me.clientY - dy); };
                up = e => { document.removeEventListener("mousemove", move); document.removeEventListener("mouseup", up); };
                document.addEventListener("mousemove", move);
                document.addEventListener("mouseup", up);
            });
            return this;
        }

        public Modal LightDismiss() { _lightDismiss = true; return this; }
        public Modal NoLightDismiss() { _lightDismiss = false; return this; }
        public Modal Dark() { _overlay.classList.add("tss-modal-dark"); return this; }
        public Modal ShowCloseButton() { ShowCloseIcon = true; return this; }
        public Modal HideCloseButton() { ShowCloseIcon = false; return this; }
        public Modal NoAnimation() { _modal.classList.add("tss-modal-noanimation"); return this; }
        public Modal NoHeader() { _header.style.display = "none"; return this; }
        public Modal NoFooter() { _footer.style.display = "none"; return this; }
        public Modal NoContentPadding() { _content.style.padding = "0"; return this; }
        public Modal Blocking() { _overlay.classList.remove("tss-modal-nonblocking"); return this; }
        public Modal NonBlocking() { _overlay.classList.add("tss-modal-nonblocking"); return this; }
        public Modal ContentHeight(UnitSize height) { _content.style.height = height.ToString(); return this; }

        public Modal OnHide(OnHideHandler onHide) { this.onHide += onHide; return this; }
        public Modal OnHide(Action onHide) { this.onHide += _ => onHide(); return this; }
        public Modal OnShow(OnShowHandler onShow) { this.onShow += onShow; return this; }

        public Modal Show()
        {
            if (_embedded) return this;
            if (!_isVisible)
            {
                _isVisible = true;
                _openModals.Add(this);
                document.body.appendChild(_overlay);
                document.addEventListener("keydown", _escHandler);
                onShow?.Invoke(this);
            }
            return this;
        }

        public Modal ShowAt(UnitSize top = null, UnitSize left = null, UnitSize right = null, UnitSize bottom = null)
        {
            _overlay.classList.add("tss-modal-positioned");
            _modal.style.position = "absolute";
            _modal.style.top = top?.ToString() ?? "";
            _modal.style.left = left?.ToString() ?? "";
            _modal.style.right = right?.ToString() ?? "";
            _modal.style.bottom = bottom?.ToString() ?? "";
            // Placed by both its sides (neither auto), the modal spans between them rather than keeping its own width.
            if (left != null && right != null && left.Kind != UnitSize.Unit.Auto && right.Kind != UnitSize.Unit.Auto) _modal.style.width = "";
            return Show();
        }

        public IComponent ShowEmbedded()
        {
            _embedded = true;
            _modal.classList.add("tss-modal-embedded");
            ShowCloseIcon = false;
            if (_modal.parentElement == _overlay) _overlay.removeChild(_modal);
            return new Raw(_modal).S();
        }

        public void Hide(Action onHidden = null)
        {
            if (!_isVisible) { onHidden?.Invoke(); return; }
            _isVisible = false;
            _openModals.Remove(this);
            document.removeEventListener("keydown", _escHandler);
            _overlay.remove();
            onHide?.Invoke(this);
            onHidden?.Invoke();
        }

        public void Close() => Hide();

        public static void HideAll()
        {
            foreach (var m in _openModals.ToArray()) m.Hide();
        }
    }
}
