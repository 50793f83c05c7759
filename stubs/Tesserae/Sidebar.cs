// Stand-in for the Tesserae UI library: the app sidebar (header, content and footer entries; open or closed to icons; shown or hidden; drag-sortable content).
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public partial class Sidebar : IComponent
    {
        private readonly HTMLElement _container;
        private readonly HTMLElement _header;
        private readonly HTMLElement _content;
        private readonly HTMLElement _footer;
        private readonly List<ISidebarItem> _headerItems = new();
        private readonly List<ISidebarItem> _contentItems = new();
        private readonly List<ISidebarItem> _footerItems = new();
        private bool _sortable;
        private Action<string> _onSortingChanged;
        private ISidebarItem _dragged;

        public Sidebar(bool sortable = false)
        {
            _container = TssDom.Div("tss-sidebar");
            _header = TssDom.Div("tss-sidebar-header");
            _content = TssDom.Div("tss-sidebar-content");
            _footer = TssDom.Div("tss-sidebar-footer");
            _container.appendChild(_header);
            _container.appendChild(_content);
            _container.appendChild(_footer);
            _sortable = sortable;
        }

        public HTMLElement Render() => _container;

        public bool IsClosed
        {
            get => _container.classList.contains("tss-sidebar-closed");
            set => _container.classList.toggle("tss-sidebar-closed", value);
        }

        // Showing and hiding (collapsing) the whole sidebar leave its open or closed state as it is.
        public Sidebar Show() { _container.classList.remove("tss-collapse"); return this; }
        public Sidebar Collapse() { _container.classList.add("tss-collapse"); return this; }
        public Sidebar Toggle() { IsClosed = !IsClosed; return this; }

        public Sidebar AddHeader(ISidebarItem item) { Add(_headerItems, _header, item, false); return this; }
        public Sidebar AddContent(ISidebarItem item) { Add(_contentItems, _content, item, true); return this; }
        public Sidebar AddFooter(ISidebarItem item) { Add(_footerItems, _footer, item, false); return this; }

        public Sidebar RemoveHeader(ISidebarItem item) { Remove(_headerItems, item); return this; }
        public Sidebar RemoveContent(ISidebarItem item) { Remove(_contentItems, item); return this; }
        public Sidebar RemoveFooter(ISidebarItem item) { Remove(_footerItems, item); return this; }

        public Sidebar Clear()
        {
            _headerItems.Clear(); _contentItems.Clear(); _footerItems.Clear();
            TssDom.ClearChildren(_header); TssDom.ClearChildren(_content); TssDom.ClearChildren(_footer);
            return this;
        }

        public IEnumerable<ISidebarItem> Items => _headerItems.Concat(_contentItems).Concat(_footerItems);

        private void Add(List<ISidebarItem> list, HTMLElement holder, ISidebarItem item, bool sortableArea)
        {
            if (item == null) return;
            list.Add(item);
            var el = item.Render();
            holder.appendChild(el);
            if (sortableArea) HookDrag(item, el);
        }

        private void Remove(List<ISidebarItem> list, ISidebarItem item)
        {
            if (item == null) return;
            list.Remove(item);
            item.Render().remove();
        }

        public Sidebar Sortable(bool sortable = true)
        {
            _sortable = sortable;
            foreach (var i in _contentItems) i.Render().draggable = sortable && !string.IsNullOrEmpty(i.Identifier);
            return this;
        }

        public Sidebar OnSortingChanged(Action<string> onSortingChanged) { _onSortingChanged = onSortingChanged; return this; }

        public string GetSorting() => string.Join(",", _contentItems.Select(i => i.Identifier).Where(i => !string.IsNullOrEmpty(i)));

        // Order is a comma separated list of identifiers; items not named keep their place after the named ones.
        public Sidebar LoadSorting(string order)
        {
            if (string.IsNullOrWhiteSpace(order)) return this;
            var ids = order.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            var sorted = _contentItems.OrderBy(i => { var k = ids.IndexOf(i.Identifier); return k < 0 ? int.MaxValue : k; }).ToList();
            _contentItems.Clear();
            _contentItems.AddRange(sorted);
            foreach (var i in sorted) _content.appendChild(i.Render());
            return this;
        }

        private void HookDrag(ISidebarItem item, HTMLElement el)
        {
            el.draggable = _sortable && !string.IsNullOrEmpty(item.Identifier);
            TssDom.On(el, "dragstart", e => { if (!_sortable) return; _dragged = item; el.classList.add("tss-sidebar-dragging"); });
            TssDom.On(el, "dragend", e => { el.classList.remove("tss-sidebar-dragging"); _dragged = null; });
            TssDom.On(el, "dragover", e => { if (_sortable && _dragged != null && _dragged != item) e.preventDefault(); });
            TssDom.On(el, "drop", e =>
            {
                if (!_sortable || _dragged == null || _dragged == item) return;
                e.preventDefault();
                var from = _contentItems.IndexOf(_dragged);
                var to = _contentItems.IndexOf(item);
                if (from < 0 || to < 0) return;
                _contentItems.RemoveAt(from);
                _contentItems.Insert(to, _dragged);
                if (from < to) _content.insertBefore(_dragged.Render(), el.nextSibling);
                else _content.insertBefore(_dragged.Render(), el);
                _dragged = null;
                _onSortingChanged?.Invoke(GetSorting());
            });
        }
    }
}
