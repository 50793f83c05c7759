/*
 * Renders a markdown file to HTML with markdown-it, either in a scrollable full view or in a
 * deferred compact preview. ReplaceWithMarkdownContent loads the renderer, downloads the text and
 * replaces a container's children with the rendered HTML.
 */
using H5;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using static Tesserae.UI;

namespace Mosaik.Views
{
    static class FileEntryRendererForMarkdown
    {
        public static Task<IComponent> CreateFullContentAsync(Schema.FileInfo fileInfo)
        {
            var container = Div(_("w-100"), Span(_(text: "Loading...".t())));
            ReplaceWithMarkdownContent(fileInfo.UID, container).FireAndForget();
            return ((IComponent)UI.Raw(container).Scroll()).AsTask();
        }

        public static IComponent CreateCompactView(Schema.Node node)
        {
            return UI.Defer(
                async () =>
                {
                    var container = DIV();
                    container.style.maxHeight = "8rem";
                    await ReplaceWithMarkdownContent(node.UID, container);

                    // The preview keeps only the rendered text without its markup, puts it in a
                    // span with a gradient overlay and wraps it in the file-text and
                    // three-line-wrap classes.
                    var raw = UI.Raw(Span(_(text: container.textContent)));
                    var overlay = raw.Render();
                    SearchRenderer.CreateGradientOverlay(overlay, 100);
                    return (IComponent)raw;
                }, UI.Raw(Span(_(text: "Loading...".t())))).Class("file-text").Class("three-line-wrap");
        }

        async static Task ReplaceWithMarkdownContent(UID.UID128 uid, H5.Core.dom.HTMLDivElement container)
        {
            // The renderer is awaited first, because the script below calls markdownit.
            await ExternalLibraries.LoadMarkdownRenderer();
            string markdownText = await API.Files.DownloadString(uid, -1, true);

            UI.ClearChildren(container);
            // The downloaded text is passed as the {0} argument to markdownit's render, and the
            // HTML it returns is inserted as raw content.
            container.appendChild(UI.Raw(Script.Write<string>("new markdownit().render({0})", markdownText), true));
        }
    }
}
