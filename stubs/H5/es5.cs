// Stand-in for the H5 toolchain's H5.Core.es5: JS built-ins (globals and the Promise, Date, RegExp, JSON types).
using System;
using System.Runtime.InteropServices.JavaScript;

namespace H5.Core
{
    public static partial class es5
    {
        public static string encodeURIComponent(string s) => Interop.Call<string>(Interop.Global, "encodeURIComponent", s);
        public static string decodeURIComponent(string s) => Interop.Call<string>(Interop.Global, "decodeURIComponent", s);
        public static string encodeURI(string s) => Interop.Call<string>(Interop.Global, "encodeURI", s);
        public static string decodeURI(string s) => Interop.Call<string>(Interop.Global, "decodeURI", s);
        public static double parseFloat(string s) => Interop.Call<double>(Interop.Global, "parseFloat", s);
        public static double parseInt(string s) => Interop.Call<double>(Interop.Global, "parseInt", s);
        public static bool isNaN(double d) => double.IsNaN(d);

    }
}
