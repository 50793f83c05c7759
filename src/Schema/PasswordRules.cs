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
    }
}
