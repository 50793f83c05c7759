// Stand-in for the Tesserae UI library: attributes for the plain HTML element helpers (UI._ / UI.Div ...).
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public sealed class Attributes
    {
        public string ClassName, Id, Src, Href, Rel, Target, Text, Type, Role, Alt, Name, Value, Title, AriaLabel, Download;
        public Action<CSSStyleDeclaration> Styles;
        public bool? Disabled;
        public int? TabIndex;

        internal void Apply(HTMLElement el)
        {
            if (!string.IsNullOrEmpty(ClassName)) el.className = ClassName;
            if (!string.IsNullOrEmpty(Id)) el.id = Id;
            if (Src != null) el.setAttribute("src", Src);
            if (Href != null) el.setAttribute("href", Href);
            if (Rel != null) el.setAttribute("rel", Rel);
            if (Target != null) el.setAttribute("target", Target);
            if (Type != null) el.setAttribute("type", Type);
            if (Role != null) el.setAttribute("role", Role);
            if (Alt != null) el.setAttribute("alt", Alt);
            if (Name != null) el.setAttribute("name", Name);
            if (Value != null) el.setAttribute("value", Value);
            if (Title != null) el.title = Title;
            if (AriaLabel != null) el.setAttribute("aria-label", AriaLabel);
            if (Download != null) el.setAttribute("download", Download);
            if (Disabled == true) el.setAttribute("disabled", "");
            if (TabIndex.HasValue) el.tabIndex = TabIndex.Value;
            if (Text != null) el.textContent = Text;
            Styles?.Invoke(el.style);
        }
    }
}
