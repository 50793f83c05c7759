// Stand-in for the H5 toolchain's H5.Core.dom: the browser globals (window, document, console, timers ...).
using System;
using System.Runtime.InteropServices.JavaScript;

namespace H5.Core
{
    public static partial class dom
    {
        private static Window _window;
        private static Document _document;
        private static JsConsole _console;

        public static Window window => _window ??= JSWrapper.Wrap<Window>(Interop.Global);
        public static Document document => _document ??= Interop.Get<Document>(Interop.Global, "document");
        public static JsConsole console => _console ??= Interop.Get<JsConsole>(Interop.Global, "console");
        public static Navigator navigator => window.navigator;
        public static Location location => window.location;
        public static Storage localStorage => window.localStorage;
        public static Storage sessionStorage => window.sessionStorage;

        public static double setTimeout(Action<object[]> handler) => setTimeout(handler, 0);
        /// <summary>
        /// The extra arguments are dropped in this stub and never reach the handler, unlike the
        /// browser's setTimeout, which passes everything after the delay on to the callback.
        /// </summary>
        public static double setTimeout(Action<object[]> handler, double timeout, params object[] arguments)
            => Interop.Call<double>(Interop.Global, "setTimeout", handler, timeout);
        public static void clearTimeout(double handle) => Interop.CallVoid(Interop.Global, "clearTimeout", handle);
        /// <summary>
        /// As with setTimeout here, the extra arguments are ignored in this stub, whereas the
        /// browser's setInterval hands them to the handler on every tick.
        /// </summary>
        public static double setInterval(Action<object[]> handler, double timeout, params object[] arguments)
            => Interop.Call<double>(Interop.Global, "setInterval", handler, timeout);
        public static void clearInterval(double handle) => Interop.CallVoid(Interop.Global, "clearInterval", handle);
        public static double requestAnimationFrame(Action<double> callback) => Interop.Call<double>(Interop.Global, "requestAnimationFrame", callback);
        public static void cancelAnimationFrame(double handle) => Interop.CallVoid(Interop.Global, "cancelAnimationFrame", handle);
        public static void alert(string message) => Interop.CallVoid(Interop.Global, "alert", message);
        public static bool confirm(string message) => Interop.Call<bool>(Interop.Global, "confirm", message);
        public static string prompt(string message) => Interop.Call<string>(Interop.Global, "prompt", message);
        public static string prompt(string message, string _default) => Interop.Call<string>(Interop.Global, "prompt", message, _default);
        public static string btoa(string data) => Interop.Call<string>(Interop.Global, "btoa", data);
        public static string atob(string data) => Interop.Call<string>(Interop.Global, "atob", data);
        public static string encodeURIComponent(string s) => es5.encodeURIComponent(s);
        public static string decodeURIComponent(string s) => es5.decodeURIComponent(s);
    }
}
