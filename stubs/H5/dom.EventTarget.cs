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
            /// <summary>
            /// These overloads take only a capture flag, not the options object the DOM method also
            /// accepts, so once, passive and signal cannot be set through them.
            /// </summary>
            public void addEventListener(string type, Action<Event> listener) => AddListener(type, listener, false);
            public void addEventListener(string type, Action<Event> listener, bool useCapture) => AddListener(type, listener, useCapture);
            public void addEventListener(string type, Action listener) => AddListener(type, listener, false);
            public void addEventListener(string type, EventListener listener) => AddListener(type, listener?.Handler, false);
            public void addEventListener(string type, EventListener listener, bool useCapture) => AddListener(type, listener?.Handler, useCapture);
            public void addEventListener<T>(string type, Action<T> listener) where T : Event => AddListener(type, listener, false);
            public void removeEventListener<T>(string type, Action<T> listener) where T : Event => RemoveListener(type, listener, false);
            public void removeEventListener(string type, Action<Event> listener) => RemoveListener(type, listener, false);
            public void removeEventListener(string type, Action<Event> listener, bool useCapture) => RemoveListener(type, listener, useCapture);
            public void removeEventListener(string type, Action listener) => RemoveListener(type, listener, false);
            public void removeEventListener(string type, EventListener listener) => RemoveListener(type, listener?.Handler, false);
            public void removeEventListener(string type, EventListener listener, bool useCapture) => RemoveListener(type, listener?.Handler, useCapture);
            public bool dispatchEvent(Event evt) => Call<bool>("dispatchEvent", evt);
            public delegate void onclickFn(MouseEvent ev);
            public onclickFn onclick { get => GetHandler<onclickFn>("click"); set => SetHandler("click", value); }
            public delegate void ondblclickFn(MouseEvent ev);
            public ondblclickFn ondblclick { get => GetHandler<ondblclickFn>("dblclick"); set => SetHandler("dblclick", value); }
            public delegate void oncontextmenuFn(PointerEvent ev);
            public oncontextmenuFn oncontextmenu { get => GetHandler<oncontextmenuFn>("contextmenu"); set => SetHandler("contextmenu", value); }
            public delegate void onmousedownFn(MouseEvent ev);
            public onmousedownFn onmousedown { get => GetHandler<onmousedownFn>("mousedown"); set => SetHandler("mousedown", value); }
            public delegate void onmouseupFn(MouseEvent ev);
            public onmouseupFn onmouseup { get => GetHandler<onmouseupFn>("mouseup"); set => SetHandler("mouseup", value); }
            public delegate void onmousemoveFn(MouseEvent ev);
            public onmousemoveFn onmousemove { get => GetHandler<onmousemoveFn>("mousemove"); set => SetHandler("mousemove", value); }
            public delegate void onmouseenterFn(MouseEvent ev);
            public onmouseenterFn onmouseenter { get => GetHandler<onmouseenterFn>("mouseenter"); set => SetHandler("mouseenter", value); }
            public delegate void onmouseleaveFn(MouseEvent ev);
            public onmouseleaveFn onmouseleave { get => GetHandler<onmouseleaveFn>("mouseleave"); set => SetHandler("mouseleave", value); }
            public delegate void onmouseoverFn(MouseEvent ev);
            public onmouseoverFn onmouseover { get => GetHandler<onmouseoverFn>("mouseover"); set => SetHandler("mouseover", value); }
            public delegate void onmouseoutFn(MouseEvent ev);
            public onmouseoutFn onmouseout { get => GetHandler<onmouseoutFn>("mouseout"); set => SetHandler("mouseout", value); }
            public delegate void onwheelFn(WheelEvent ev);
            public onwheelFn onwheel { get => GetHandler<onwheelFn>("wheel"); set => SetHandler("wheel", value); }
            public delegate void onkeydownFn(KeyboardEvent ev);
            public onkeydownFn onkeydown { get => GetHandler<onkeydownFn>("keydown"); set => SetHandler("keydown", value); }
            public delegate void onkeyupFn(KeyboardEvent ev);
            public onkeyupFn onkeyup { get => GetHandler<onkeyupFn>("keyup"); set => SetHandler("keyup", value); }
            public delegate void onkeypressFn(KeyboardEvent ev);
            public onkeypressFn onkeypress { get => GetHandler<onkeypressFn>("keypress"); set => SetHandler("keypress", value); }
            public delegate void onfocusFn(FocusEvent ev);
            public onfocusFn onfocus { get => GetHandler<onfocusFn>("focus"); set => SetHandler("focus", value); }
            public delegate void onblurFn(FocusEvent ev);
            public onblurFn onblur { get => GetHandler<onblurFn>("blur"); set => SetHandler("blur", value); }
            public delegate void oninputFn(Event ev);
            public oninputFn oninput { get => GetHandler<oninputFn>("input"); set => SetHandler("input", value); }
            public delegate void onchangeFn(Event ev);
            public onchangeFn onchange { get => GetHandler<onchangeFn>("change"); set => SetHandler("change", value); }
            public delegate void onscrollFn(Event ev);
            public onscrollFn onscroll { get => GetHandler<onscrollFn>("scroll"); set => SetHandler("scroll", value); }
            public delegate void onresizeFn(Event ev);
            public onresizeFn onresize { get => GetHandler<onresizeFn>("resize"); set => SetHandler("resize", value); }
            public delegate void onloadFn(Event ev);
            public onloadFn onload { get => GetHandler<onloadFn>("load"); set => SetHandler("load", value); }
            public delegate void onerrorFn(ErrorEvent ev);
            public onerrorFn onerror { get => GetHandler<onerrorFn>("error"); set => SetHandler("error", value); }
            public delegate void onsubmitFn(Event ev);
            public onsubmitFn onsubmit { get => GetHandler<onsubmitFn>("submit"); set => SetHandler("submit", value); }
            public delegate void onpasteFn(ClipboardEvent ev);
            public onpasteFn onpaste { get => GetHandler<onpasteFn>("paste"); set => SetHandler("paste", value); }
            public delegate void oncopyFn(ClipboardEvent ev);
            public oncopyFn oncopy { get => GetHandler<oncopyFn>("copy"); set => SetHandler("copy", value); }
            public delegate void oncutFn(ClipboardEvent ev);
            public oncutFn oncut { get => GetHandler<oncutFn>("cut"); set => SetHandler("cut", value); }
            public delegate void ondragFn(DragEvent ev);
            public ondragFn ondrag { get => GetHandler<ondragFn>("drag"); set => SetHandler("drag", value); }
            public delegate void ondragstartFn(DragEvent ev);
            public ondragstartFn ondragstart { get => GetHandler<ondragstartFn>("dragstart"); set => SetHandler("dragstart", value); }
            public delegate void ondragendFn(DragEvent ev);
            public ondragendFn ondragend { get => GetHandler<ondragendFn>("dragend"); set => SetHandler("dragend", value); }
            public delegate void ondragenterFn(DragEvent ev);
            public ondragenterFn ondragenter { get => GetHandler<ondragenterFn>("dragenter"); set => SetHandler("dragenter", value); }
            public delegate void ondragleaveFn(DragEvent ev);
            public ondragleaveFn ondragleave { get => GetHandler<ondragleaveFn>("dragleave"); set => SetHandler("dragleave", value); }
            public delegate void ondragoverFn(DragEvent ev);
            public ondragoverFn ondragover { get => GetHandler<ondragoverFn>("dragover"); set => SetHandler("dragover", value); }
            public delegate void ondropFn(DragEvent ev);
            public ondropFn ondrop { get => GetHandler<ondropFn>("drop"); set => SetHandler("drop", value); }
            public delegate void onpointerdownFn(PointerEvent ev);
            public onpointerdownFn onpointerdown { get => GetHandler<onpointerdownFn>("pointerdown"); set => SetHandler("pointerdown", value); }
            public delegate void onpointerupFn(PointerEvent ev);
            public onpointerupFn onpointerup { get => GetHandler<onpointerupFn>("pointerup"); set => SetHandler("pointerup", value); }
            public delegate void onpointermoveFn(PointerEvent ev);
            public onpointermoveFn onpointermove { get => GetHandler<onpointermoveFn>("pointermove"); set => SetHandler("pointermove", value); }
            public delegate void ontouchstartFn(TouchEvent ev);
            public ontouchstartFn ontouchstart { get => GetHandler<ontouchstartFn>("touchstart"); set => SetHandler("touchstart", value); }
            public delegate void ontouchendFn(TouchEvent ev);
            public ontouchendFn ontouchend { get => GetHandler<ontouchendFn>("touchend"); set => SetHandler("touchend", value); }
            public delegate void ontouchmoveFn(TouchEvent ev);
            public ontouchmoveFn ontouchmove { get => GetHandler<ontouchmoveFn>("touchmove"); set => SetHandler("touchmove", value); }
            public delegate void onbeforeunloadFn(BeforeUnloadEvent ev);
            public onbeforeunloadFn onbeforeunload { get => GetHandler<onbeforeunloadFn>("beforeunload"); set => SetHandler("beforeunload", value); }
            public delegate void onhashchangeFn(Event ev);
            public onhashchangeFn onhashchange { get => GetHandler<onhashchangeFn>("hashchange"); set => SetHandler("hashchange", value); }
            public delegate void onpopstateFn(Event ev);
            public onpopstateFn onpopstate { get => GetHandler<onpopstateFn>("popstate"); set => SetHandler("popstate", value); }
            public delegate void onselectstartFn(Event ev);
            public onselectstartFn onselectstart { get => GetHandler<onselectstartFn>("selectstart"); set => SetHandler("selectstart", value); }
        }

        public partial class EventListener
        {
            public Action<Event> Handler { get; }
            /// <summary>
            /// The DOM treats an EventListener as an object with a handleEvent method; this one
            /// only holds a delegate, and the EventListener overloads of addEventListener and
            /// removeEventListener pass that delegate in place of the object.
            /// </summary>
            public EventListener(Action<Event> handler) { Handler = handler; }
        }
    }
}
