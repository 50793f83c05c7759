// Stand-in for the H5 toolchain's [ObjectLiteral]: instances pass to JS as plain JS objects.
using System;

namespace H5
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class ObjectLiteralAttribute : Attribute
    {
        public ObjectCreateMode Mode { get; }
        public ObjectLiteralAttribute() { }
        public ObjectLiteralAttribute(ObjectCreateMode mode) { Mode = mode; }
    }

    public enum ObjectCreateMode { Plain, Constructor }
}
