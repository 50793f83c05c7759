// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class Document : Node
        {
            public HTMLElement body => Get<HTMLElement>("body");
            public HTMLHeadElement head => Get<HTMLHeadElement>("head");
            public HTMLElement documentElement => Get<HTMLElement>("documentElement");
            public Element activeElement => Get<Element>("activeElement");
            public string title { get => Get<string>("title"); set => Set("title", value); }
            public string cookie { get => Get<string>("cookie"); set => Set("cookie", value); }
            public string readyState => Get<string>("readyState");
            public bool hidden => Get<bool>("hidden");
            public string visibilityState => Get<string>("visibilityState");
            public Window defaultView => Get<Window>("defaultView");
            public Location location => Get<Location>("location");
            public DOMImplementation implementation => Get<DOMImplementation>("implementation");
            public string URL => Get<string>("URL");
            public string referrer => Get<string>("referrer");
            public HTMLElement createElement(string tagName) => Call<HTMLElement>("createElement", tagName);
            public Element createElementNS(string namespaceURI, string qualifiedName) => Call<Element>("createElementNS", namespaceURI, qualifiedName);
            public Text createTextNode(string data) => Call<Text>("createTextNode", data);
            public DocumentFragment createDocumentFragment() => Call<DocumentFragment>("createDocumentFragment");
            public Range createRange() => Call<Range>("createRange");
            public Element getElementById(string elementId) => Call<Element>("getElementById", elementId);
            public Element querySelector(string selectors) => Call<Element>("querySelector", selectors);
            public T querySelector<T>(string selectors) where T : Element => Call<T>("querySelector", selectors);
            public NodeListOf<Element> querySelectorAll(string selectors) => Call<NodeListOf<Element>>("querySelectorAll", selectors);
            public HTMLCollection getElementsByTagName(string name) => Call<HTMLCollection>("getElementsByTagName", name);
            public HTMLCollection getElementsByClassName(string classNames) => Call<HTMLCollection>("getElementsByClassName", classNames);
            public Element elementFromPoint(double x, double y) => Call<Element>("elementFromPoint", x, y);
            public bool hasFocus() => Call<bool>("hasFocus");
            public bool execCommand(string commandId) => Call<bool>("execCommand", commandId);
            public bool execCommand(string commandId, bool showUI, string value) => Call<bool>("execCommand", commandId, showUI, value);
            public Selection getSelection() => Call<Selection>("getSelection");
            public void write(string content) => Call("write", content);
            public void open() => Call("open");
            public void close() => Call("close");
        }

        public partial class DOMImplementation : JSWrapper
        {
            public Document createHTMLDocument(string title) => Call<Document>("createHTMLDocument", title);
        }
    }
}
