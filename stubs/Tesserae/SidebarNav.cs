// Stand-in for the Tesserae UI library: a collapsible group of sidebar entries under a header entry.
using System;
using System.Collections.Generic;
using static H5.Core.dom;

namespace Tesserae
{
    public class SidebarNav : ISidebarItem
    {
        private static Func<string, string> _getState;
        private static Action<string, string> _setState;

        private readonly HTMLElement _container;
        private readonly SidebarButton _header;
        private readonly HTMLElement _children;
        private readonly HTMLElement _chevron;
        private readonly List<ISidebarItem> _items = new();
        private bool _collapsed;
        private bool _showDotIfEmpty;
        private Action _onClick;
        private readonly SettableObservable<bool> _collapsedStatus = new SettableObservable<bool>(false);

        public static void WithCollapseStatePersist(Func<string, string> get, Action<string, string> set)
        {
            _getState = get;
            _setState = set;
        }

        private SidebarNav(string identifier, SidebarButton header, bool initiallyCollapsed)
        {
            Identifier = identifier ?? "";
            _header = header;
            _container = TssDom.Div("tss-sidebar-nav");
            _chevron = TssDom.El("i", "tss-sidebar-nav-chevron fi fi-rr-angle-small-down");
            header.Render().insertBefore(_chevron, header.Render().firstChild);
            TssDom.On(_chevron, "click", e => { UI.StopEvent(e); Toggle(); });
            _children = TssDom.Div("tss-sidebar-nav-children");
            _container.appendChild(header.Render());
            _container.appendChild(_children);
            var stored = _getState?.Invoke("tss-sidebar-nav-" + Identifier);
            SetCollapsed(string.IsNullOrEmpty(stored) ? initiallyCollapsed : stored == "collapsed", false);
        }

        public SidebarNav(string identifier, string icon, string text, bool expanded = true, params SidebarCommand[] commands)
            : this(identifier, new SidebarButton(identifier, icon, text, commands), !expanded) { }

        public SidebarNav(string identifier, UIcons icon, string text, bool expanded = true, params SidebarCommand[] commands)
            : this(identifier, new SidebarButton(identifier, icon, text, commands), !expanded) { }

        public SidebarNav(string identifier, ISidebarIcon icon, string text, bool expanded = true, params SidebarCommand[] commands)
            : this(identifier, new SidebarButton(identifier, icon, text, commands), !expanded) { }

        public SidebarNav(string identifier, Emoji icon, string text, bool expanded = true, params SidebarCommand[] commands)
            : this(identifier, new SidebarButton(identifier, icon, text, commands), !expanded) { }

        public string Identifier { get; }
        public bool IsSelected { get => _header.IsSelected; set => _header.IsSelected = value; }
        public bool IsCollapsed { get => _collapsed; set => SetCollapsed(value); }
        public IObservable<bool> CollapsedStatus => _collapsedStatus;
        public HTMLElement CurrentRendered => _container;
        public HTMLElement Render() => _container;

        private void SetCollapsed(bool collapsed, bool persist = true)
        {
            _collapsed = collapsed;
            _children.style.display = collapsed ? "none" : "";
            _container.classList.toggle("tss-sidebar-nav-collapsed", collapsed);
            _collapsedStatus.Value = collapsed;
            if (persist) _setState?.Invoke("tss-sidebar-nav-" + Identifier, collapsed ? "collapsed" : "expanded");
        }

        public SidebarNav Add(ISidebarItem item)
        {
            if (item == null) return this;
            _items.Add(item);
            _children.appendChild(item.Render());
            UpdateDot();
            return this;
        }

        public SidebarNav Clear()
        {
            _items.Clear();
            TssDom.ClearChildren(_children);
            UpdateDot();
            return this;
        }

        public IReadOnlyList<ISidebarItem> Items => _items;

        public SidebarNav Collapse() { SetCollapsed(true); return this; }
        public SidebarNav Expand() { SetCollapsed(false); return this; }
        public SidebarNav Toggle() { SetCollapsed(!_collapsed); return this; }
        public SidebarNav Collapsed(bool collapsed = true) { SetCollapsed(collapsed); return this; }
        public SidebarNav Show() { _container.style.display = ""; return this; }
        public SidebarNav Hide() { _container.style.display = "none"; return this; }
        public SidebarNav SetText(string text) { _header.SetText(text); return this; }
        /// <summary>The header's click: a later handler replaces the one set before.</summary>
        public SidebarNav OnClick(Action action) { if (_onClick == null) _header.OnClick(() => _onClick()); _onClick = action; return this; }
        public SidebarNav OnRendered(Action action) { TssDom.WhenMounted(_container, action); return this; }
        public SidebarNav OnRendered(Action<HTMLElement> action) { TssDom.WhenMounted(_container, () => action(_container)); return this; }
        public SidebarNav ShowDotIfEmpty() { _showDotIfEmpty = true; UpdateDot(); return this; }
        private void UpdateDot() => _container.classList.toggle("tss-sidebar-nav-empty", _showDotIfEmpty && _items.Count == 0);
    }
}
