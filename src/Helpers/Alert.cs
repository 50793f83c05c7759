using Tesserae;

namespace Mosaik
{
    /// <summary>A titled notice shown to the user as a toast.</summary>
    public static class Alert
    {
        public static void Success(string title, string message) => Tesserae.UI.Toast().Success(title, message);
        public static void Error(string title, string message) => Tesserae.UI.Toast().Error(title, message);
    }
}
