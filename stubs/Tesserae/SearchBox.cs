// Stand-in for the Tesserae UI library: a search input that reports the typed search (on Enter, or as you type).
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public class SearchBox : ComponentBase<SearchBox, HTMLInputElement>
    {
        private readonly HTMLElement _container;
        private readonly HTMLElement _icon;
        private bool _searchAsYouType;
        private event ComponentEventHandler<SearchBox, string> _onSearch;
        private event ComponentEventHandler<SearchBox, Event> _onChange;

        public SearchBox(string placeholder = "")
        {
            InnerElement = (HTMLInputElement)document.createElement("input");
            InnerElement.type = "text";
            InnerElement.className = "tss-searchbox";
            InnerElement.placeholder = placeholder ?? "";
            _container = TssDom.Div("tss-searchbox-container");
            _icon = TssDom.El("i", "tss-searchbox-icon fi fi-rr-search");
            _container.appendChild(_icon);
            _container.appendChild(InnerElement);
            TssDom.On(InnerElement, "keyup", e =>
            {
                if (((KeyboardEvent)e).key == "Enter" || _searchAsYouType) _onSearch?.Invoke(this, Text);
            });
            TssDom.On(InnerElement, "input", e => _onChange?.Invoke(this, e));
        }

        public override HTMLElement Render() => _container;

        public string Text
        {
            get => InnerElement.value;
            set => InnerElement.value = value ?? "";
        }

        public string Placeholder { get => InnerElement.placeholder; set => InnerElement.placeholder = value ?? ""; }

        public SearchBox SetText(string text) { Text = text; return this; }
        public SearchBox SetPlaceholder(string text) { Placeholder = text; return this; }
        public SearchBox SearchAsYouType() { _searchAsYouType = true; return this; }
        public SearchBox SetIcon(string icon) { _icon.className = "tss-searchbox-icon " + UIconsExtensions.WithIconClasses(icon); return this; }
        public SearchBox SetIcon(UIcons icon, UIconsWeight weight = UIconsWeight.Regular) => SetIcon(icon.ToClassName(weight));
        public SearchBox NoIcon() { _icon.style.display = "none"; return this; }
        public SearchBox Underlined() { _container.classList.add("tss-searchbox-underlined"); return this; }
        public SearchBox Focus() { TssDom.WhenMounted(InnerElement, () => InnerElement.focus()); return this; }
        public SearchBox OnSearch(ComponentEventHandler<SearchBox, string> handler) { _onSearch += handler; return this; }
        public SearchBox OnChange(ComponentEventHandler<SearchBox, Event> handler) { _onChange += handler; return this; }
    }
}
