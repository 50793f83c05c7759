/*
 * Renders nodes of type _Link as website cards whose header action opens the Url in a new window.
 * The preview loads the Url into a sandboxed iframe and resizes the frame to its content's height,
 * leaving the scrolling to the surrounding vertical stack. The preview size is already set there,
 * so the view only merges it.
 */
using H5;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Threading.Tasks;
using Tesserae;
using TNT;

namespace Mosaik.Components.Nodes
{
    internal class _LinkRenderer : INodeRenderer, INodeStyle
    {
        public string NodeType => "_Link";

        public string DisplayName => T.t("Website");

        public string LabelField => _labelFieldStatic;

        public static string _labelFieldStatic => "Name|Url";

        public string Color => "#720087";

        public string Icon => "link";

        public CardContent CompactView( Node node )
        {
            return UI.CardContent(UI.Header(this, node, onActionClick: () => {
                                      Mosaik.FrontEnd.Desktop.ElectronBridge.OpenNewWindow(node.GetString("Url"), true);
                                  }),
                                  null);
        }

        public async Task<CardContent> PreviewAsync( Node node, Parameters state )
        {
            var content = RenderIFrame(node.GetString("Url"));

            return UI.CardContent(UI.Header(this, node, onActionClick: () => {
                            Mosaik.FrontEnd.Desktop.ElectronBridge.OpenNewWindow(node.GetString("Url"), true);
                        }),
                        content).PreviewWidth(80.vw()).PreviewHeight(80.vh());
        }

        public async Task<IComponent> ViewAsync( Node node, Parameters state )
        {
            return (await PreviewAsync(node, state)).Merge();
        }

        private IComponent RenderIFrame( string url )
        {
            // The frame starts with no src. The target Url is loaded only from inside the first
            // onload handler, after the hooks are set.
            var iframe = UI.IFrame(UI._("border-0 w-100"));

            // The frame's own first (blank) page shares the app's origin, so the hooks below can reach
            // it; a linked page of another site still runs its scripts in its own origin.
            iframe.setAttribute("sandbox", "allow-scripts allow-same-origin");
            // The frame itself never scrolls. Its height is grown to fit, and the outer stack
            // scrolls instead.
            iframe.setAttribute("scrolling", "no");

            iframe.onload = (e) => {
                // Only that first load: the linked page's own load must not start it again.
                iframe.onload = null;
                CommandManager.HookOnIframe(iframe);

                iframe.contentWindow.location.href = url;

                iframe.contentWindow.onload = (_) => {
                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                };

                iframe.contentWindow.onfocus = (_) => {
                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                };

                // Heights are measured again at 300, 600 and 900 ms to catch content that grows
                // after loading. A page of another origin gives a null contentDocument, and then
                // the height is left as it was. For a body with a scrollHeight of 1200, the frame
                // becomes 1200px tall.
                H5.Core.dom.setTimeout((_) => {
                    if(iframe.contentDocument == null) return;

                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                }, 300);

                H5.Core.dom.setTimeout((_) => {
                    if(iframe.contentDocument == null) return;

                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                }, 600);

                H5.Core.dom.setTimeout((_) => {
                    if(iframe.contentDocument == null) return;

                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                }, 900);

                // Link clicks are captured on the document the frame holds when this handler runs.
                Mosaik.FrontEnd.Desktop.ElectronBridge.CaptureLinkClicks(iframe.contentWindow.document);
            };

            // The raw iframe is wrapped at full width in a stack that scrolls vertically.
            return UI.VStack().ScrollY().S().Children(UI.Raw(iframe).WS());
        }
    }
}
