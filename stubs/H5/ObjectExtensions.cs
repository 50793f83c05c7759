// Stand-in for the H5 toolchain's As<T>() reinterpretation of any value.
using System;
using System.Runtime.InteropServices.JavaScript;

namespace H5
{
    public static class ObjectExtensions
    {
        public static T As<T>(this object o)
        {
            switch (o)
            {
                case null: return default;
                case T t when o is not JSWrapper || o.GetType() == typeof(T) || typeof(T) == typeof(object): return t;
                case JSWrapper w: return Interop.FromJs<T>(w.JsObject);
                case JSObject j: return Interop.FromJs<T>(j);
            }
            return Interop.FromJs<T>(Interop.ToJs(o) is var js && js != o ? js : o);
        }
    }
}
