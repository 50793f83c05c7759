namespace Mosaik.Helpers
{
    /// <summary>The browser's window.sessionStorage, keyed by app name like <see cref="LocalStorage"/>.</summary>
    public static class SessionStorage
    {
        public static string AppName { get; set; } = "";
    }
}
