// Stand-in for the H5 toolchain's array helper ToEnumerable<T>() (a JS array seen as IEnumerable<T>).
using System;
using System.Collections.Generic;
using System.Linq;

public static class H5ArrayExtensions
{
    public static IEnumerable<T> ToEnumerable<T>(this Array array) => array.Cast<T>();
}
