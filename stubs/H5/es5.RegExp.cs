// Stand-in for the H5 toolchain's H5.Core.es5.RegExp: wraps a JS RegExp.
namespace H5.Core
{
    public static partial class es5
    {
        public partial class RegExp : JSWrapper
        {
            public RegExp(string pattern) : base(Interop.New("RegExp", pattern)) { }
            public RegExp(string pattern, string flags) : base(Interop.New("RegExp", pattern, flags)) { }
            public RegExp(RegExp pattern, string flags) : base(Interop.New("RegExp", pattern, flags)) { }
            protected RegExp() { }

            public string source => Get<string>("source");
            public string flags => Get<string>("flags");
            public bool global => Get<bool>("global");
            public bool ignoreCase => Get<bool>("ignoreCase");
            public bool multiline => Get<bool>("multiline");
            public double lastIndex { get => Get<double>("lastIndex"); set => Set("lastIndex", value); }
            public bool test(string s) => Call<bool>("test", s);
            public RegExpExecArray exec(string s) => Call<RegExpExecArray>("exec", s);
        }

        public partial class RegExpExecArray : JSWrapper
        {
            public double index => Get<double>("index");
            public string input => Get<string>("input");
            public double length => Get<double>("length");
            public string this[int i] => Get<string>(i.ToString());
        }
    }
}
