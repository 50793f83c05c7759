// Stand-in for the Tesserae UI library: a tree of navigation links (expand/collapse, select).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static H5.Core.dom;

namespace Tesserae
{
    public class Nav : ComponentBase<Nav, HTMLElement>
    {
        private readonly List<NavLink> _links = new();
        private NavLink _selected;

        public Nav()
        {
            InnerElement = TssDom.Div("tss-nav");
        }

        public Nav Links(params NavLink[] links) { foreach (var l in links) Add(l); return this; }
        public void Add(NavLink link) { if (link == null) return; _links.Add(link); link.SetNav(this); InnerElement.appendChild(link.Render()); }
        public void Clear() { _links.Clear(); TssDom.ClearChildren(InnerElement); }
        public Nav Compact() { InnerElement.classList.add("tss-nav-compact"); return this; }
        public Nav NoLinkStyle() { InnerElement.classList.add("tss-nav-nolinkstyle"); return this; }
        public Nav SelectMarkerOnRight() { InnerElement.classList.add("tss-nav-marker-right"); return this; }

        internal void Selected(NavLink link)
        {
            if (_selected != null && _selected != link) _selected.SetSelectedSilently(false);
            _selected = link;
        }

        public class NavLink : ComponentBase<NavLink, HTMLElement>
        {
            private readonly HTMLElement _header;
            private readonly HTMLElement _expander;
            private readonly HTMLElement _children;
            private readonly List<NavLink> _links = new();
            private Func<Task<NavLink[]>> _linksAsync;
            private bool _expanded, _selected, _canSelectAndExpand, _loaded;
            private Nav _nav;
            private NavLink _parent;
            private event ComponentEventHandler<NavLink> _onSelected;

            public NavLink(string text) : this(new TextBlock(text)) { }

            public NavLink(IComponent content)
            {
                InnerElement = TssDom.Div("tss-nav-link");
                _header = TssDom.Div("tss-nav-link-header");
                _expander = TssDom.El("i", "tss-nav-link-expander");
                _header.appendChild(_expander);
                if (content != null) _header.appendChild(content.Render());
                _children = TssDom.Div("tss-nav-link-children");
                _children.style.display = "none";
                InnerElement.appendChild(_header);
                InnerElement.appendChild(_children);
                TssDom.On(_expander, "click", e => { UI.StopEvent(e); Toggle(); });
                TssDom.On(_header, "click", e =>
                {
                    if (HasChildren && !_canSelectAndExpand) { Toggle(); return; }
                    IsSelected = true;
                });
            }

            internal void SetNav(Nav nav) { _nav = nav; foreach (var l in _links) l.SetNav(nav); }
            private bool HasChildren => _links.Count > 0 || _linksAsync != null;

            public bool IsSelected
            {
                get => _selected;
                set
                {
                    SetSelectedSilently(value);
                    if (value) { _nav?.Selected(this); _onSelected?.Invoke(this); }
                }
            }

            internal void SetSelectedSilently(bool value)
            {
                _selected = value;
                _header.classList.toggle("tss-nav-link-selected", value);
            }

            public bool IsExpanded
            {
                get => _expanded;
                set
                {
                    _expanded = value;
                    _children.style.display = value ? "" : "none";
                    UpdateExpander();
                    if (value && _linksAsync != null && !_loaded) LoadAsync();
                }
            }

            private async void LoadAsync()
            {
                _loaded = true;
                var links = await _linksAsync();
                Links(links);
            }

            private void UpdateExpander() => _expander.className = "tss-nav-link-expander" + (HasChildren ? (_expanded ? " fi fi-rr-angle-small-down" : " fi fi-rr-angle-small-right") : "");

            public void Toggle() => IsExpanded = !IsExpanded;

            public NavLink Links(params NavLink[] links)
            {
                foreach (var l in links)
                {
                    if (l == null) continue;
                    _links.Add(l);
                    l._parent = this;
                    l.SetNav(_nav);
                    _children.appendChild(l.Render());
                }
                UpdateExpander();
                return this;
            }

            public NavLink LinksAsync(Func<Task<NavLink[]>> links) { _linksAsync = links; UpdateExpander(); return this; }
            public NavLink CanSelectAndExpand() { _canSelectAndExpand = true; return this; }
            public NavLink Expanded(bool value = true) { IsExpanded = value; return this; }
            public NavLink Selected(bool value = true) { IsSelected = value; return this; }
            public NavLink ExpandedIf(bool value) { if (value) IsExpanded = true; return this; }
            public NavLink SelectedIf(bool value) { if (value) IsSelected = true; return this; }

            public NavLink SelectedOrExpandedIf(bool value)
            {
                if (!value) return this;
                if (HasChildren) IsExpanded = true;
                else SetSelectedSilently(true);
                return this;
            }

            public NavLink OnSelected(ComponentEventHandler<NavLink> handler) { _onSelected += handler; return this; }
        }

        /// <summary>A link that shows a component; a disabled one is greyed and takes no clicks.</summary>
        public class ComponentInNavLink : NavLink
        {
            public ComponentInNavLink(IComponent content, bool isDisabled = false) : base(content)
            {
                if (isDisabled) InnerElement.classList.add("tss-disabled");
            }
        }
    }
}
