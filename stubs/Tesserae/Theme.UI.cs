// Stand-in for the Tesserae UI library: UI.Theme, the same theme as Tesserae.Theme.
namespace Tesserae
{
    public static partial class UI
    {
        public class Theme : Tesserae.Theme
        {
            protected Theme() { }
        }
    }
}
