// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class Node : EventTarget
        {
            public Node parentNode => Get<Node>("parentNode");
            public HTMLElement parentElement => Get<HTMLElement>("parentElement");
            public NodeList childNodes => Get<NodeList>("childNodes");
            public Node firstChild => Get<Node>("firstChild");
            public Node lastChild => Get<Node>("lastChild");
            public Node nextSibling => Get<Node>("nextSibling");
            public Node previousSibling => Get<Node>("previousSibling");
            public string nodeName => Get<string>("nodeName");
            public double nodeType => Get<double>("nodeType");
            public Document ownerDocument => Get<Document>("ownerDocument");
            public string textContent { get => Get<string>("textContent"); set => Set("textContent", value); }
            public string nodeValue { get => Get<string>("nodeValue"); set => Set("nodeValue", value); }
            public T appendChild<T>(T newChild) where T : Node => Call<T>("appendChild", newChild);
            public T removeChild<T>(T oldChild) where T : Node => Call<T>("removeChild", oldChild);
            public T insertBefore<T>(T newChild, Node refChild) where T : Node => Call<T>("insertBefore", newChild, refChild);
            public T replaceChild<T>(Node newChild, T oldChild) where T : Node => Call<T>("replaceChild", newChild, oldChild);
            public Node cloneNode() => Call<Node>("cloneNode");
            public Node cloneNode(bool deep) => Call<Node>("cloneNode", deep);
            public bool contains(Node other) => Call<bool>("contains", other);
            public bool hasChildNodes() => Call<bool>("hasChildNodes");
        }

        public partial class Text : CharacterData
        {
        }

        public partial class CharacterData : Node
        {
            public string data { get => Get<string>("data"); set => Set("data", value); }
            public double length => Get<double>("length");
        }

        public partial class Comment : CharacterData
        {
        }

        public partial class DocumentFragment : Node
        {
            public Element querySelector(string selectors) => Call<Element>("querySelector", selectors);
            public T querySelector<T>(string selectors) where T : Element => Call<T>("querySelector", selectors);
            public NodeListOf<Element> querySelectorAll(string selectors) => Call<NodeListOf<Element>>("querySelectorAll", selectors);
        }
    }
}
