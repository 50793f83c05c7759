// Stand-in for the Tesserae UI library: a stable colour picked from a text (e.g. a type name), lighter or darker.
namespace Tesserae
{
    public static class Colors
    {
        private static double HueFor(string key)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (var c in key ?? "") hash = (hash ^ c) * 16777619;
                return hash % 360;
            }
        }

        public static string LighterFor(string key) => new HSLColor(HueFor(key) / 360 * 255, 0.65 * 255, 0.80 * 255).ToHex();

        public static string DarkerFor(string key) => new HSLColor(HueFor(key) / 360 * 255, 0.55 * 255, 0.40 * 255).ToHex();
    }
}
