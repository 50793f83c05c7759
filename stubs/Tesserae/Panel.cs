// Stand-in for the Tesserae UI library: a side panel sliding over the page from the right, with a title and content.
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public class Panel : IComponent
    {
        private readonly HTMLElement _overlay;
        private readonly HTMLElement _panel;
        private readonly HTMLElement _header;
        private readonly HTMLElement _content;
        private bool _lightDismiss, _visible;
        private event Action<Panel> _onHide;

        public Panel(IComponent title = null)
        {
            _overlay = TssDom.Div("tss-panel-overlay");
            _panel = TssDom.Div("tss-panel tss-panel-small");
            _header = TssDom.Div("tss-panel-header");
            var title_ = TssDom.Div("tss-panel-title");
            if (title != null) title_.appendChild(title.Render());
            var close = TssDom.El("button", "tss-btn tss-btn-nobg tss-btn-noborder");
            close.innerHTML = "&#x2715;";
            TssDom.On(close, "click", e => Hide());
            _header.appendChild(title_);
            _header.appendChild(close);
            _content = TssDom.Div("tss-panel-content");
            _panel.appendChild(_header);
            _panel.appendChild(_content);
            _overlay.appendChild(_panel);
            TssDom.On(_overlay, "mousedown", e => { if (_lightDismiss && e.target == _overlay) Hide(); });
        }

        public HTMLElement Render() => _panel;

        private Panel Size(string cls)
        {
            foreach (var c in new[] { "tss-panel-small", "tss-panel-medium", "tss-panel-large", "tss-panel-full" }) _panel.classList.remove(c);
            _panel.classList.add(cls);
            return this;
        }

        public Panel Small() => Size("tss-panel-small");
        public Panel Medium() => Size("tss-panel-medium");
        public Panel Large() => Size("tss-panel-large");
        public Panel FullWidth() => Size("tss-panel-full");
        public Panel LightDismiss() { _lightDismiss = true; return this; }
        public Panel NoLightDismiss() { _lightDismiss = false; return this; }
        public Panel Content(IComponent content) { TssDom.SetChildren(_content, content?.Render()); return this; }
        public Panel OnHide(Action<Panel> onHide) { _onHide += onHide; return this; }

        public Panel Show()
        {
            if (_visible) return this;
            _visible = true;
            document.body.appendChild(_overlay);
            return this;
        }

        public void Hide()
        {
            if (!_visible) return;
            _visible = false;
            _overlay.remove();
            _onHide?.Invoke(this);
        }
    }
}
