// Stand-in for the Tesserae UI library: base class of components built on one root element.
using System;
using H5;
using static H5.Core.dom;

namespace Tesserae
{
    public abstract class ComponentBase<T, THTML> : IComponent where T : ComponentBase<T, THTML> where THTML : HTMLElement
    {
        public THTML InnerElement { get; protected set; }

        public virtual HTMLElement Render() => InnerElement;

        protected virtual HTMLElement EventTarget => InnerElement;

        protected event ComponentEventHandler<T, MouseEvent> onClick;
        protected event ComponentEventHandler<T, MouseEvent> onContextMenu;
        private bool _clickHooked, _contextMenuHooked;

        public virtual T OnClick(ComponentEventHandler<T, MouseEvent> onClick, bool clearPrevious = true, bool preventDefault = false)
        {
            if (clearPrevious) this.onClick = null;
            HookClick();
            if (preventDefault) this.onClick += (s, e) => e?.preventDefault();
            this.onClick += onClick;
            return (T)this;
        }

        /// <summary>clicked is the name some callers give clearPrevious: true replaces the handlers set before.</summary>
        public T OnClick(ComponentEventHandler<T, MouseEvent> onClick, bool clicked) => OnClick(onClick, clearPrevious: clicked);

        public virtual T OnClick(Action action, bool clearPrevious = true, bool preventDefault = false) => OnClick((s, e) => action(), clearPrevious, preventDefault);

        public T OnContextMenu(ComponentEventHandler<T, MouseEvent> onContextMenu, bool clearPrevious = true)
        {
            if (clearPrevious) this.onContextMenu = null;
            if (!_contextMenuHooked)
            {
                _contextMenuHooked = true;
                TssDom.On(EventTarget, "contextmenu", e => this.onContextMenu?.Invoke((T)this, (MouseEvent)e));
            }
            this.onContextMenu += onContextMenu;
            return (T)this;
        }

        public T OnContextMenu(Action action, bool clearPrevious = true) => OnContextMenu((s, e) => action(), clearPrevious);

        private void HookClick()
        {
            if (_clickHooked) return;
            _clickHooked = true;
            TssDom.On(EventTarget, "click", e => RaiseOnClick((MouseEvent)e));
        }

        public virtual void RaiseOnClick(MouseEvent e) => onClick?.Invoke((T)this, e);

        protected bool HasClickHandler => onClick != null;
    }
}
