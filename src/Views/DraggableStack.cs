/*
 * A stack whose children can be reordered by HTML5 drag and drop. Add tracks each child in a
 * parallel list and attaches drag handlers to its rendered element. A drop moves the dragged child
 * to the target's index, rebuilds the base stack in that order, and passes the new order to the
 * registered callback. A static key shared by all instances makes a stack respond only to drags
 * that started in a stack with the same key.
 */
namespace Mosaik.Views
{
    using System;
    using System.Collections.Generic;
    using Tesserae;
    using static H5.Core.dom;

    public class DraggableStack : Stack
    {
        /// <summary>
        /// Static so that a drag started in one instance is visible to every instance; the handlers
        /// compare it with _key.
        /// </summary>
        private static string _beingDraggedKey;
        private readonly string _key;
        private IComponent _beingDragged;
        /// <summary>
        /// Holds the children in display order; the drop handler reorders this list and then
        /// rebuilds the base stack from it.
        /// </summary>
        private readonly List<IComponent> _list;
        private Action<IReadOnlyList<IComponent>> _onOrderChanged;

        public static bool IsDragging { get; private set; }

        public DraggableStack(string key, Orientation orientation = Orientation.Vertical)
            : base(orientation)
        {
            _list = new List<IComponent>();
            _key = key;
        }

        /// <summary>
        /// Because this hides the base Add rather than overriding it, calls made through a Stack
        /// reference add the child without tracking it or making it draggable.
        /// </summary>
        public new void Add(IComponent component)
        {
            base.Add(component);
            _list.Add(component);
            MakeDraggable(component);
        }

        public new void Clear()
        {
            base.Clear();
            _list.Clear();
        }

        private void MakeDraggable(IComponent component)
        {
            var element = component.Render();
            element.draggable = true;
            element.style.userSelect = "none";

            element.ondragstart += e =>
            {
                _beingDragged = component;
                _beingDraggedKey = _key;
                IsDragging = true;
                e.As<DragEvent>().dataTransfer.effectAllowed = "move";
            };

            element.ondragend += e =>
            {
                IsDragging = false;
            };

            element.ondragover += e =>
            {
                if (_beingDragged != null && _beingDragged != component && _beingDraggedKey == _key)
                {
                    UI.StopEvent(e);

                    // The class depends on direction: dragging the item at index 3 over index 1
                    // adds drag-is-over-top, while dragging it over index 5 adds
                    // drag-is-over-bottom.
                    if (_list.IndexOf(component) < _list.IndexOf(_beingDragged))
                    {
                        element.classList.add("drag-is-over-top");
                    }
                    else
                    {
                        element.classList.add("drag-is-over-bottom");
                    }

                    e.As<DragEvent>().dataTransfer.dropEffect = "move";
                }
            };

            element.ondragenter += e =>
            {
                if (_beingDragged != null && _beingDraggedKey == _key)
                {
                    UI.StopEvent(e);
                }
            };

            element.ondragleave += e =>
            {
                if (_beingDragged != null && _beingDraggedKey == _key)
                {
                    element.classList.remove("drag-is-over-top");
                    element.classList.remove("drag-is-over-bottom");
                }
            };

            element.ondrop += e =>
            {
                if (_beingDragged != null && _beingDraggedKey == _key)
                {
                    element.classList.remove("drag-is-over-top");
                    element.classList.remove("drag-is-over-bottom");

                    // With [A,B,C,D], dropping D on B gives index 1, [A,B,C] after removal, then
                    // [A,D,B,C]. Dropping A on C gives index 2, [B,C,D], then [B,C,A,D], so a
                    // downward move lands after the target.
                    var index = _list.IndexOf(component);
                    if (index >= 0)
                    {
                        _list.Remove(_beingDragged);
                        _list.Insert(index, _beingDragged);

                        // The base stack is emptied and refilled so that its rendered order
                        // matches _list.
                        base.Clear();

                        foreach (var c in _list)
                        {
                            base.Add(c);
                        }

                        RaiseChanged();
                    }
               }
            };
        }

        public void OnOrderChanged(Action<IReadOnlyList<IComponent>> onOrderChanged)
        {
            _onOrderChanged = onOrderChanged;
        }

        private void RaiseChanged()
        {
            // ToArray hands the callback a copy, so later drops do not change a list it kept.
            _onOrderChanged?.Invoke(_list.ToArray());
        }
    }
}
