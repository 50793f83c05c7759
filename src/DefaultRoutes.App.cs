namespace Mosaik
{
    public static partial class DefaultRoutes
    {
        /// <summary>Routes inside the app itself (the main views, as opposed to preferences and admin pages).</summary>
        public static class App
        {
            /// <summary>The app route for a path, e.g. Open("/") is the home view "#/".</summary>
            public static string Open(string path) => "#" + (string.IsNullOrEmpty(path) ? "/" : path.StartsWith("/") ? path : "/" + path);
        }
    }
}
