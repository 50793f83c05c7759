using System;

namespace Mosaik.Schema
{
    public static class ByteFormatter
    {
        public static string FormatBytes(double a, int digits = 1)
        {
            // The sign is removed before the logarithm because Math.Log of a negative is NaN. The
            // sign is added back to the result.
            var isNegative = a < 0;
            if (isNegative)
                a = -a;
            // Math.Log(0) is negative infinity, so zero must return early.
            if (a == 0)
                return "0 B";
            var units = new string[] { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            // Unit index from base-1024 log, e.g. 1536 gives floor(1.06)=1, so 1536/1024 = "1.5
            // KB". Values below 1 give a negative index.
            var exponent = (int)Math.Floor(Math.Log(a) / Math.Log(1024));
            // Clamped to B..YB, so smaller values show as fractional B and larger values as big YB numbers.
            exponent = Math.Max(0, Math.Min(exponent, units.Length - 1));
            // With "0.#" style formatting, trailing zeros are dropped and digits sets the maximum
            // number of decimals.
            return (isNegative ? "-" : "") + (a / Math.Pow(1024, exponent)).ToString($"0.{new string('#', digits)}") + " " + units[exponent];
        }
    }
}
