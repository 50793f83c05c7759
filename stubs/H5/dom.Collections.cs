// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class DOMTokenList : JSWrapper
        {
            public double length => Get<double>("length");
            public void add(params string[] tokens) => Call("add", tokens);
            public void remove(params string[] tokens) => Call("remove", tokens);
            public bool contains(string token) => Call<bool>("contains", token);
            public bool toggle(string token) => Call<bool>("toggle", token);
            public bool toggle(string token, bool force) => Call<bool>("toggle", token, force);
            public void replace(string oldToken, string newToken) => Call("replace", oldToken, newToken);
            public string item(double index) => Call<string>("item", index);
            public string this[int index] => Get<string>(index.ToString());
        }

        public partial class NodeList : JSWrapper, System.Collections.Generic.IEnumerable<Node>
        {
            public double length => Get<double>("length");
            public Node item(double index) => Call<Node>("item", index);
            public Node this[int index] => Get<Node>(index.ToString());
            /// <summary>
            /// The length is read once before the walk. If a live list such as childNodes shrinks
            /// during the loop, the later indexes are read past its new end. JS for...of reads the
            /// length again at each step and stops there.
            /// </summary>
            public System.Collections.Generic.IEnumerator<Node> GetEnumerator() { var n = (int)length; for (int i = 0; i < n; i++) yield return this[i]; }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public partial class NodeListOf<T> : JSWrapper, System.Collections.Generic.IEnumerable<T> where T : Node
        {
            public double length => Get<double>("length");
            public T item(double index) => Call<T>("item", index);
            public T this[int index] => Get<T>(index.ToString());
            public System.Collections.Generic.IEnumerator<T> GetEnumerator() { var n = (int)length; for (int i = 0; i < n; i++) yield return this[i]; }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public partial class HTMLCollection : JSWrapper, System.Collections.Generic.IEnumerable<Element>
        {
            public double length => Get<double>("length");
            public Element item(double index) => Call<Element>("item", index);
            public Element namedItem(string name) => Call<Element>("namedItem", name);
            public Element this[int index] => Get<Element>(index.ToString());
            /// <summary>
            /// The count is also fixed up front here. HTMLCollection is always live, so removing
            /// elements inside the loop leads to reads past the new end.
            /// </summary>
            public System.Collections.Generic.IEnumerator<Element> GetEnumerator() { var n = (int)length; for (int i = 0; i < n; i++) yield return this[i]; }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public partial class DOMStringMap : JSWrapper
        {
            public new string this[string name] { get => Get<string>(name); set => Set(name, value); }
        }

        public partial class ClientRect : JSWrapper
        {
            protected ClientRect() { }
            protected ClientRect(JSObject js) : base(js) { }
            public double width { get => Get<double>("width"); set => Set("width", value); }
            public double height { get => Get<double>("height"); set => Set("height", value); }
            /// <summary>
            /// In the browser, top, left, right and bottom are read-only on DOMRect and follow from
            /// x, y, width and height, but this stub still gives them setters.
            /// </summary>
            public double top { get => Get<double>("top"); set => Set("top", value); }
            public double left { get => Get<double>("left"); set => Set("left", value); }
            public double right { get => Get<double>("right"); set => Set("right", value); }
            public double bottom { get => Get<double>("bottom"); set => Set("bottom", value); }
        }

        public partial class DOMRect : ClientRect
        {
            public DOMRect() : base(Interop.New("DOMRect")) { }
            public DOMRect(double x, double y, double width, double height) : base(Interop.New("DOMRect", x, y, width, height)) { }
            /// <summary>
            /// In the browser, DOMRect extends DOMRectReadOnly, not the other way round. So
            /// DOMRectReadOnly here inherits these setters, although its browser x and y are
            /// read-only.
            /// </summary>
            public double x { get => Get<double>("x"); set => Set("x", value); }
            public double y { get => Get<double>("y"); set => Set("y", value); }
        }

        public partial class DOMRectReadOnly : DOMRect
        {
        }

        public partial class FileList : JSWrapper
        {
            public double length => Get<double>("length");
            public File item(double index) => Call<File>("item", index);
            public File this[int index] => Get<File>(index.ToString());
        }

        public partial class Selection : JSWrapper
        {
            public Node anchorNode => Get<Node>("anchorNode");
            public double anchorOffset => Get<double>("anchorOffset");
            public Node focusNode => Get<Node>("focusNode");
            public double focusOffset => Get<double>("focusOffset");
            public bool isCollapsed => Get<bool>("isCollapsed");
            public double rangeCount => Get<double>("rangeCount");
            public string type => Get<string>("type");
            public Range getRangeAt(double index) => Call<Range>("getRangeAt", index);
            public void removeAllRanges() => Call("removeAllRanges");
            public void addRange(Range range) => Call("addRange", range);
            public void collapse(Node node, double offset) => Call("collapse", node, offset);
            public override string ToString() => Call<string>("toString");
        }

        public partial class Range : JSWrapper
        {
            public Node startContainer => Get<Node>("startContainer");
            public double startOffset => Get<double>("startOffset");
            public Node endContainer => Get<Node>("endContainer");
            public double endOffset => Get<double>("endOffset");
            public bool collapsed => Get<bool>("collapsed");
            public Node commonAncestorContainer => Get<Node>("commonAncestorContainer");
            public void setStart(Node node, double offset) => Call("setStart", node, offset);
            public void setEnd(Node node, double offset) => Call("setEnd", node, offset);
            public void selectNode(Node node) => Call("selectNode", node);
            public void selectNodeContents(Node node) => Call("selectNodeContents", node);
            public void collapse(bool toStart) => Call("collapse", toStart);
            public DOMRect getBoundingClientRect() => Call<DOMRect>("getBoundingClientRect");
            public void deleteContents() => Call("deleteContents");
            public void insertNode(Node node) => Call("insertNode", node);
            public Range cloneRange() => Call<Range>("cloneRange");
            public DocumentFragment cloneContents() => Call<DocumentFragment>("cloneContents");
            public override string ToString() => Call<string>("toString");
        }

        public partial class CanvasRenderingContext2D : JSWrapper
        {
            public string fillStyle { get => Get<string>("fillStyle"); set => Set("fillStyle", value); }
            public string strokeStyle { get => Get<string>("strokeStyle"); set => Set("strokeStyle", value); }
            public string font { get => Get<string>("font"); set => Set("font", value); }
            public string textAlign { get => Get<string>("textAlign"); set => Set("textAlign", value); }
            public string textBaseline { get => Get<string>("textBaseline"); set => Set("textBaseline", value); }
            public double lineWidth { get => Get<double>("lineWidth"); set => Set("lineWidth", value); }
            public double globalAlpha { get => Get<double>("globalAlpha"); set => Set("globalAlpha", value); }
            public void save() => Call("save");
            public void restore() => Call("restore");
            public void beginPath() => Call("beginPath");
            public void closePath() => Call("closePath");
            public void arc(double x, double y, double radius, double startAngle, double endAngle, bool anticlockwise) => Call("arc", x, y, radius, startAngle, endAngle, anticlockwise);
            public void fill() => Call("fill");
            public void stroke() => Call("stroke");
            public void fillText(string text, double x, double y) => Call("fillText", text, x, y);
            public void fillRect(double x, double y, double w, double h) => Call("fillRect", x, y, w, h);
            public void clearRect(double x, double y, double w, double h) => Call("clearRect", x, y, w, h);
            public void moveTo(double x, double y) => Call("moveTo", x, y);
            public void lineTo(double x, double y) => Call("lineTo", x, y);
        }

        public partial class IntersectionObserver : JSWrapper
        {
            public IntersectionObserver(Action<IntersectionObserverEntry[], IntersectionObserver> callback) : base() { Attach(Interop.New("IntersectionObserver", callback)); }
            public IntersectionObserver(Action<IntersectionObserverEntry[], IntersectionObserver> callback, IntersectionObserverInit options) : base() { Attach(Interop.New("IntersectionObserver", callback, options)); }
            protected IntersectionObserver() { }
            public void observe(Element target) => Call("observe", target);
            public void unobserve(Element target) => Call("unobserve", target);
            public void disconnect() => Call("disconnect");
        }

        public partial class IntersectionObserverEntry : JSWrapper
        {
            public bool isIntersecting => Get<bool>("isIntersecting");
            public double intersectionRatio => Get<double>("intersectionRatio");
            public Element target => Get<Element>("target");
            public DOMRect boundingClientRect => Get<DOMRect>("boundingClientRect");
        }
    }
}
