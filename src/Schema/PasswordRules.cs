using System;
using System.Linq;

namespace Mosaik.Schema
{
    public static class PasswordRules
    {
        /// <summary>
        /// Upper limit of the password strength score scale.
        /// </summary>
        public const int MaximumScore = 4;

        /// <summary>
        /// ASCII-only check, so accented capitals do not count as upper case.
        /// </summary>
        private static bool IsUpperCaseLetter(char c) => c is >= 'A' and <= 'Z';

        private static bool IsLowerCaseLetter(char c) => c is >= 'a' and <= 'z';

        public const int MinimumLength = 8;

        public static bool HasMinimumLength(string password) => (password ?? "").Length >= MinimumLength;
        public static bool HasUpperCase(string password) => (password ?? "").Any(IsUpperCaseLetter);
        public static bool HasLowerCase(string password) => (password ?? "").Any(IsLowerCaseLetter);
        public static bool HasDigit(string password) => (password ?? "").Any(c => c is >= '0' and <= '9');
        public static bool HasSymbol(string password) => (password ?? "").Any(c => !IsUpperCaseLetter(c) && !IsLowerCaseLetter(c) && !(c is >= '0' and <= '9'));

        /// <summary>
        /// Strength from 0 to MaximumScore: one point for each kind of character used (upper case,
        /// lower case, digit, other) and one for a length of 12 or more, less one; a password
        /// shorter than MinimumLength scores at most 1.
        /// </summary>
        public static int Score(string password)
        {
            password ??= "";
            var points = (HasUpperCase(password) ? 1 : 0) + (HasLowerCase(password) ? 1 : 0) + (HasDigit(password) ? 1 : 0)
                       + (HasSymbol(password) ? 1 : 0) + (password.Length >= 12 ? 1 : 0) - 1;
            if (!HasMinimumLength(password)) points = Math.Min(points, 1);
            return Math.Max(0, Math.Min(MaximumScore, points));
        }
    }
}
