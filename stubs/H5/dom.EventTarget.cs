// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class EventTarget : JSWrapper
        {
            public void addEventListener(string type, Action<Event> listener) => AddListener(type, listener, false);
            public void addEventListener(string type, Action<Event> listener, bool useCapture) => AddListener(type, listener, useCapture);
            public void addEventListener(string type, Action listener) => AddListener(type, listener, false);
            public void addEventListener(string type, EventListener listener) => AddListener(type, listener?.Handler, false);
            public void addEventListener(string type, EventListener listener, bool useCapture) => AddListener(type, listener?.Handler, useCapture);
            public void removeEventListener(string type, Action<Event> listener) => RemoveListener(type, listener, false);
            public void removeEventListener(string type, Action<Event> listener, bool useCapture) => RemoveListener(type, listener, useCapture);
            public void removeEventListener(string type, Action listener) => RemoveListener(type, listener, false);
            public void removeEventListener(string type, EventListener listener) => RemoveListener(type, listener?.Handler, false);
            public void removeEventListener(string type, EventListener listener, bool useCapture) => RemoveListener(type, listener?.Handler, useCapture);
            public bool dispatchEvent(Event evt) => Call<bool>("dispatchEvent", evt);
            public Action<MouseEvent> onclick { get => GetHandler<Action<MouseEvent>>("click"); set => SetHandler("click", value); }
            public Action<MouseEvent> ondblclick { get => GetHandler<Action<MouseEvent>>("dblclick"); set => SetHandler("dblclick", value); }
            public Action<MouseEvent> oncontextmenu { get => GetHandler<Action<MouseEvent>>("contextmenu"); set => SetHandler("contextmenu", value); }
            public Action<MouseEvent> onmousedown { get => GetHandler<Action<MouseEvent>>("mousedown"); set => SetHandler("mousedown", value); }
            public Action<MouseEvent> onmouseup { get => GetHandler<Action<MouseEvent>>("mouseup"); set => SetHandler("mouseup", value); }
            public Action<MouseEvent> onmousemove { get => GetHandler<Action<MouseEvent>>("mousemove"); set => SetHandler("mousemove", value); }
            public Action<MouseEvent> onmouseenter { get => GetHandler<Action<MouseEvent>>("mouseenter"); set => SetHandler("mouseenter", value); }
            public Action<MouseEvent> onmouseleave { get => GetHandler<Action<MouseEvent>>("mouseleave"); set => SetHandler("mouseleave", value); }
            public Action<MouseEvent> onmouseover { get => GetHandler<Action<MouseEvent>>("mouseover"); set => SetHandler("mouseover", value); }
            public Action<MouseEvent> onmouseout { get => GetHandler<Action<MouseEvent>>("mouseout"); set => SetHandler("mouseout", value); }
            public Action<WheelEvent> onwheel { get => GetHandler<Action<WheelEvent>>("wheel"); set => SetHandler("wheel", value); }
            public Action<KeyboardEvent> onkeydown { get => GetHandler<Action<KeyboardEvent>>("keydown"); set => SetHandler("keydown", value); }
            public Action<KeyboardEvent> onkeyup { get => GetHandler<Action<KeyboardEvent>>("keyup"); set => SetHandler("keyup", value); }
            public Action<KeyboardEvent> onkeypress { get => GetHandler<Action<KeyboardEvent>>("keypress"); set => SetHandler("keypress", value); }
            public Action<FocusEvent> onfocus { get => GetHandler<Action<FocusEvent>>("focus"); set => SetHandler("focus", value); }
            public Action<FocusEvent> onblur { get => GetHandler<Action<FocusEvent>>("blur"); set => SetHandler("blur", value); }
            public Action<Event> oninput { get => GetHandler<Action<Event>>("input"); set => SetHandler("input", value); }
            public Action<Event> onchange { get => GetHandler<Action<Event>>("change"); set => SetHandler("change", value); }
            public Action<Event> onscroll { get => GetHandler<Action<Event>>("scroll"); set => SetHandler("scroll", value); }
            public Action<Event> onresize { get => GetHandler<Action<Event>>("resize"); set => SetHandler("resize", value); }
            public Action<Event> onload { get => GetHandler<Action<Event>>("load"); set => SetHandler("load", value); }
            public Action<ErrorEvent> onerror { get => GetHandler<Action<ErrorEvent>>("error"); set => SetHandler("error", value); }
            public Action<Event> onsubmit { get => GetHandler<Action<Event>>("submit"); set => SetHandler("submit", value); }
            public Action<ClipboardEvent> onpaste { get => GetHandler<Action<ClipboardEvent>>("paste"); set => SetHandler("paste", value); }
            public Action<ClipboardEvent> oncopy { get => GetHandler<Action<ClipboardEvent>>("copy"); set => SetHandler("copy", value); }
            public Action<ClipboardEvent> oncut { get => GetHandler<Action<ClipboardEvent>>("cut"); set => SetHandler("cut", value); }
            public Action<DragEvent> ondrag { get => GetHandler<Action<DragEvent>>("drag"); set => SetHandler("drag", value); }
            public Action<DragEvent> ondragstart { get => GetHandler<Action<DragEvent>>("dragstart"); set => SetHandler("dragstart", value); }
            public Action<DragEvent> ondragend { get => GetHandler<Action<DragEvent>>("dragend"); set => SetHandler("dragend", value); }
            public Action<DragEvent> ondragenter { get => GetHandler<Action<DragEvent>>("dragenter"); set => SetHandler("dragenter", value); }
            public Action<DragEvent> ondragleave { get => GetHandler<Action<DragEvent>>("dragleave"); set => SetHandler("dragleave", value); }
            public Action<DragEvent> ondragover { get => GetHandler<Action<DragEvent>>("dragover"); set => SetHandler("dragover", value); }
            public Action<DragEvent> ondrop { get => GetHandler<Action<DragEvent>>("drop"); set => SetHandler("drop", value); }
            public Action<PointerEvent> onpointerdown { get => GetHandler<Action<PointerEvent>>("pointerdown"); set => SetHandler("pointerdown", value); }
            public Action<PointerEvent> onpointerup { get => GetHandler<Action<PointerEvent>>("pointerup"); set => SetHandler("pointerup", value); }
            public Action<PointerEvent> onpointermove { get => GetHandler<Action<PointerEvent>>("pointermove"); set => SetHandler("pointermove", value); }
            public Action<TouchEvent> ontouchstart { get => GetHandler<Action<TouchEvent>>("touchstart"); set => SetHandler("touchstart", value); }
            public Action<TouchEvent> ontouchend { get => GetHandler<Action<TouchEvent>>("touchend"); set => SetHandler("touchend", value); }
            public Action<TouchEvent> ontouchmove { get => GetHandler<Action<TouchEvent>>("touchmove"); set => SetHandler("touchmove", value); }
            public Action<BeforeUnloadEvent> onbeforeunload { get => GetHandler<Action<BeforeUnloadEvent>>("beforeunload"); set => SetHandler("beforeunload", value); }
            public Action<Event> onhashchange { get => GetHandler<Action<Event>>("hashchange"); set => SetHandler("hashchange", value); }
            public Action<Event> onpopstate { get => GetHandler<Action<Event>>("popstate"); set => SetHandler("popstate", value); }
            public Action<Event> onselectstart { get => GetHandler<Action<Event>>("selectstart"); set => SetHandler("selectstart", value); }
        }

        public partial class EventListener
        {
            public Action<Event> Handler { get; }
            public EventListener(Action<Event> handler) { Handler = handler; }
        }
    }
}
