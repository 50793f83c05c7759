// Stand-in for the Tesserae UI library: a stack whose keyed children the user can reorder by dragging.
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public class SortableStack : ComponentBase<SortableStack, HTMLElement>
    {
        private readonly List<(string key, HTMLElement el)> _items = new();
        private Action<string[]> _onSortingChanged;
        private string _dragged;

        public SortableStack(Stack.Orientation orientation = Stack.Orientation.Vertical)
        {
            InnerElement = TssDom.Div("tss-stack tss-sortable-stack");
            var horizontal = orientation == Stack.Orientation.Horizontal || orientation == Stack.Orientation.HorizontalReverse;
            InnerElement.style.flexDirection = horizontal ? "row" : "column";
            if (horizontal) InnerElement.classList.add("tss-stack-horizontal");
        }

        public string[] Order => _items.Select(i => i.key).ToArray();

        public void Add(string key, IComponent component)
        {
            var el = component.Render();
            _items.Add((key, el));
            InnerElement.appendChild(el);
            el.draggable = true;
            TssDom.On(el, "dragstart", e => _dragged = key);
            TssDom.On(el, "dragend", e => _dragged = null);
            TssDom.On(el, "dragover", e => { if (_dragged != null && _dragged != key) e.preventDefault(); });
            TssDom.On(el, "drop", e =>
            {
                if (_dragged == null || _dragged == key) return;
                e.preventDefault();
                var from = _items.FindIndex(i => i.key == _dragged);
                var to = _items.FindIndex(i => i.key == key);
                if (from < 0 || to < 0) return;
                var moved = _items[from];
                _items.RemoveAt(from);
                _items.Insert(to, moved);
                if (from < to) InnerElement.insertBefore(moved.el, el.nextSibling);
                else InnerElement.insertBefore(moved.el, el);
                _dragged = null;
                _onSortingChanged?.Invoke(Order);
            });
        }

        public void Clear()
        {
            _items.Clear();
            TssDom.ClearChildren(InnerElement);
        }

        public SortableStack OnSortingChanged(Action<string[]> onSortingChanged) { _onSortingChanged = onSortingChanged; return this; }
    }
}
