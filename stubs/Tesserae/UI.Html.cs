// Stand-in for the Tesserae UI library: plain HTML element helpers (UI._, UI.Div, UI.Span ...).
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public static partial class UI
    {
        public static Attributes _(string className = null, string id = null, string src = null, string href = null, string rel = null, string target = null,
            string text = null, string type = null, string role = null, string alt = null, string name = null, string value = null, string title = null,
            Action<CSSStyleDeclaration> styles = null, string ariaLabel = null, bool? disabled = null, int? tabIndex = null, string download = null,
            string t = null)
        {
            // t is a short name for text.
            text ??= t;
            return new Attributes
            {
                ClassName = className, Id = id, Src = src, Href = href, Rel = rel, Target = target, Text = text, Type = type, Role = role, Alt = alt,
                Name = name, Value = value, Title = title, Styles = styles, AriaLabel = ariaLabel, Disabled = disabled, TabIndex = tabIndex, Download = download
            };
        }

        /// <summary>All fifteen given in order, as one caller does: here the aria label comes before the styles. It builds the attributes
        /// itself: a call to the general overload with these fifteen arguments would pick this overload again.</summary>
        public static Attributes _(string className, string id, string src, string href, string rel, string target, string text, string type, string role,
            string alt, string name, string value, string title, string ariaLabel, Action<CSSStyleDeclaration> styles)
            => new Attributes
            {
                ClassName = className, Id = id, Src = src, Href = href, Rel = rel, Target = target, Text = text, Type = type, Role = role, Alt = alt,
                Name = name, Value = value, Title = title, Styles = styles, AriaLabel = ariaLabel
            };

        private static T Make<T>(string tag, Attributes a, HTMLElement[] children) where T : HTMLElement
        {
            var el = (T)document.createElement(tag);
            a?.Apply(el);
            if (children != null) foreach (var c in children) if (c != null) el.appendChild(c);
            return el;
        }

        public static HTMLDivElement Div(Attributes a, params HTMLElement[] children) => Make<HTMLDivElement>("div", a, children);
        public static HTMLSpanElement Span(Attributes a, params HTMLElement[] children) => Make<HTMLSpanElement>("span", a, children);
        public static HTMLSpanElement Span(Attributes a, IComponent content) => Span(a, content.Render());
        public static HTMLElement I(Attributes a, params HTMLElement[] children) => Make<HTMLElement>("i", a, children);
        public static HTMLParagraphElement P(Attributes a, params HTMLElement[] children) => Make<HTMLParagraphElement>("p", a, children);
        public static HTMLAnchorElement A(Attributes a, params HTMLElement[] children) => Make<HTMLAnchorElement>("a", a, children);
        public static HTMLBRElement Br(Attributes a) => Make<HTMLBRElement>("br", a, null);
        public static HTMLButtonElement Button(Attributes a, params HTMLElement[] children) => Make<HTMLButtonElement>("button", a, children);
        public static HTMLImageElement Image(Attributes a) => Make<HTMLImageElement>("img", a, null);
        public static HTMLIFrameElement IFrame(Attributes a = null) => Make<HTMLIFrameElement>("iframe", a, null);

        private static HTMLElement[] Rendered(IComponent[] children)
        {
            var r = new HTMLElement[children?.Length ?? 0];
            for (int i = 0; i < r.Length; i++) r[i] = children[i]?.Render();
            return r;
        }

        public static void ClearChildren(HTMLElement element) => TssDom.ClearChildren(element);
        public static void RemoveChildElements(HTMLElement element) => TssDom.ClearChildren(element);

        public static void StopEvent(Event e)
        {
            if (e == null) return;
            e.preventDefault();
            e.stopPropagation();
        }
    }

    // The UI helpers that are also called on the value itself: e.StopEvent(), element.IsMounted(), element.ClearChildren().
    public static class DomExtensions
    {
        public static void StopEvent(this Event e) => UI.StopEvent(e);
        public static bool IsMounted(this HTMLElement el) => UI.IsMounted(el);
        public static void ClearChildren(this HTMLElement element) => TssDom.ClearChildren(element);

        /// <summary>element.appendChild(component): appends the component's rendered element.</summary>
        public static T appendChild<T>(this HTMLElement element, T component) where T : IComponent
        {
            element.appendChild(component.Render());
            return component;
        }
    }
}
