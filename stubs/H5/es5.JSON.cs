// Stand-in for the H5 toolchain's H5.Core.es5.JSON: the JS JSON object.
using System;
using System.Runtime.InteropServices.JavaScript;

namespace H5.Core
{
    public static partial class es5
    {
        public static partial class JSON
        {
            private static JSObject Js => Interop.Get<JSObject>(Interop.Global, "JSON");
            public static object parse(string text) => Interop.Call<object>(Js, "parse", text);
            public static string stringify(object value) => Interop.Call<string>(Js, "stringify", Interop.ToPlainJs(value));
            public static string stringify(object value, Func<string, object, object> replacer, double space)
                => Interop.Call<string>(Js, "stringify", Interop.ToPlainJs(value), replacer, space);
            public static string stringify(object value, Func<string, object, object> replacer, string space)
                => Interop.Call<string>(Js, "stringify", Interop.ToPlainJs(value), replacer, space);
        }
    }
}
