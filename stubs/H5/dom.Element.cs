// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class Element : Node
        {
            public string id { get => Get<string>("id"); set => Set("id", value); }
            public string className { get => Get<string>("className"); set => Set("className", value); }
            public string innerHTML { get => Get<string>("innerHTML"); set => Set("innerHTML", value); }
            public string outerHTML { get => Get<string>("outerHTML"); set => Set("outerHTML", value); }
            public string tagName => Get<string>("tagName");
            public DOMTokenList classList => Get<DOMTokenList>("classList");
            public HTMLCollection children => Get<HTMLCollection>("children");
            public Element firstElementChild => Get<Element>("firstElementChild");
            public Element lastElementChild => Get<Element>("lastElementChild");
            public Element nextElementSibling => Get<Element>("nextElementSibling");
            public Element previousElementSibling => Get<Element>("previousElementSibling");
            public double childElementCount => Get<double>("childElementCount");
            public double scrollTop { get => Get<double>("scrollTop"); set => Set("scrollTop", value); }
            public double scrollLeft { get => Get<double>("scrollLeft"); set => Set("scrollLeft", value); }
            public double scrollWidth => Get<double>("scrollWidth");
            public int scrollHeight => Get<int>("scrollHeight");
            public double clientWidth => Get<double>("clientWidth");
            public double clientHeight => Get<double>("clientHeight");
            public double clientTop => Get<double>("clientTop");
            public double clientLeft => Get<double>("clientLeft");
            public void setAttribute(string name, string value) => Call("setAttribute", name, value);
            public string getAttribute(string name) => Call<string>("getAttribute", name);
            public void removeAttribute(string name) => Call("removeAttribute", name);
            public bool hasAttribute(string name) => Call<bool>("hasAttribute", name);
            /// <summary>
            /// Has no second force argument as the DOM method does, so each call flips the
            /// attribute: it removes it if present and adds it if absent, returning whether it is
            /// now present.
            /// </summary>
            public bool toggleAttribute(string name) => Call<bool>("toggleAttribute", name);
            public DOMRect getBoundingClientRect() => Call<DOMRect>("getBoundingClientRect");
            public Element querySelector(string selectors) => Call<Element>("querySelector", selectors);
            public T querySelector<T>(string selectors) where T : Element => Call<T>("querySelector", selectors);
            public NodeListOf<Element> querySelectorAll(string selectors) => Call<NodeListOf<Element>>("querySelectorAll", selectors);
            public HTMLCollection getElementsByTagName(string name) => Call<HTMLCollection>("getElementsByTagName", name);
            public HTMLCollection getElementsByClassName(string classNames) => Call<HTMLCollection>("getElementsByClassName", classNames);
            public Element closest(string selector) => Call<Element>("closest", selector);
            public bool matches(string selectors) => Call<bool>("matches", selectors);
            public void remove() => Call("remove");
            public void scrollIntoView() => Call("scrollIntoView");
            public void scrollIntoView(bool alignToTop) => Call("scrollIntoView", alignToTop);
            public void scrollIntoView(ScrollIntoViewOptions options) => Call("scrollIntoView", options);
            public void scrollTo(double x, double y) => Call("scrollTo", x, y);
            public void scrollTo(ScrollToOptions options) => Call("scrollTo", options);
            public void scrollBy(double x, double y) => Call("scrollBy", x, y);
            public void insertAdjacentHTML(string position, string text) => Call("insertAdjacentHTML", position, text);
            public Element insertAdjacentElement(string position, Element element) => Call<Element>("insertAdjacentElement", position, element);
            /// <summary>
            /// Takes one Node only, while the DOM append and prepend also take several nodes or
            /// plain strings in one call.
            /// </summary>
            public void append(Node node) => Call("append", node);
            public void prepend(Node node) => Call("prepend", node);
            public void requestPointerLock() => Call("requestPointerLock");
            public void setPointerCapture(double pointerId) => Call("setPointerCapture", pointerId);
            public void releasePointerCapture(double pointerId) => Call("releasePointerCapture", pointerId);
        }
    }
}
