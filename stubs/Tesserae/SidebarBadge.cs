// Stand-in for the Tesserae UI library: a small badge (text and/or icon) shown on a sidebar button.
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public sealed class SidebarBadge : IComponent
    {
        private readonly HTMLElement _el;

        public SidebarBadge(string text, UIcons? icon = null, TextSize size = TextSize.XS)
        {
            _el = TssDom.Span("tss-sidebar-badge");
            _el.style.fontSize = size.ToFontSize();
            if (icon.HasValue) _el.appendChild(TssDom.El("i", icon.Value.ToClassName()));
            if (!string.IsNullOrEmpty(text)) { var t = TssDom.Span(); t.textContent = text; _el.appendChild(t); }
        }

        public SidebarBadge SemiTransparent() { _el.style.opacity = "0.6"; return this; }
        public SidebarBadge Style(Action<CSSStyleDeclaration> style) { style(_el.style); return this; }
        public HTMLElement Render() => _el;
    }
}
