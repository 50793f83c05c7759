// Stand-in for the H5 toolchain's runtime: imports of globalThis.H5Interop (h5.js) and the conversion of values between C# and JS.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.JavaScript;

namespace H5
{
    public static partial class Interop
    {
        [JSImport("globalThis.H5Interop.write")] [return: JSMarshalAs<JSType.Any>]
        private static partial object WriteAny(string code, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] args);
        [JSImport("globalThis.H5Interop.write")]
        private static partial JSObject WriteObj(string code, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] args);
        [JSImport("globalThis.H5Interop.get")] [return: JSMarshalAs<JSType.Any>]
        private static partial object GetAny(JSObject o, string key);
        [JSImport("globalThis.H5Interop.get")]
        private static partial JSObject GetObj(JSObject o, string key);
        [JSImport("globalThis.H5Interop.writeO")] [return: JSMarshalAs<JSType.Any>]
        private static partial object WriteData(string code, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] args);
        [JSImport("globalThis.H5Interop.getO")] [return: JSMarshalAs<JSType.Any>]
        private static partial object GetData(JSObject o, string key);
        [JSImport("globalThis.H5Interop.callO")] [return: JSMarshalAs<JSType.Any>]
        private static partial object CallData(JSObject o, string key, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] args);
        [JSImport("globalThis.H5Interop.invokeO")] [return: JSMarshalAs<JSType.Any>]
        private static partial object InvokeData(JSObject f, [JSMarshalAs<JSType.Any>] object self, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] args);
        [JSImport("globalThis.H5Interop.set")]
        private static partial void SetAny(JSObject o, string key, [JSMarshalAs<JSType.Any>] object value);
        [JSImport("globalThis.H5Interop.del")]
        internal static partial void Delete(JSObject o, string key);
        [JSImport("globalThis.H5Interop.has")]
        internal static partial bool Has(JSObject o, string key);
        [JSImport("globalThis.H5Interop.call")] [return: JSMarshalAs<JSType.Any>]
        private static partial object CallAny(JSObject o, string key, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] args);
        [JSImport("globalThis.H5Interop.call")]
        private static partial JSObject CallObj(JSObject o, string key, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] args);
        [JSImport("globalThis.H5Interop.invoke")] [return: JSMarshalAs<JSType.Any>]
        private static partial object InvokeAny(JSObject f, [JSMarshalAs<JSType.Any>] object self, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] args);
        [JSImport("globalThis.H5Interop.invoke")]
        private static partial JSObject InvokeObj(JSObject f, [JSMarshalAs<JSType.Any>] object self, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] args);
        [JSImport("globalThis.H5Interop.construct")]
        private static partial JSObject ConstructJs([JSMarshalAs<JSType.Any>] object ctor, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] args);
        [JSImport("globalThis.H5Interop.global")]
        private static partial JSObject GlobalJs();
        [JSImport("globalThis.H5Interop.typeOf")]
        internal static partial string TypeOf([JSMarshalAs<JSType.Any>] object v);
        [JSImport("globalThis.H5Interop.isUndefined")]
        internal static partial bool IsUndefinedJs([JSMarshalAs<JSType.Any>] object v);
        [JSImport("globalThis.H5Interop.isArray")]
        private static partial bool IsArrayJs(JSObject v);
        [JSImport("globalThis.H5Interop.eq")]
        internal static partial bool Same(JSObject a, JSObject b);
        [JSImport("globalThis.H5Interop.kinds")]
        private static partial string Kinds(JSObject v);
        [JSImport("globalThis.H5Interop.getWrapper")] [return: JSMarshalAs<JSType.Any>]
        private static partial object GetWrapperJs(JSObject o);
        [JSImport("globalThis.H5Interop.wrapperOrKinds")] [return: JSMarshalAs<JSType.Any>]
        private static partial object WrapperOrKindsJs(JSObject o);
        [JSImport("globalThis.H5Interop.getState")] [return: JSMarshalAs<JSType.Any>]
        private static partial object GetStateJs(JSObject o);
        [JSImport("globalThis.H5Interop.setState")]
        private static partial void SetStateJs(JSObject o, [JSMarshalAs<JSType.Any>] object state);
        [JSImport("globalThis.H5Interop.setWrapper")]
        private static partial void SetWrapperJs(JSObject o, [JSMarshalAs<JSType.Any>] object w);
        [JSImport("globalThis.H5Interop.obj")]
        private static partial JSObject MakeObj(string[] names, [JSMarshalAs<JSType.Array<JSType.Any>>] object[] values);
        [JSImport("globalThis.H5Interop.keys")]
        internal static partial string[] Keys(JSObject o);
        [JSImport("globalThis.H5Interop.id")] [return: JSMarshalAs<JSType.Promise<JSType.Any>>]
        private static partial System.Threading.Tasks.Task<object> AsTask(JSObject promise);
        [JSImport("globalThis.H5Interop.fn")]
        private static partial JSObject MakeFn([JSMarshalAs<JSType.Function<JSType.Object, JSType.Any>>] Func<JSObject, object> bridge);

        private static JSObject _global;
        public static JSObject Global => _global ??= GlobalJs();

        // ---- calls, with the result converted to T ----
        public static object Write(string code, object[] args, Type t)
            => WantsObject(t) ? FromJs(WriteObj(code, ToJsArgs(args)), t) : FromJs(WantsData(t) ? WriteData(code, ToJsArgs(args)) : WriteAny(code, ToJsArgs(args)), t);
        public static T Get<T>(JSObject o, string key) => (T)Get(o, key, typeof(T));
        public static object Get(JSObject o, string key, Type t)
            => WantsObject(t) ? FromJs(GetObj(o, key), t) : FromJs(WantsData(t) ? GetData(o, key) : GetAny(o, key), t);
        public static void Set(JSObject o, string key, object value) => SetAny(o, key, ToJs(value));
        public static T Call<T>(JSObject o, string key, params object[] args) => (T)Call(o, key, typeof(T), args);
        public static object Call(JSObject o, string key, Type t, object[] args)
            => WantsObject(t) ? FromJs(CallObj(o, key, ToJsArgs(args)), t) : FromJs(WantsData(t) ? CallData(o, key, ToJsArgs(args)) : CallAny(o, key, ToJsArgs(args)), t);
        public static void CallVoid(JSObject o, string key, params object[] args) => CallAny(o, key, ToJsArgs(args));
        public static object Invoke(JSObject f, object self, object[] args, Type t)
            => WantsObject(t) ? FromJs(InvokeObj(f, ToJs(self), ToJsArgs(args)), t) : FromJs(WantsData(t) ? InvokeData(f, ToJs(self), ToJsArgs(args)) : InvokeAny(f, ToJs(self), ToJsArgs(args)), t);
        public static JSObject New(string ctorPath, params object[] args) => ConstructJs(ctorPath, ToJsArgs(args));
        public static JSObject New(JSObject ctor, params object[] args) => ConstructJs(ctor, ToJsArgs(args));
        public static JSObject NewObject() => MakeObj(Array.Empty<string>(), Array.Empty<object>());

        private static bool WantsObject(Type t)
            => typeof(JSWrapper).IsAssignableFrom(t) || t == typeof(JSObject) || typeof(Delegate).IsAssignableFrom(t) && t != typeof(Delegate);

        // A C# data class, read member by member from a plain JS object (or array-like with extra properties).
        private static readonly Dictionary<Type, bool> _wantsData = new();
        private static bool WantsData(Type t)
        {
            lock (_wantsData)
            {
                if (_wantsData.TryGetValue(t, out var r)) return r;
                if (t.IsArray) return _wantsData[t] = WantsDataElement(t.GetElementType());
                r = t.IsClass && !t.IsAbstract && t != typeof(string) && t != typeof(object)
                    && !typeof(JSWrapper).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t)
                    && t.GetConstructor(Type.EmptyTypes) != null;
                return _wantsData[t] = r;
            }
        }

        private static bool WantsDataElement(Type e) => e.IsArray ? WantsDataElement(e.GetElementType()) : !e.IsArray && WantsDataNoLock(e);
        private static bool WantsDataNoLock(Type t)
            => t.IsClass && !t.IsAbstract && t != typeof(string) && t != typeof(object) && !typeof(JSWrapper).IsAssignableFrom(t)
               && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;

        // ---- C# -> JS ----
        internal static object[] ToJsArgs(object[] args)
        {
            if (args == null) return Array.Empty<object>();
            var r = new object[args.Length];
            for (int i = 0; i < args.Length; i++) r[i] = ToJs(args[i]);
            return r;
        }

        /// <summary>
        /// Compiled H5 code works on JS values directly, so it converts nothing. Here every value
        /// passed to JS is turned into something the .NET JS interop can marshal: small numeric
        /// types become doubles, enums follow their [Enum] setting, non-byte arrays are copied
        /// element by element, and delegates become JS functions.
        /// </summary>
        public static object ToJs(object v)
        {
            switch (v)
            {
                case null: return null;
                case string or bool or double or int or JSObject: return v;
                case JSWrapper w: return w.JsObject;
                case Enum e: return EnumToJs(e);
                case float or short or ushort or byte or sbyte or uint: return Convert.ToDouble(v);
                case long l: return (double)l;
                case ulong ul: return (double)ul;
                case decimal m: return (double)m;
                case char c: return c.ToString();
                case Delegate d: return ToJsFunction(d);
                case byte[]: return v;
                case Array a:
                    {
                        var r = new object[a.Length];
                        for (int i = 0; i < r.Length; i++) r[i] = ToJs(a.GetValue(i));
                        return r;
                    }
            }
            var t = v.GetType();
            if (t.GetCustomAttribute<ObjectLiteralAttribute>(true) != null || t.Name.Contains("AnonymousType"))
                return ObjectLiteralToJs(v, t);
            // An instance of an ordinary C# class (neither [ObjectLiteral] nor anonymous) reaches
            // JS here only as an opaque reference. Under H5 the same instance is a JS object whose
            // members JS code can read and write.
            return v; // opaque managed reference
        }

        /// <summary>
        /// Each call builds a new JS object from the members' values at that moment, so JS gets a
        /// copy. Later changes on either side do not reach the other, and converting the same value
        /// twice gives two different JS objects. Under H5, an [ObjectLiteral] instance is itself
        /// the JS object.
        /// </summary>
        private static JSObject ObjectLiteralToJs(object v, Type t)
        {
            var names = new List<string>();
            var values = new List<object>();
            // As the toolchain did, an [ObjectLiteral] carries only the members that were set, here: those not at their default.
            var onlySet = t.GetCustomAttribute<ObjectLiteralAttribute>(true) != null;
            foreach (var m in DataMembers(t))
            {
                object val;
                try { val = m is FieldInfo f ? f.GetValue(v) : ((PropertyInfo)m).GetValue(v); } catch { continue; }
                var mt = m is FieldInfo f2 ? f2.FieldType : ((PropertyInfo)m).PropertyType;
                if (onlySet && (val == null || mt.IsValueType && Nullable.GetUnderlyingType(mt) == null && val.Equals(Activator.CreateInstance(mt)))) continue;
                names.Add(JsName(m));
                values.Add(ToJs(val));
            }
            if (Expandos.TryGetValue(v, out var extra))
                foreach (var kv in extra) { names.Add(kv.Key); values.Add(ToJs(kv.Value)); }
            return MakeObj(names.ToArray(), values.ToArray());
        }

        // JS properties added (Script.Set) to C# objects that have no such member.
        internal static readonly ConditionalWeakTable<object, Dictionary<string, object>> Expandos = new();

        internal static IEnumerable<MemberInfo> DataMembers(Type t)
        {
            foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Instance)) yield return f;
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.GetIndexParameters().Length == 0 && p.CanRead) yield return p;
        }

        internal static string JsName(MemberInfo m) => m.GetCustomAttribute<NameAttribute>()?.Value ?? m.Name;

        private static object EnumToJs(Enum e)
        {
            var t = e.GetType();
            var ea = t.GetCustomAttribute<EnumAttribute>();
            if (ea == null || ea.Emit == Emit.Value) return Convert.ToDouble(e);
            var name = e.ToString();
            var f = t.GetField(name, BindingFlags.Public | BindingFlags.Static);
            var n = f?.GetCustomAttribute<NameAttribute>()?.Value;
            if (n != null) return n;
            return ea.Emit switch
            {
                Emit.StringNameLowerCase or Emit.NameLowerCase => name.ToLowerInvariant(),
                Emit.StringNameUpperCase or Emit.NameUpperCase => name.ToUpperInvariant(),
                _ => name, // H5 keeps C# names as they are
            };
        }

        private static readonly ConditionalWeakTable<Delegate, JSObject> _functions = new();

        public static JSObject ToJsFunction(Delegate d)
        {
            if (_functions.TryGetValue(d, out var f)) return f;
            if (_jsOfDelegate.TryGetValue(d, out var back)) return back;
            f = MakeFn(info => CallDelegate(d, info));
            _functions.AddOrUpdate(d, f);
            return f;
        }

        private static readonly Dictionary<MethodInfo, ParameterInfo[]> _params = new();

        private static object CallDelegate(Delegate d, JSObject info)
        {
            BrowserSynchronizationContext.EnsureCurrent();
            ParameterInfo[] ps;
            lock (_params) if (!_params.TryGetValue(d.Method, out ps)) _params[d.Method] = ps = d.Method.GetParameters();
            // A closed static delegate's Method has one extra first parameter.
            var offset = d.Method.IsStatic && d.Target != null && ps.Length > 0 ? 1 : 0;
            var n = ps.Length - offset;
            var args = new object[n];
            if (n > 0)
            {
                var jsArgs = GetObj(info, "args");
                for (int i = 0; i < n; i++)
                    args[i] = Get(jsArgs, i.ToString(), ps[i + offset].ParameterType);
            }
            object r;
            try { r = d.DynamicInvoke(args); }
            catch (TargetInvocationException e) when (e.InnerException != null) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            return ToJs(r);
        }

        public static System.Threading.Tasks.Task<object> AwaitJs(JSObject promise) => AsTask(promise);

        // A C# object graph copied into plain JS objects and arrays (e.g. for JSON.stringify).
        public static object ToPlainJs(object v, int depth = 0)
        {
            switch (v)
            {
                case null: return null;
                case string or bool or double or int or JSObject or JSWrapper or Enum or Delegate or DateTime: return ToJs(v);
                case IDictionary d:
                    {
                        var names = new List<string>(); var values = new List<object>();
                        foreach (DictionaryEntry e in d) { names.Add(e.Key?.ToString()); values.Add(depth < 32 ? ToPlainJs(e.Value, depth + 1) : null); }
                        return MakeObj(names.ToArray(), values.ToArray());
                    }
                case IEnumerable en:
                    {
                        var list = new List<object>();
                        foreach (var x in en) list.Add(depth < 32 ? ToPlainJs(x, depth + 1) : null);
                        return list.ToArray();
                    }
            }
            var t = v.GetType();
            if (t.IsPrimitive || t == typeof(decimal)) return ToJs(v);
            var ns = new List<string>(); var vs = new List<object>();
            foreach (var m in DataMembers(t))
            {
                object val;
                try { val = m is FieldInfo f ? f.GetValue(v) : ((PropertyInfo)m).GetValue(v); } catch { continue; }
                ns.Add(JsName(m)); vs.Add(depth < 32 ? ToPlainJs(val, depth + 1) : null);
            }
            return MakeObj(ns.ToArray(), vs.ToArray());
        }

        // ---- JS -> C# ----
        public static T FromJs<T>(object v) => (T)FromJs(v, typeof(T));

        public static object FromJs(object v, Type t)
        {
            if (t == typeof(void)) return null;
            var nt = Nullable.GetUnderlyingType(t);
            if (v == null) return t.IsValueType && nt == null ? Activator.CreateInstance(t) : null;
            if (nt != null) t = nt;
            if (t.IsInstanceOfType(v) && !(v is JSObject && t == typeof(object)) && !(v is object[] && (t == typeof(object) || t.IsArray))) return v;

            if (v is JSObject jo)
            {
                if (typeof(JSWrapper).IsAssignableFrom(t) || t == typeof(object)) return JSWrapper.Wrap(jo, t);
                if (typeof(Delegate).IsAssignableFrom(t)) return ToDelegate(jo, t);
                if (t.IsArray)
                {
                    var len = (int)Get<double>(jo, "length");
                    var et = t.GetElementType();
                    var arr = Array.CreateInstance(et, len);
                    for (int i = 0; i < len; i++) arr.SetValue(Get(jo, i.ToString(), et), i);
                    return arr;
                }
                if (t == typeof(bool)) return true; // a JS object is truthy
                if (t == typeof(string)) return Call<string>(Global, "String", jo);
                if (IsStringDictionary(t, out var dvt))
                {
                    var dict = (IDictionary)Activator.CreateInstance(t);
                    foreach (var k in Keys(jo)) dict[k] = Get(jo, k, dvt);
                    return dict;
                }
                if (t.IsPrimitive || t == typeof(decimal) || t.IsEnum) return FromJs(Call<object>(Global, "Number", jo), t);
                if (t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null) return FromPlainObject(jo, t);
                return jo;
            }
            if (v is object[] oa)
            {
                if (t == typeof(object)) { for (int i = 0; i < oa.Length; i++) oa[i] = FromJs(oa[i], typeof(object)); return oa; }
                if (t.IsArray)
                {
                    var et = t.GetElementType();
                    var arr = Array.CreateInstance(et, oa.Length);
                    for (int i = 0; i < oa.Length; i++) arr.SetValue(FromJs(oa[i], et), i);
                    return arr;
                }
                if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType && !t.IsAbstract)
                {
                    var list = (IList)Activator.CreateInstance(t);
                    var et = t.GetGenericArguments()[0];
                    foreach (var x in oa) list.Add(FromJs(x, et));
                    return list;
                }
                if (t == typeof(string)) return string.Join(",", oa.Select(x => x?.ToString()));
                return FromArrayByConstructor(oa, t) ?? oa;
            }
            if (t == typeof(string)) return v is bool b ? (b ? "true" : "false") : v is double d0 ? JsNumberToString(d0) : v.ToString();
            if (t.IsEnum)
            {
                if (v is string s) return EnumFromString(s, t);
                return Enum.ToObject(t, Convert.ToInt64(v));
            }
            if (t == typeof(object)) return v;
            if (v is string str && (t.IsPrimitive || t == typeof(decimal)))
            {
                if (t == typeof(bool)) return str.Length > 0;
                return double.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var dv) ? FromJs(dv, t) : FromJs(double.NaN, t);
            }
            if (t == typeof(bool)) return v is double d1 ? d1 != 0 && !double.IsNaN(d1) : Convert.ToBoolean(v);
            if (v is double dd && t != typeof(double) && t != typeof(float) && t != typeof(decimal) && t.IsPrimitive)
            {
                if (double.IsNaN(dd) || double.IsInfinity(dd)) dd = 0;
                if (t == typeof(long)) return (long)dd;
                if (t == typeof(int)) return (int)(long)dd;
                if (t == typeof(char)) return (char)(long)dd;
                return Convert.ChangeType((long)dd, t);
            }
            var op = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == t && m.GetParameters()[0].ParameterType.IsInstanceOfType(v));
            if (op != null) return op.Invoke(null, new[] { v });
            if (t == typeof(DateTime) && v is double ms) return DateTime.UnixEpoch.AddMilliseconds(ms);
            if (v is IDictionary src && IsStringDictionary(t, out var vt))
            {
                var dict = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in src) dict[e.Key?.ToString()] = FromJs(e.Value, vt);
                return dict;
            }
            if (v is not IConvertible && t.IsClass && !t.IsAbstract && t != typeof(string) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                // A C# object reinterpreted as another data class: members copied by name; a dictionary's entries, or what a
                // by-name indexer gives (a node's fields), count as members, as the JS object held them all as its members.
                var o = Activator.CreateInstance(t);
                // A C# object read as another data class is also copied into a new instance, so
                // the source and the result no longer share later changes. Under H5's As<T>() they
                // would be one object.
                var from = DataMembers(v.GetType()).ToDictionary(JsName, m => m);
                var byName = v.GetType().GetProperty("Item", new[] { typeof(string) });
                foreach (var m in DataMembers(t))
                {
                    object val;
                    if (from.TryGetValue(JsName(m), out var fm)) val = fm is FieldInfo ff ? ff.GetValue(v) : ((PropertyInfo)fm).GetValue(v);
                    else if (v is IDictionary d) { if (!d.Contains(JsName(m))) continue; val = d[JsName(m)]; }
                    else if (byName != null && byName.GetValue(v, new object[] { JsName(m) }) is { } named) val = named;
                    else continue;
                    if (m is FieldInfo f) { if (!f.IsInitOnly) f.SetValue(o, FromJs(ToJs(val), f.FieldType)); }
                    else if (m is PropertyInfo p) SetProperty(o, p, FromJs(ToJs(val), p.PropertyType));
                }
                return o;
            }
            try { return Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture); }
            catch { return v; }
        }

        // A JS array into a C# collection made with a constructor taking E[] or IEnumerable<E>.
        private static object FromArrayByConstructor(object[] oa, Type t)
        {
            foreach (var c in t.GetConstructors())
            {
                var ps = c.GetParameters();
                if (ps.Length != 1) continue;
                var pt = ps[0].ParameterType;
                Type et = pt.IsArray ? pt.GetElementType() : pt.IsGenericType && pt.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? pt.GetGenericArguments()[0] : null;
                if (et == null) continue;
                var arr = Array.CreateInstance(et, oa.Length);
                for (int i = 0; i < oa.Length; i++) arr.SetValue(FromJs(oa[i], et), i);
                return c.Invoke(new object[] { arr });
            }
            return null;
        }

        private static bool IsStringDictionary(Type t, out Type valueType)
        {
            valueType = null;
            if (!t.IsGenericType || t.IsAbstract || !typeof(IDictionary).IsAssignableFrom(t)) return false;
            var a = t.GetGenericArguments();
            if (a.Length != 2 || a[0] != typeof(string)) return false;
            valueType = a[1];
            return true;
        }

        internal static string JsNumberToString(double d)
            => double.IsNaN(d) ? "NaN" : double.IsPositiveInfinity(d) ? "Infinity" : double.IsNegativeInfinity(d) ? "-Infinity" : d.ToString("R", System.Globalization.CultureInfo.InvariantCulture);

        private static object EnumFromString(string s, Type t)
        {
            foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var n = f.GetCustomAttribute<NameAttribute>()?.Value;
                if (n == s || string.Equals(f.Name, s, StringComparison.OrdinalIgnoreCase)) return f.GetValue(null);
            }
            return double.TryParse(s, out var d) ? Enum.ToObject(t, (long)d) : Activator.CreateInstance(t);
        }

        // A plain JS object read into a C# data class, member by member (respecting [Name]); the properties it has no
        // member for go through its by-name indexer when it has one to set (a node's fields), as the JS object held them.
        private static object FromPlainObject(JSObject jo, Type t)
        {
            // A plain JS object read as a C# data class is copied into a new instance here, member
            // by member. Setting a member of the result does not change the JS object. Under H5, a
            // reinterpretation such as As<T>() hands back that same JS object.
            var o = Activator.CreateInstance(t);
            foreach (var m in DataMembers(t))
            {
                var name = JsName(m);
                if (!Has(jo, name)) continue;
                if (m is FieldInfo f) { if (!f.IsInitOnly) f.SetValue(o, Get(jo, name, f.FieldType)); }
                else if (m is PropertyInfo p) SetProperty(o, p, Get(jo, name, p.PropertyType));
            }
            var byName = t.GetProperty("Item", new[] { typeof(string) });
            if (byName?.CanWrite == true)
                foreach (var k in Keys(jo).Except(DataMembers(t).Select(JsName))) byName.SetValue(o, Get(jo, k, byName.PropertyType), new object[] { k });
            return o;
        }

        // A get-only auto property (as on [ObjectLiteral] views of JS objects) is set through its backing field.
        private static void SetProperty(object o, PropertyInfo p, object value)
        {
            if (p.CanWrite) p.SetValue(o, value);
            else p.DeclaringType.GetField($"<{p.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(o, value);
        }

        private static readonly ConditionalWeakTable<Delegate, JSObject> _jsOfDelegate = new();

        // A JS function called through a C# delegate type.
        private static Delegate ToDelegate(JSObject fn, Type dt)
        {
            // The JS function is wrapped in a compiled C# delegate of the requested type. Each
            // argument is converted to JS and the result back through Invoke, on every call. Under
            // H5 the JS function itself serves as the delegate.
            var invoke = dt.GetMethod("Invoke");
            var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var arr = Expression.NewArrayInit(typeof(object), ps.Select(p => (Expression)Expression.Convert(p, typeof(object))));
            var call = Expression.Call(typeof(Interop).GetMethod(nameof(Invoke)), Expression.Constant(fn), Expression.Constant(null), arr, Expression.Constant(invoke.ReturnType, typeof(Type)));
            Expression body = invoke.ReturnType == typeof(void) ? call : Expression.Convert(call, invoke.ReturnType);
            var d = Expression.Lambda(dt, body, ps).Compile();
            _jsOfDelegate.AddOrUpdate(d, fn);
            return d;
        }

        // ---- wrappers ----
        internal static object GetWrapper(JSObject o) => GetWrapperJs(o);
        internal static void SetWrapper(JSObject o, object w) => SetWrapperJs(o, w);
        internal static string KindsOf(JSObject o) => Kinds(o);
        internal static object GetState(JSObject o) => GetStateJs(o);
        internal static void SetState(JSObject o, object state) => SetStateJs(o, state);
        internal static object WrapperOrKinds(JSObject o) => WrapperOrKindsJs(o);
        internal static bool IsArray(JSObject o) => IsArrayJs(o);
    }
}
