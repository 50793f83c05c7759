// Stand-in for the Tesserae UI library: UI.Validator().
namespace Tesserae
{
    public static partial class UI
    {
        public static Validator Validator() => new Validator();
    }
}
