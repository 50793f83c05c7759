// Stand-in for the Tesserae UI library: z-index values for content that must show above what is open now.
namespace Tesserae
{
    public static class Layers
    {
        private static int _current = 1000;

        // Each call gives a z-index above every earlier one.
        public static string AboveCurrent() => (++_current).ToString();
    }
}
