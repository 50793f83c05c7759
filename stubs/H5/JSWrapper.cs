// Stand-in for the H5 toolchain's [External] JS types: the base of every C# wrapper over one JS object.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices.JavaScript;

namespace H5
{
    public class JSWrapper
    {
        private JSObject _js;
        private ListenerState _state;

        // The event handlers set from C# on one JS object, kept on that object so every wrapper of it sees them.
        private sealed class ListenerState
        {
            public readonly Dictionary<string, Delegate> Handlers = new();
            public readonly Dictionary<string, List<(Delegate d, JSObject fn)>> Listeners = new();
        }

        private ListenerState State
        {
            get
            {
                if (_state != null) return _state;
                _state = Interop.GetState(_js) as ListenerState;
                if (_state == null) { _state = new ListenerState(); Interop.SetState(_js, _state); }
                return _state;
            }
        }

        /// <summary>The wrapped JS object.</summary>
        public JSObject JsObject => _js;

        protected JSWrapper() { }

        /// <summary>True while a wrapper is made for an existing JS object: a constructor that makes its own element (new HTMLAudioElement()) then makes none.</summary>
        [ThreadStatic] protected static bool Wrapping;
        protected JSWrapper(JSObject js) { Attach(js); }

        // For wrappers made with `new` (e.g. new Blob(...)): binds the new JS object to this wrapper.
        protected void Attach(JSObject js)
        {
            _js = js;
            Interop.SetWrapper(js, new WeakReference<JSWrapper>(this));
        }

        // ---- wrapping ----
        private static readonly Dictionary<string, Type> _byJsName = new();
        private static bool _scanned;

        /// <summary>Makes the C# type `t` the wrapper for JS objects whose constructor is named `jsName`.</summary>
        public static void Register(string jsName, Type t) { lock (_byJsName) _byJsName[jsName] = t; }

        private static void Scan()
        {
            if (_scanned) return;
            _scanned = true;
            foreach (var t in typeof(JSWrapper).Assembly.GetTypes())
                if (typeof(JSWrapper).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition && !_byJsName.ContainsKey(t.Name))
                    _byJsName[t.Name] = t;
            _byJsName["HTMLDocument"] = typeof(Core.dom.Document);
        }

        public static T Wrap<T>(JSObject js) where T : class => (T)Wrap(js, typeof(T));

        public static object Wrap(JSObject js, Type t)
        {
            if (js == null) return null;
            var cached = Interop.WrapperOrKinds(js);
            var existing = cached as JSWrapper ?? (cached is WeakReference<JSWrapper> wr && wr.TryGetTarget(out var w0) ? w0 : null);
            if (existing != null && t.IsInstanceOfType(existing)) return existing;

            Type natural = null;
            lock (_byJsName)
            {
                Scan();
                foreach (var k in (cached as string ?? Interop.KindsOf(js)).Split(','))
                    if (_byJsName.TryGetValue(k, out natural)) break;
            }
            Type make;
            if (natural != null && t.IsAssignableFrom(natural)) make = natural;
            else if (typeof(JSWrapper).IsAssignableFrom(t) && !t.IsAbstract) make = t;
            else make = typeof(JSWrapper);

            JSWrapper w;
            Wrapping = true;
            try { w = (JSWrapper)Activator.CreateInstance(make, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null); }
            finally { Wrapping = false; }
            w._js = js;
            // The runtime may hand back a proxy whose finalizer is already queued (its wrapper was collected); keep it usable.
            GC.SuppressFinalize(js);
            if (existing == null) Interop.SetWrapper(js, new WeakReference<JSWrapper>(w));
            return w;
        }

        // ---- member access for the wrappers ----
        protected T Get<T>(string name) => Interop.Get<T>(_js, name);
        protected void Set(string name, object value) => Interop.Set(_js, name, value);
        protected T Call<T>(string name, params object[] args) => Interop.Call<T>(_js, name, args);
        protected void Call(string name, params object[] args) => Interop.CallVoid(_js, name, args);

        /// <summary>Reads or writes any JS member of the wrapped object.</summary>
        public object this[string name]
        {
            get => Interop.Get<object>(_js, name);
            set => Interop.Set(_js, name, value);
        }

        // ---- events: `el.onclick = ...`, `+=`, `-=` map to add/removeEventListener ----
        protected T GetHandler<T>(string type) where T : Delegate
            => State.Handlers.TryGetValue(type, out var d) ? d as T : null;

        protected void SetHandler(string type, Delegate value)
        {
            var st = State;
            var old = st.Handlers.TryGetValue(type, out var o) ? new List<Delegate>(o.GetInvocationList()) : new List<Delegate>();
            var added = new List<Delegate>();
            if (value != null)
                foreach (var d in value.GetInvocationList())
                {
                    var i = old.FindIndex(x => x.Equals(d));
                    if (i >= 0) old.RemoveAt(i); else added.Add(d);
                }
            foreach (var d in old) RemoveListener(type, d, false);
            foreach (var d in added) AddListener(type, d, false);
            if (value == null) st.Handlers.Remove(type); else st.Handlers[type] = value;
        }

        internal void AddListener(string type, Delegate d, object options)
        {
            if (d == null) return;
            var st = State;
            if (!st.Listeners.TryGetValue(type, out var list)) st.Listeners[type] = list = new();
            var fn = Interop.ToJsFunction(d);
            list.Add((d, fn));
            Interop.CallVoid(_js, "addEventListener", type, fn, options);
        }

        internal void RemoveListener(string type, Delegate d, object options)
        {
            if (d == null) return;
            JSObject fn = null;
            if (State.Listeners.TryGetValue(type, out var list))
            {
                var i = list.FindIndex(x => x.d.Equals(d));
                if (i >= 0) { fn = list[i].fn; list.RemoveAt(i); }
            }
            Interop.CallVoid(_js, "removeEventListener", type, fn ?? Interop.ToJsFunction(d), options);
        }

        public override string ToString() => Interop.Call<string>(Interop.Global, "String", _js);

        // Two wrappers of one JS object are equal (the runtime keeps one JSObject per JS object).
        public override bool Equals(object obj) => obj is JSWrapper w && (ReferenceEquals(this, w) || _js != null && ReferenceEquals(_js, w._js));
        public override int GetHashCode() => _js?.GetHashCode() ?? 0;
        public static bool operator ==(JSWrapper a, JSWrapper b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(JSWrapper a, JSWrapper b) => !(a == b);
    }
}
