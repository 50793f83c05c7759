// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class Window : EventTarget
        {
            /// <summary>
            /// Most members here read, write or call the JS property or method of the same name on
            /// the wrapped object through JSWrapper's Get, Set and Call. Window's timer and
            /// animation-frame methods instead forward to the static dom functions, and
            /// MediaQueryList's addListener and removeListener go through the shared "change"
            /// listener bookkeeping that JSWrapper keeps per JS object.
            /// </summary>
            public Document document => Get<Document>("document");
            public Location location => Get<Location>("location");
            public History history => Get<History>("history");
            public Navigator navigator => Get<Navigator>("navigator");
            public Storage localStorage => Get<Storage>("localStorage");
            public Storage sessionStorage => Get<Storage>("sessionStorage");
            public int innerWidth => Get<int>("innerWidth");
            public double innerHeight => Get<double>("innerHeight");
            public double outerWidth => Get<double>("outerWidth");
            public double outerHeight => Get<double>("outerHeight");
            public double devicePixelRatio => Get<double>("devicePixelRatio");
            public double scrollX => Get<double>("scrollX");
            public double scrollY => Get<double>("scrollY");
            public double pageXOffset => Get<double>("pageXOffset");
            public double pageYOffset => Get<double>("pageYOffset");
            public Window parent => Get<Window>("parent");
            public Window top => Get<Window>("top");
            public Window self => Get<Window>("self");
            public Screen screen => Get<Screen>("screen");
            public URLConstructor URL => new URLConstructor(Get<JSObject>("URL"));
            public JsConsole console => Get<JsConsole>("console");
            public string name { get => Get<string>("name"); set => Set("name", value); }
            public double setTimeout(Action<object[]> handler) => dom.setTimeout(handler);
            public double setTimeout(Action<object[]> handler, double timeout, params object[] arguments) => dom.setTimeout(handler, timeout, arguments);
            public void clearTimeout(double handle) => dom.clearTimeout(handle);
            public double setInterval(Action<object[]> handler, double timeout, params object[] arguments) => dom.setInterval(handler, timeout, arguments);
            public void clearInterval(double handle) => dom.clearInterval(handle);
            public double requestAnimationFrame(Action<double> callback) => dom.requestAnimationFrame(callback);
            public void cancelAnimationFrame(double handle) => dom.cancelAnimationFrame(handle);
            public Window open(string url) => Call<Window>("open", url);
            public Window open(string url, string target) => Call<Window>("open", url, target);
            public Window open(string url, string target, string features) => Call<Window>("open", url, target, features);
            public void close() => Call("close");
            public void focus() => Call("focus");
            public void blur() => Call("blur");
            public void print() => Call("print");
            public void alert(string message) => Call("alert", message);
            public bool confirm(string message) => Call<bool>("confirm", message);
            public string prompt(string message) => Call<string>("prompt", message);
            public string prompt(string message, string _default) => Call<string>("prompt", message, _default);
            public CSSStyleDeclaration getComputedStyle(Element elt) => Call<CSSStyleDeclaration>("getComputedStyle", elt);
            public CSSStyleDeclaration getComputedStyle(Element elt, string pseudoElt) => Call<CSSStyleDeclaration>("getComputedStyle", elt, pseudoElt);
            public MediaQueryList matchMedia(string query) => Call<MediaQueryList>("matchMedia", query);
            public Selection getSelection() => Call<Selection>("getSelection");
            public void scrollTo(double x, double y) => Call("scrollTo", x, y);
            public void postMessage(object message, string targetOrigin) => Call("postMessage", message, targetOrigin);
        }

        public partial class Screen : JSWrapper
        {
            public double width => Get<double>("width");
            public double height => Get<double>("height");
            public double availWidth => Get<double>("availWidth");
            public double availHeight => Get<double>("availHeight");
        }

        public partial class Location : JSWrapper
        {
            public string href { get => Get<string>("href"); set => Set("href", value); }
            public string hash { get => Get<string>("hash"); set => Set("hash", value); }
            public string host { get => Get<string>("host"); set => Set("host", value); }
            public string hostname { get => Get<string>("hostname"); set => Set("hostname", value); }
            public string pathname { get => Get<string>("pathname"); set => Set("pathname", value); }
            public string protocol { get => Get<string>("protocol"); set => Set("protocol", value); }
            public string search { get => Get<string>("search"); set => Set("search", value); }
            public string port { get => Get<string>("port"); set => Set("port", value); }
            public string origin => Get<string>("origin");
            public void reload() => Call("reload");
            public void assign(string url) => Call("assign", url);
            public void replace(string url) => Call("replace", url);
        }

        public partial class History : JSWrapper
        {
            public double length => Get<double>("length");
            public void back() => Call("back");
            public void forward() => Call("forward");
            public void go(double delta) => Call("go", delta);
            public void pushState(object data, string title, string url) => Call("pushState", data, title, url);
            public void replaceState(object data, string title, string url) => Call("replaceState", data, title, url);
        }

        public partial class NavigatorID : JSWrapper
        {
            public string userAgent => Get<string>("userAgent");
            public string platform => Get<string>("platform");
            public string appVersion => Get<string>("appVersion");
            public string appName => Get<string>("appName");
            public string vendor => Get<string>("vendor");
        }

        public partial class Navigator : NavigatorID
        {
            public string language => Get<string>("language");
            public string[] languages => Get<string[]>("languages");
            public bool onLine => Get<bool>("onLine");
            public Clipboard clipboard => Get<Clipboard>("clipboard");
        }

        public partial class Clipboard : JSWrapper
        {
            public es5.Promise<object> writeText(string data) => Call<es5.Promise<object>>("writeText", data);
            public es5.Promise<string> readText() => Call<es5.Promise<string>>("readText");
        }

        public partial class Storage : JSWrapper
        {
            public double length => Get<double>("length");
            public string getItem(string key) => Call<string>("getItem", key);
            public void setItem(string key, string value) => Call("setItem", key, value);
            public void removeItem(string key) => Call("removeItem", key);
            public void clear() => Call("clear");
            public string key(double index) => Call<string>("key", index);
        }

        public partial class JsConsole : JSWrapper
        {
            // An exception shows with its stack, as the toolchain's exceptions (JS errors) did.
            private static object[] Shown(object[] args) => System.Array.ConvertAll(args, a => a is System.Exception e ? e.ToString() : a);
            public void log(params object[] args) => Call("log", Shown(args));
            public void error(params object[] args) => Call("error", Shown(args));
            public void warn(params object[] args) => Call("warn", args);
            public void info(params object[] args) => Call("info", args);
            public void debug(params object[] args) => Call("debug", args);
        }

        public partial class MediaQueryList : EventTarget
        {
            public bool matches => Get<bool>("matches");
            public string media => Get<string>("media");
            public void addListener(Action<MediaQueryList> listener) => AddListener("change", listener, false);
            public void removeListener(Action<MediaQueryList> listener) => RemoveListener("change", listener, false);
        }

        public partial class MediaQueryListEvent : Event
        {
            public bool matches => Get<bool>("matches");
            public string media => Get<string>("media");
        }
    }
}
