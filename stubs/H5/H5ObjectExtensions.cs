// Stand-in for the H5 toolchain's extension methods on any value: As<T>() reinterpretation and HasOwnProperty.
using System.Collections;
using System.Runtime.InteropServices.JavaScript;
using H5;
using System;

// In the global namespace, so they are in scope in every file, as the toolchain's were.
public static class H5ObjectExtensions
{
    public static T As<T>(this object o)
    {
        switch (o)
        {
            case null: return default;
            case T t when o is not JSWrapper: return t;
            case JSWrapper w: return Interop.FromJs<T>(w.JsObject);
            case JSObject j: return Interop.FromJs<T>(j);
        }
        return (T)Interop.FromJs(Interop.ToJs(o), typeof(T));
    }

    public static bool HasOwnProperty(this object o, string name)
    {
        switch (o)
        {
            case null: return false;
            case JSWrapper w: return Interop.Call<bool>(w.JsObject, "hasOwnProperty", name);
            case JSObject j: return Interop.Call<bool>(j, "hasOwnProperty", name);
            case IDictionary d: return d.Contains(name);
        }
        foreach (var m in Interop.DataMembers(o.GetType()))
            if (Interop.JsName(m) == name) return true;
        return false;
    }
}
