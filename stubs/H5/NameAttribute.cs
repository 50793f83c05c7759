// Stand-in for the H5 toolchain's [Name]: the JS name of a member.
using System;

namespace H5
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NameAttribute : Attribute
    {
        public string Value { get; }
        public NameAttribute(string value) { Value = value; }
        public NameAttribute(bool value) { }
    }
}
