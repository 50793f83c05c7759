// Stand-in for the H5 toolchain's H5.Core.dom.USVString: a JS string.
namespace H5.Core
{
    public static partial class dom
    {
        public sealed class USVString
        {
            private readonly string _value;
            private USVString(string value) { _value = value; }
            public static implicit operator string(USVString s) => s?._value;
            public static implicit operator USVString(string s) => s == null ? null : new USVString(s);
            public override string ToString() => _value;
        }
    }
}
