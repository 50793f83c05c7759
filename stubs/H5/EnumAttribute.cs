// Stand-in for the H5 toolchain's [Enum]: how enum values pass to JS.
using System;

namespace H5
{
    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class EnumAttribute : Attribute
    {
        public Emit Emit { get; }
        public EnumAttribute(Emit emit) { Emit = emit; }
    }

    public enum Emit { Value, Name, StringName, StringNamePreserveCase, StringNameLowerCase, StringNameUpperCase, NamePreserveCase, NameLowerCase, NameUpperCase }
}
