// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class Event : JSWrapper
        {
            /// <summary>
            /// Only the type is passed, with no init dictionary, so an event built here has bubbles
            /// and cancelable both false; dispatchEvent then never bubbles it, and preventDefault
            /// has no effect on it.
            /// </summary>
            public Event(string type) : base(Interop.New("Event", type)) { }
            protected Event(JSObject js) : base(js) { }
            protected Event() { }
            public string type => Get<string>("type");
            public EventTarget target => Get<EventTarget>("target");
            public EventTarget currentTarget => Get<EventTarget>("currentTarget");
            public EventTarget srcElement => Get<EventTarget>("srcElement");
            public bool bubbles => Get<bool>("bubbles");
            public bool cancelable => Get<bool>("cancelable");
            public bool defaultPrevented => Get<bool>("defaultPrevented");
            public double timeStamp => Get<double>("timeStamp");
            public bool isTrusted => Get<bool>("isTrusted");
            public bool cancelBubble { get => Get<bool>("cancelBubble"); set => Set("cancelBubble", value); }
            public bool returnValue { get => Get<bool>("returnValue"); set => Set("returnValue", value); }
            public void preventDefault() => Call("preventDefault");
            public void stopPropagation() => Call("stopPropagation");
            public void stopImmediatePropagation() => Call("stopImmediatePropagation");
            public EventTarget[] composedPath() => Call<EventTarget[]>("composedPath");
        }

        public partial class UIEvent : Event
        {
            protected UIEvent() { }
            protected UIEvent(JSObject js) : base(js) { }
            public double detail => Get<double>("detail");
            public Window view => Get<Window>("view");
        }

        public partial class MouseEvent : UIEvent
        {
            /// <summary>
            /// As with Event, no init dictionary is passed, so the new event does not bubble, is
            /// not cancelable, and its coordinates, button and modifier flags all keep their DOM
            /// defaults of zero or false.
            /// </summary>
            public MouseEvent(string type) : base(Interop.New("MouseEvent", type)) { }
            protected MouseEvent() { }
            public double button => Get<double>("button");
            public double buttons => Get<double>("buttons");
            public double clientX => Get<double>("clientX");
            public double clientY => Get<double>("clientY");
            public double screenX => Get<double>("screenX");
            public double screenY => Get<double>("screenY");
            public double pageX => Get<double>("pageX");
            public double pageY => Get<double>("pageY");
            public double offsetX => Get<double>("offsetX");
            public double offsetY => Get<double>("offsetY");
            public int movementX => Get<int>("movementX");
            public double movementY => Get<double>("movementY");
            public double x => Get<double>("x");
            public double y => Get<double>("y");
            public bool ctrlKey => Get<bool>("ctrlKey");
            public bool shiftKey => Get<bool>("shiftKey");
            public bool altKey => Get<bool>("altKey");
            public bool metaKey => Get<bool>("metaKey");
            public EventTarget relatedTarget => Get<EventTarget>("relatedTarget");
        }

        public partial class KeyboardEvent : UIEvent
        {
            public string key => Get<string>("key");
            public string code => Get<string>("code");
            public double keyCode => Get<double>("keyCode");
            public double which => Get<double>("which");
            public double charCode => Get<double>("charCode");
            public double location => Get<double>("location");
            public bool ctrlKey => Get<bool>("ctrlKey");
            public bool shiftKey => Get<bool>("shiftKey");
            public bool altKey => Get<bool>("altKey");
            public bool metaKey => Get<bool>("metaKey");
            public bool repeat => Get<bool>("repeat");
            public bool isComposing => Get<bool>("isComposing");
        }

        public partial class FocusEvent : UIEvent
        {
            public EventTarget relatedTarget => Get<EventTarget>("relatedTarget");
        }

        public partial class WheelEvent : MouseEvent
        {
            public double deltaX => Get<double>("deltaX");
            public double deltaY => Get<double>("deltaY");
            public double deltaZ => Get<double>("deltaZ");
            public double deltaMode => Get<double>("deltaMode");
        }

        public partial class PointerEvent : MouseEvent
        {
            public double pointerId => Get<double>("pointerId");
            public string pointerType => Get<string>("pointerType");
            public bool isPrimary => Get<bool>("isPrimary");
        }

        public partial class DragEvent : MouseEvent
        {
            public DataTransfer dataTransfer => Get<DataTransfer>("dataTransfer");
        }

        public partial class ClipboardEvent : Event
        {
            public DataTransfer clipboardData => Get<DataTransfer>("clipboardData");
        }

        public partial class TouchEvent : UIEvent
        {
        }

        public partial class InputEvent : UIEvent
        {
            public string data => Get<string>("data");
            public string inputType => Get<string>("inputType");
        }

        public partial class ErrorEvent : Event
        {
            public string message => Get<string>("message");
            public string filename => Get<string>("filename");
            public double lineno => Get<double>("lineno");
            public object error => Get<object>("error");
        }

        public partial class ProgressEvent : Event
        {
            public double loaded => Get<double>("loaded");
            public double total => Get<double>("total");
            public bool lengthComputable => Get<bool>("lengthComputable");
        }

        public partial class BeforeUnloadEvent : Event
        {
        }

        public partial class MessageEvent : Event
        {
            public object data => Get<object>("data");
            public string origin => Get<string>("origin");
        }

        public partial class CustomEvent : Event
        {
            public object detail => Get<object>("detail");
        }

        public partial class DataTransfer : JSWrapper
        {
            public string dropEffect { get => Get<string>("dropEffect"); set => Set("dropEffect", value); }
            public string effectAllowed { get => Get<string>("effectAllowed"); set => Set("effectAllowed", value); }
            public FileList files => Get<FileList>("files");
            public DataTransferItemList items => Get<DataTransferItemList>("items");
            public string[] types => Get<string[]>("types");
            public string getData(string format) => Call<string>("getData", format);
            public void setData(string format, string data) => Call("setData", format, data);
            public void clearData() => Call("clearData");
            public void setDragImage(Element image, double x, double y) => Call("setDragImage", image, x, y);
        }

        public partial class DataTransferItemList : JSWrapper, System.Collections.Generic.IEnumerable<DataTransferItem>
        {
            public double length => Get<double>("length");
            public DataTransferItem this[int index] => Get<DataTransferItem>(index.ToString());
            public System.Collections.Generic.IEnumerator<DataTransferItem> GetEnumerator() { var n = (int)length; for (int i = 0; i < n; i++) yield return this[i]; }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public partial class DataTransferItem : JSWrapper
        {
            public string kind => Get<string>("kind");
            public string type => Get<string>("type");
            public File getAsFile() => Call<File>("getAsFile");
        }
    }
}
