namespace Mosaik.Helpers
{
    public static class OptExtensions
    {
        /// <summary>The value when the condition holds, else nothing (null).</summary>
        public static T Opt<T>(this bool condition, T value) where T : class => condition ? value : null;

        /// <summary>The value, or the fallback when there is none (null or empty text).</summary>
        public static string _(this string value, string fallback) => string.IsNullOrEmpty(value) ? fallback : value;
    }
}
