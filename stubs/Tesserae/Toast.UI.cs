// Stand-in for the Tesserae UI library: UI.Toast().
namespace Tesserae
{
    public static partial class UI
    {
        public static Toast Toast() => new Toast();
    }
}
