// Stand-in for the H5 toolchain's H5.Script: inline JS (run by h5.js) and a few JS built-ins.
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices.JavaScript;

namespace H5
{
    public static partial class Script
    {
        /// <summary>Runs a JS snippet; {0}, {1}... are the arguments.</summary>
        public static object Write(string code, params object[] args) => Interop.Write(code, args, typeof(object));
        public static T Write<T>(string code, params object[] args) => (T)Interop.Write(code, args, typeof(T));

        public static object Get(object o, string name) => Get<object>(o, name);
        public static T Get<T>(object o, string name)
        {
            switch (o)
            {
                case null: return default;
                case JSWrapper w: return Interop.Get<T>(w.JsObject, name);
                case JSObject j: return Interop.Get<T>(j, name);
                case IDictionary d: return d.Contains(name) ? Convert<T>(d[name]) : default;
            }
            var m = FindMember(o.GetType(), name);
            return m switch
            {
                FieldInfo f => Convert<T>(f.GetValue(o)),
                PropertyInfo p => Convert<T>(p.GetValue(o)),
                _ => Interop.Expandos.TryGetValue(o, out var x) && x.TryGetValue(name, out var v) ? Convert<T>(v) : default,
            };
        }

        public static void Set(object o, string name, object value)
        {
            switch (o)
            {
                case null: return;
                case JSWrapper w: Interop.Set(w.JsObject, name, value); return;
                case JSObject j: Interop.Set(j, name, value); return;
                case IDictionary d: d[name] = value; return;
            }
            switch (FindMember(o.GetType(), name))
            {
                case FieldInfo f when !f.IsInitOnly: f.SetValue(o, Convert(value, f.FieldType)); break;
                case PropertyInfo p when p.CanWrite: p.SetValue(o, Convert(value, p.PropertyType)); break;
                default: Interop.Expandos.GetOrCreateValue(o)[name] = value; break;
            }
        }

        private static MemberInfo FindMember(Type t, string name)
        {
            foreach (var m in Interop.DataMembers(t))
                if (Interop.JsName(m) == name) return m;
            return null;
        }

        private static T Convert<T>(object v) => (T)Convert(v, typeof(T));
        private static object Convert(object v, Type t) => v == null || t.IsInstanceOfType(v) ? v : Interop.FromJs(Interop.ToJs(v), t);

        public static string EncodeURIComponent(string s) => Uri.EscapeDataString(s ?? "null").Replace("%21", "!").Replace("%27", "'").Replace("%28", "(").Replace("%29", ")").Replace("%2A", "*");

        /// <summary>
        /// Null gives "undefined" here even when it came from a JS null, while JS typeof null is
        /// "object".
        /// </summary>
        public static string TypeOf(object o) => o switch
        {
            null => "undefined",
            string => "string",
            bool => "boolean",
            double or int or float or long or short or byte or uint or ulong or decimal => "number",
            Delegate => "function",
            JSWrapper w => Interop.TypeOf(w.JsObject),
            JSObject j => Interop.TypeOf(j),
            _ => "object",
        };

        // JS null and undefined both arrive in C# as null.
        public static bool IsValue(object o) => o != null;
        public static bool IsUndefined(object o) => o == null;
        public static bool IsDefined(object o) => o != null;
    }
}
