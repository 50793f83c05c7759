// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class HTMLElement : Element
        {
            public CSSStyleDeclaration style => Get<CSSStyleDeclaration>("style");
            public string innerText { get => Get<string>("innerText"); set => Set("innerText", value); }
            public string title { get => Get<string>("title"); set => Set("title", value); }
            public string lang { get => Get<string>("lang"); set => Set("lang", value); }
            public string dir { get => Get<string>("dir"); set => Set("dir", value); }
            public bool hidden { get => Get<bool>("hidden"); set => Set("hidden", value); }
            public double tabIndex { get => Get<double>("tabIndex"); set => Set("tabIndex", value); }
            public bool draggable { get => Get<bool>("draggable"); set => Set("draggable", value); }
            public string contentEditable { get => Get<string>("contentEditable"); set => Set("contentEditable", value); }
            public bool isContentEditable => Get<bool>("isContentEditable");
            public int offsetWidth => Get<int>("offsetWidth");
            public double offsetHeight => Get<double>("offsetHeight");
            public double offsetTop => Get<double>("offsetTop");
            public double offsetLeft => Get<double>("offsetLeft");
            public HTMLElement offsetParent => Get<HTMLElement>("offsetParent");
            public DOMStringMap dataset => Get<DOMStringMap>("dataset");
            public bool spellcheck { get => Get<bool>("spellcheck"); set => Set("spellcheck", value); }
            public void focus() => Call("focus");
            public void focus(FocusOptions options) => Call("focus", options);
            public void blur() => Call("blur");
            public void click() => Call("click");
            public void scrollIntoViewIfNeeded() => Call("scrollIntoViewIfNeeded");
            public void scrollIntoViewIfNeeded(bool centerIfNeeded) => Call("scrollIntoViewIfNeeded", centerIfNeeded);
        }

        public partial class HTMLDivElement : HTMLElement
        {
        }

        public partial class HTMLSpanElement : HTMLElement
        {
        }

        public partial class HTMLParagraphElement : HTMLElement
        {
        }

        public partial class HTMLBodyElement : HTMLElement
        {
        }

        public partial class HTMLHeadElement : HTMLElement
        {
        }

        public partial class HTMLHtmlElement : HTMLElement
        {
        }

        public partial class HTMLBRElement : HTMLElement
        {
        }

        public partial class HTMLLIElement : HTMLElement
        {
        }

        public partial class HTMLUListElement : HTMLElement
        {
        }

        public partial class HTMLPreElement : HTMLElement
        {
        }

        public partial class HTMLTableElement : HTMLElement
        {
        }

        public partial class HTMLLabelElement : HTMLElement
        {
            public string htmlFor { get => Get<string>("htmlFor"); set => Set("htmlFor", value); }
        }

        public partial class HTMLInputElement : HTMLElement
        {
            public string value { get => Get<string>("value"); set => Set("value", value); }
            public string type { get => Get<string>("type"); set => Set("type", value); }
            public string name { get => Get<string>("name"); set => Set("name", value); }
            public string placeholder { get => Get<string>("placeholder"); set => Set("placeholder", value); }
            public bool @checked { get => Get<bool>("checked"); set => Set("checked", value); }
            public bool indeterminate { get => Get<bool>("indeterminate"); set => Set("indeterminate", value); }
            public bool disabled { get => Get<bool>("disabled"); set => Set("disabled", value); }
            public bool readOnly { get => Get<bool>("readOnly"); set => Set("readOnly", value); }
            public bool required { get => Get<bool>("required"); set => Set("required", value); }
            public bool multiple { get => Get<bool>("multiple"); set => Set("multiple", value); }
            public string accept { get => Get<string>("accept"); set => Set("accept", value); }
            public string autocomplete { get => Get<string>("autocomplete"); set => Set("autocomplete", value); }
            public double selectionStart { get => Get<double>("selectionStart"); set => Set("selectionStart", value); }
            public double selectionEnd { get => Get<double>("selectionEnd"); set => Set("selectionEnd", value); }
            public FileList files => Get<FileList>("files");
            public double maxLength { get => Get<double>("maxLength"); set => Set("maxLength", value); }
            public string min { get => Get<string>("min"); set => Set("min", value); }
            public string max { get => Get<string>("max"); set => Set("max", value); }
            public string step { get => Get<string>("step"); set => Set("step", value); }
            public double valueAsNumber { get => Get<double>("valueAsNumber"); set => Set("valueAsNumber", value); }
            public void select() => Call("select");
            public void setSelectionRange(double start, double end) => Call("setSelectionRange", start, end);
        }

        public partial class HTMLTextAreaElement : HTMLElement
        {
            public string value { get => Get<string>("value"); set => Set("value", value); }
            public string placeholder { get => Get<string>("placeholder"); set => Set("placeholder", value); }
            public string name { get => Get<string>("name"); set => Set("name", value); }
            public bool disabled { get => Get<bool>("disabled"); set => Set("disabled", value); }
            public bool readOnly { get => Get<bool>("readOnly"); set => Set("readOnly", value); }
            public double rows { get => Get<double>("rows"); set => Set("rows", value); }
            public double cols { get => Get<double>("cols"); set => Set("cols", value); }
            public double selectionStart { get => Get<double>("selectionStart"); set => Set("selectionStart", value); }
            public double selectionEnd { get => Get<double>("selectionEnd"); set => Set("selectionEnd", value); }
            public double maxLength { get => Get<double>("maxLength"); set => Set("maxLength", value); }
            public void select() => Call("select");
            public void setSelectionRange(double start, double end) => Call("setSelectionRange", start, end);
        }

        public partial class HTMLButtonElement : HTMLElement
        {
            public string type { get => Get<string>("type"); set => Set("type", value); }
            public string value { get => Get<string>("value"); set => Set("value", value); }
            public bool disabled { get => Get<bool>("disabled"); set => Set("disabled", value); }
        }

        public partial class HTMLImageElement : HTMLElement
        {
            public string src { get => Get<string>("src"); set => Set("src", value); }
            public string alt { get => Get<string>("alt"); set => Set("alt", value); }
            public string crossOrigin { get => Get<string>("crossOrigin"); set => Set("crossOrigin", value); }
            public string loading { get => Get<string>("loading"); set => Set("loading", value); }
            public double width { get => Get<double>("width"); set => Set("width", value); }
            public double height { get => Get<double>("height"); set => Set("height", value); }
            public double naturalWidth => Get<double>("naturalWidth");
            public double naturalHeight => Get<double>("naturalHeight");
            public bool complete => Get<bool>("complete");
        }

        public partial class HTMLAnchorElement : HTMLElement
        {
            public string href { get => Get<string>("href"); set => Set("href", value); }
            public string target { get => Get<string>("target"); set => Set("target", value); }
            public string download { get => Get<string>("download"); set => Set("download", value); }
            public string rel { get => Get<string>("rel"); set => Set("rel", value); }
            public string hostname => Get<string>("hostname");
            public string pathname => Get<string>("pathname");
            public string protocol => Get<string>("protocol");
            public string host => Get<string>("host");
            public string search => Get<string>("search");
            public string hash => Get<string>("hash");
        }

        public partial class HTMLIFrameElement : HTMLElement
        {
            public string src { get => Get<string>("src"); set => Set("src", value); }
            public string srcdoc { get => Get<string>("srcdoc"); set => Set("srcdoc", value); }
            public string name { get => Get<string>("name"); set => Set("name", value); }
            public string allow { get => Get<string>("allow"); set => Set("allow", value); }
            public string width { get => Get<string>("width"); set => Set("width", value); }
            public string height { get => Get<string>("height"); set => Set("height", value); }
            public string frameBorder { get => Get<string>("frameBorder"); set => Set("frameBorder", value); }
            public Window contentWindow => Get<Window>("contentWindow");
            public Document contentDocument => Get<Document>("contentDocument");
            public DOMTokenList sandbox => Get<DOMTokenList>("sandbox");
            public bool allowFullscreen { get => Get<bool>("allowFullscreen"); set => Set("allowFullscreen", value); }
        }

        public partial class HTMLStyleElement : HTMLElement
        {
            public string type { get => Get<string>("type"); set => Set("type", value); }
            public string media { get => Get<string>("media"); set => Set("media", value); }
        }

        public partial class HTMLLinkElement : HTMLElement
        {
            public string href { get => Get<string>("href"); set => Set("href", value); }
            public string rel { get => Get<string>("rel"); set => Set("rel", value); }
            public string type { get => Get<string>("type"); set => Set("type", value); }
            public string media { get => Get<string>("media"); set => Set("media", value); }
        }

        public partial class HTMLScriptElement : HTMLElement
        {
            public string src { get => Get<string>("src"); set => Set("src", value); }
            public string type { get => Get<string>("type"); set => Set("type", value); }
            public string text { get => Get<string>("text"); set => Set("text", value); }
            public bool async { get => Get<bool>("async"); set => Set("async", value); }
            public bool @defer { get => Get<bool>("defer"); set => Set("defer", value); }
        }

        public partial class HTMLCanvasElement : HTMLElement
        {
            public double width { get => Get<double>("width"); set => Set("width", value); }
            public double height { get => Get<double>("height"); set => Set("height", value); }
            /// <summary>
            /// The result is always typed as CanvasRenderingContext2D, whatever contextId is given,
            /// while the DOM gives a WebGL context for webgl ids and null for unknown ones.
            /// </summary>
            public CanvasRenderingContext2D getContext(string contextId) => Call<CanvasRenderingContext2D>("getContext", contextId);
            public string toDataURL() => Call<string>("toDataURL");
            public string toDataURL(string type) => Call<string>("toDataURL", type);
        }

        public partial class HTMLSelectElement : HTMLElement
        {
            public string value { get => Get<string>("value"); set => Set("value", value); }
            public double selectedIndex { get => Get<double>("selectedIndex"); set => Set("selectedIndex", value); }
            public bool disabled { get => Get<bool>("disabled"); set => Set("disabled", value); }
        }

        public partial class HTMLOptionElement : HTMLElement
        {
            public string value { get => Get<string>("value"); set => Set("value", value); }
            public string text { get => Get<string>("text"); set => Set("text", value); }
            public bool selected { get => Get<bool>("selected"); set => Set("selected", value); }
        }

        public partial class HTMLFormElement : HTMLElement
        {
            public void submit() => Call("submit");
            public void reset() => Call("reset");
        }

        public partial class HTMLMediaElement : HTMLElement
        {
            public string src { get => Get<string>("src"); set => Set("src", value); }
            public bool controls { get => Get<bool>("controls"); set => Set("controls", value); }
            public bool autoplay { get => Get<bool>("autoplay"); set => Set("autoplay", value); }
            public bool muted { get => Get<bool>("muted"); set => Set("muted", value); }
            public bool loop { get => Get<bool>("loop"); set => Set("loop", value); }
            public double currentTime { get => Get<double>("currentTime"); set => Set("currentTime", value); }
            public double duration => Get<double>("duration");
            public bool paused => Get<bool>("paused");
            public double volume { get => Get<double>("volume"); set => Set("volume", value); }
            public string preload { get => Get<string>("preload"); set => Set("preload", value); }
            public void pause() => Call("pause");
            public es5.Promise<object> play() => Call<es5.Promise<object>>("play");
            public void load() => Call("load");
        }

        public partial class HTMLAudioElement : HTMLMediaElement
        {
            /// <summary>
            /// In the browser, calling HTMLAudioElement as a constructor throws; here, unless
            /// Wrapping is set, it creates a new audio element through document.createElement and
            /// attaches to it.
            /// </summary>
            public HTMLAudioElement() { if (!Wrapping) Attach(document.createElement("audio").JsObject); }
        }

        public partial class HTMLVideoElement : HTMLMediaElement
        {
            /// <summary>
            /// Same as the audio constructor: the browser throws on a direct constructor call,
            /// while here a new video element is created and attached unless Wrapping is set.
            /// </summary>
            public HTMLVideoElement() { if (!Wrapping) Attach(document.createElement("video").JsObject); }
            public string poster { get => Get<string>("poster"); set => Set("poster", value); }
            public double width { get => Get<double>("width"); set => Set("width", value); }
            public double height { get => Get<double>("height"); set => Set("height", value); }
        }

        public partial class HTMLSourceElement : HTMLElement
        {
            /// <summary>
            /// A direct constructor call throws in the browser; here, unless Wrapping is set, it
            /// creates a source element and attaches to it.
            /// </summary>
            public HTMLSourceElement() { if (!Wrapping) Attach(document.createElement("source").JsObject); }
            public string src { get => Get<string>("src"); set => Set("src", value); }
            public string type { get => Get<string>("type"); set => Set("type", value); }
        }

        public partial class SVGElement : HTMLElement
        {
        }
    }
}
