/*
 * Builds text blocks styled for where they render: tiny secondary text in card footers, semibold
 * primary text on nodes, and default styling elsewhere. The error variant adds danger styling on
 * top of that.
 */
using Tesserae;

namespace Mosaik.Components.NodeRendering
{
    internal static class Helpers
    {
        public static TextBlock GetErrorTextBlock(RenderingLocationOption renderingOn, string text) =>
            GetTextBlock(renderingOn, text).Danger();

        public static TextBlock GetTextBlock(RenderingLocationOption renderingOn, string text)
        {
            var tb = Tesserae.UI.TextBlock(text);

            if (renderingOn == RenderingLocationOption.CardFooter)
            {
                tb.Tiny().Secondary();
            }
            else if (renderingOn == RenderingLocationOption.Node)
            {
                tb.Primary().SemiBold();
            }

            return tb;
        }
    }
}
