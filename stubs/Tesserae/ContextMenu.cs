// Stand-in for the Tesserae UI library: a popup menu of items shown at an element or a point.
using System;
using System.Collections.Generic;
using static H5.Core.dom;

namespace Tesserae
{
    public class ContextMenu : ComponentBase<ContextMenu, HTMLElement>
    {
        private readonly List<Item> _items = new();
        private HTMLElement _popup;
        private Action<Event> _outside;
        private event Action _onHide;

        public ContextMenu()
        {
            InnerElement = TssDom.Div("tss-contextmenu");
        }

        public ContextMenu Items(params Item[] items)
        {
            foreach (var i in items) if (i != null) { _items.Add(i); i.Menu = this; InnerElement.appendChild(i.Render()); }
            return this;
        }

        public static readonly List<ContextMenu> Opened = new();

        public void Add(Item item) => Items(item);

        public void Clear()
        {
            foreach (var i in _items) i.Menu = null;
            _items.Clear();
            TssDom.ClearChildren(InnerElement);
        }

        public ContextMenu Items(IEnumerable<Item> items) => Items(new List<Item>(items).ToArray());

        public ContextMenu OnHide(Action onHide) { _onHide += onHide; return this; }

        public void ShowFor(IComponent component) => ShowFor(component.Render());

        public void ShowFor(HTMLElement element)
        {
            var r = element.getBoundingClientRect();
            ShowAt(r.left, r.bottom, r.width);
        }

        public void ShowAt(double x, double y, double minWidth = 0)
        {
            Hide();
            _popup = TssDom.Div("tss-contextmenu-popup");
            _popup.appendChild(InnerElement);
            if (minWidth > 0) _popup.style.minWidth = TssDom.Px(minWidth);
            document.body.appendChild(_popup);
            Opened.Add(this);
            var p = _popup.getBoundingClientRect();
            _popup.style.left = TssDom.Px(Math.Max(4, Math.Min(x, window.innerWidth - p.width - 4)));
            _popup.style.top = TssDom.Px(Math.Max(4, Math.Min(y, window.innerHeight - p.height - 4)));
            _outside = e =>
            {
                var t = e.target as Node;
                if (t != null && _popup != null && _popup.contains(t)) return;
                Hide();
            };
            window.setTimeout(_ => { if (_popup != null) document.addEventListener("mousedown", _outside); }, 1);
        }

        public void Close() => Hide();

        public void Hide()
        {
            if (_popup == null) return;
            document.removeEventListener("mousedown", _outside);
            _popup.remove();
            _popup = null;
            Opened.Remove(this);
            _onHide?.Invoke();
        }

        public class Item : ComponentBase<Item, HTMLElement>
        {
            internal ContextMenu Menu;
            private ContextMenu _subMenu;

            public Item(string text = "") : this(new TextBlock(text)) { Text = text; }

            public Item(IComponent content)
            {
                InnerElement = TssDom.Div("tss-contextmenu-item");
                if (content != null) InnerElement.appendChild(content.Render());
                TssDom.On(InnerElement, "click", e =>
                {
                    if (InnerElement.classList.contains("tss-disabled")) return;
                    if (_subMenu != null) { var r = InnerElement.getBoundingClientRect(); _subMenu.ShowAt(r.right, r.top, 0); return; }
                    RaiseOnClick((MouseEvent)e);
                    Menu?.Hide();
                });
            }

            protected override HTMLElement EventTarget => TssDom.Div();

            public string Text { get; }

            public Item Divider() { InnerElement.classList.add("tss-contextmenu-divider"); return this; }
            public Item Header() { InnerElement.classList.add("tss-contextmenu-header"); return this; }
            public Item Disabled(bool value = true) { InnerElement.classList.toggle("tss-disabled", value); return this; }
            public Item SubMenu(ContextMenu subMenu) { _subMenu = subMenu; InnerElement.classList.add("tss-contextmenu-has-submenu"); return this; }
        }
    }
}
