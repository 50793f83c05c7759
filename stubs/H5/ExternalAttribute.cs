// Stand-in for the H5 toolchain's [External]: marks a type that JS provides.
using System;

namespace H5
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ExternalAttribute : Attribute { }
}
