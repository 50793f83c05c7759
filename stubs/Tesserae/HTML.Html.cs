// Stand-in for the Tesserae UI library: the Tesserae.HTML.Html helper class (its element helpers live on UI).
namespace Tesserae.HTML
{
    public static class Html
    {
    }
}
