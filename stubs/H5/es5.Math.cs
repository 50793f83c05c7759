// Stand-in for the H5 toolchain's H5.Core.es5.Math: JS Math semantics in C#.
namespace H5.Core
{
    public static partial class es5
    {
        public static partial class Math
        {
            // JS Math.round rounds halves up (toward +infinity).
            public static double round(double x) => System.Math.Floor(x + 0.5);
            public static double floor(double x) => System.Math.Floor(x);
            public static double ceil(double x) => System.Math.Ceiling(x);
            public static double abs(double x) => System.Math.Abs(x);
            public static double random() => System.Random.Shared.NextDouble();
            public static double max(params double[] v) { var m = double.NegativeInfinity; foreach (var x in v) m = System.Math.Max(m, x); return m; }
            public static double min(params double[] v) { var m = double.PositiveInfinity; foreach (var x in v) m = System.Math.Min(m, x); return m; }
        }
    }
}
