/*
 * Shows an HTML file inside an iframe, either as a scrollable full view or as a compact deferred
 * preview. Both entry points give a div to ReplaceWithHTML, which downloads the file text and
 * applies the dark theme when it is active. It then replaces the div's children with an iframe
 * that holds the text. After that, the iframe's height keeps tracking the scroll height of the
 * written body.
 */
using Mosaik.API;
using Mosaik.Helpers;
using System;
using System.Threading.Tasks;
using Tesserae;
using TNT;

using static Tesserae.UI;

namespace Mosaik.Views
{
    static class FileEntryRendererForHTML
    {
        public static Task<IComponent> CreateFullContentAsync(Schema.FileInfo fileInfo)
        {
            var container = Div(_("w-100"), Span(_(text: "Loading...".t())));
            // This is not awaited, so the returned task completes while the loading span is still
            // showing, and the content replaces it later.
            ReplaceWithHTML(fileInfo.UID, container).FireAndForget();
            return ((IComponent)UI.Raw(container).Scroll()).AsTask();
        }

        public static IComponent CreateCompactView(Schema.Node node)
        {
            // Defer keeps the loading span visible until the builder finishes, and the builder
            // waits until the iframe has been attached.
            return UI.Defer(
                async () =>
                {
                    var container = DIV();
                    container.style.maxHeight = "8rem";
                    await ReplaceWithHTML(node.UID, container);
                    return (IComponent)UI.Raw(container);
                }, UI.Raw(Span(_(text: "Loading...".t()))));
        }
        async static Task ReplaceWithHTML(UID.UID128 uid, H5.Core.dom.HTMLDivElement container)
        {
            var html = await API.Files.DownloadString(uid, -1, true);
            if (Tesserae.UI.Theme.IsDark)
                html = ThemeHelper.MakeDark(html);

            var iframe = Tesserae.UI.IFrame(_("border-0 p-3 w-100"));
            // Sandboxing with allow-same-origin but without allow-scripts lets this code reach
            // contentWindow and contentDocument, while scripts in the written HTML do not run.
            iframe.setAttribute("sandbox", "allow-same-origin");
            // This height holds until the body's scroll height has been measured.
            iframe.style.height = "2000px";
            iframe.setAttribute("scrolling", "no");
            // The HTML is written only once the empty iframe has loaded, and the hooks are
            // attached to the document that results.
            iframe.onload = (e) =>
            {
                Mosaik.CommandManager.HookOnIframe(iframe);
                iframe.contentWindow.document.write(html);
                iframe.contentWindow.onload = e2 =>
                {
                    iframe.style.height = iframe.contentDocument.body.scrollHeight.ToString() + "px";
                };
                iframe.contentWindow.onfocus = e2 =>
                {
                    iframe.style.height = iframe.contentDocument.body.scrollHeight.ToString() + "px";
                };

                // Together with the 600 and 900 ms timers, this re-measures the height after
                // content that settles late; each timer does nothing if contentDocument is null.
                H5.Core.dom.setTimeout((args) =>
                {
                    if (iframe.contentDocument is null) return;
                    iframe.style.height = iframe.contentDocument.body.scrollHeight.ToString() + "px";
                },300);

                H5.Core.dom.setTimeout((args) =>
                {
                    if (iframe.contentDocument is null) return;
                    iframe.style.height = iframe.contentDocument.body.scrollHeight.ToString() + "px";
                },600);

                H5.Core.dom.setTimeout((args) =>
                {
                    if (iframe.contentDocument is null) return;
                    iframe.style.height = iframe.contentDocument.body.scrollHeight.ToString() + "px";
                },900);

                // Hook link clicking to route to system browser on desktop
                Mosaik.FrontEnd.Desktop.ElectronBridge.CaptureLinkClicks(iframe.contentWindow.document);

                Mosaik.Components.ChatAIView.HookSelectionHandler(iframe.contentWindow.document, iframe);
            };
            // Clearing first removes the loading span, so only the iframe remains.
            UI.ClearChildren(container);
            container.appendChild(iframe);
        }
    }
}
