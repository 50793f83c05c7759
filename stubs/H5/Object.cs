// Stand-in for the H5 toolchain's H5.Core.Object: the JS Object built-in functions.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.JavaScript;

namespace H5.Core
{
    public static partial class Object
    {
        // Own property names of a JS object; for a C# object, its keys or data members.
        public static string[] getOwnPropertyNames(object o)
        {
            switch (o)
            {
                // Null gives an empty array in this stub, while JS Object.getOwnPropertyNames
                // throws a TypeError for it.
                case null: return new string[0];
                case JSWrapper w: return Interop.Call<string[]>(Interop.Get<JSObject>(Interop.Global, "Object"), "getOwnPropertyNames", w.JsObject);
                case JSObject j: return Interop.Call<string[]>(Interop.Get<JSObject>(Interop.Global, "Object"), "getOwnPropertyNames", j);
                case IDictionary d: return d.Keys.Cast<object>().Select(k => k?.ToString()).ToArray();
                case IEnumerable<KeyValuePair<string, object>> kv: return kv.Select(p => p.Key).ToArray();
            }
            var t = o.GetType();
            var kvp = t.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                && i.GetGenericArguments()[0].IsGenericType && i.GetGenericArguments()[0].GetGenericTypeDefinition() == typeof(KeyValuePair<,>)
                && i.GetGenericArguments()[0].GetGenericArguments()[0] == typeof(string));
            if (kvp != null)
            {
                var keyProp = kvp.GetGenericArguments()[0].GetProperty("Key");
                return ((IEnumerable)o).Cast<object>().Select(p => (string)keyProp.GetValue(p)).ToArray();
            }
            return Interop.DataMembers(t).Select(Interop.JsName).ToArray();
        }

        /// <summary>
        /// This returns the same list as getOwnPropertyNames, while JS Object.keys leaves out
        /// non-enumerable properties, such as an array's length.
        /// </summary>
        public static string[] keys(object o) => getOwnPropertyNames(o);
    }
}

namespace H5
{
    // object.GetOwnPropertyNames(o): the toolchain's static member on object, the same as H5.Core.Object.getOwnPropertyNames.
    public static class ObjectStaticExtensions
    {
        extension(object)
        {
            public static string[] GetOwnPropertyNames(object o) => H5.Core.Object.getOwnPropertyNames(o);
        }
    }
}
