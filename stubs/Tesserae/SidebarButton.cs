// Stand-in for the Tesserae UI library: a sidebar entry with an icon, a text, an optional badge and commands.
using System;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public partial class SidebarButton : ISidebarItem
    {
        private readonly HTMLElement _container;
        private readonly HTMLElement _iconHolder;
        private readonly HTMLElement _text;
        private readonly HTMLElement _commands;
        private readonly SidebarCommand[] _items;
        private event ComponentEventHandler<SidebarButton, MouseEvent> _onClick;
        private event ComponentEventHandler<SidebarButton, MouseEvent> _onContextMenu;
        private bool _isSelected;

        public SidebarButton(string identifier, ISidebarIcon icon, string text, SidebarBadge badge, params SidebarCommand[] items)
        {
            Identifier = identifier ?? "";
            _items = items ?? Array.Empty<SidebarCommand>();
            _container = TssDom.Div("tss-sidebar-btn");
            _iconHolder = TssDom.Div("tss-sidebar-btn-icon");
            if (icon != null) _iconHolder.appendChild(icon.Render());
            _text = TssDom.Div("tss-sidebar-btn-text");
            _text.textContent = text ?? "";
            _commands = TssDom.Div("tss-sidebar-btn-commands");
            foreach (var c in _items) if (c != null) _commands.appendChild(c.Render());
            _container.appendChild(_iconHolder);
            _container.appendChild(_text);
            if (badge != null) _container.appendChild(badge.Render());
            _container.appendChild(_commands);
            TssDom.On(_container, "click", e => _onClick?.Invoke(this, (MouseEvent)e));
            TssDom.On(_container, "contextmenu", e =>
            {
                if (_onContextMenu != null) { _onContextMenu(this, (MouseEvent)e); return; }
                var hook = _items.FirstOrDefault(c => c != null && c.HooksParentContextMenu);
                if (hook != null) { UI.StopEvent(e); hook.RaiseOnClick((MouseEvent)e); }
            });
        }

        public SidebarButton(string identifier, ISidebarIcon icon, string text, params SidebarCommand[] items) : this(identifier, icon, text, null, items) { }
        public SidebarButton(string identifier, UIcons icon, string text, SidebarBadge badge, params SidebarCommand[] items) : this(identifier, new FontSidebarIcon(icon.ToClassName()), text, badge, items) { }
        public SidebarButton(string identifier, UIcons icon, string text, params SidebarCommand[] items) : this(identifier, icon, text, null, items) { }
        public SidebarButton(string identifier, string icon, string text, SidebarBadge badge, params SidebarCommand[] items) : this(identifier, new FontSidebarIcon(icon), text, badge, items) { }
        public SidebarButton(string identifier, string icon, string text, params SidebarCommand[] items) : this(identifier, icon, text, null, items) { }
        public SidebarButton(string identifier, Emoji icon, string text, SidebarBadge badge, params SidebarCommand[] items) : this(identifier, new FontSidebarIcon("ec " + icon), text, badge, items) { }
        public SidebarButton(string identifier, Emoji icon, string text, params SidebarCommand[] items) : this(identifier, icon, text, null, items) { }
        public SidebarButton(UIcons icon, string text, params SidebarCommand[] items) : this(null, icon, text, null, items) { }

        public string Identifier { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; _container.classList.toggle("tss-sidebar-selected", value); }
        }

        public string Text => _text.textContent;

        public HTMLElement Render() => _container;

        public SidebarButton SetIcon(ISidebarIcon icon) { TssDom.SetChildren(_iconHolder, icon?.Render()); return this; }
        public SidebarButton SetIcon(UIcons icon, UIconsWeight weight = UIconsWeight.Regular) => SetIcon(new FontSidebarIcon(icon.ToClassName(weight)));
        public SidebarButton SetIcon(Emoji icon, bool spin = false)
        {
            SetIcon(new FontSidebarIcon("ec " + icon));
            _iconHolder.classList.toggle("tss-spin", spin);
            return this;
        }
        public SidebarButton SetIcon(string icon) => SetIcon(new FontSidebarIcon(icon));
        public SidebarButton SetText(string text) { _text.textContent = text ?? ""; return this; }
        public SidebarButton OnClick(Action action) { _onClick += (s, e) => action(); _container.classList.add("tss-clickable"); return this; }
        public SidebarButton OnClick(ComponentEventHandler<SidebarButton, MouseEvent> handler) { _onClick += handler; _container.classList.add("tss-clickable"); return this; }
        public SidebarButton OnContextMenu(ComponentEventHandler<SidebarButton, MouseEvent> handler) { _onContextMenu += handler; return this; }
        /// <summary>A click on the item's icon: the handler gets the icon's element and the click.</summary>
        public SidebarButton OnOpenIconClick(Action<HTMLElement, MouseEvent> handler)
        {
            TssDom.On(_iconHolder, "click", e => { UI.StopEvent(e); handler(_iconHolder, (MouseEvent)e); });
            return this;
        }
        public SidebarButton OnRendered(Action action) { TssDom.WhenMounted(_container, action); return this; }
        public SidebarButton OnRendered(Action<HTMLElement> action) { TssDom.WhenMounted(_container, () => action(_container)); return this; }
        public SidebarButton Light() { _container.classList.add("tss-sidebar-light"); return this; }
        public SidebarButton CommandsAlwaysVisible() { _container.classList.add("tss-sidebar-commands-visible"); return this; }
        public SidebarButton Primary() { _container.classList.add("tss-sidebar-primary"); return this; }
        public SidebarButton Danger() { _container.classList.add("tss-sidebar-danger"); return this; }
        public SidebarButton Default() { _container.classList.remove("tss-sidebar-primary"); _container.classList.remove("tss-sidebar-danger"); return this; }
        public void RaiseOnClick(MouseEvent e) => _onClick?.Invoke(this, e);
    }
}
