/*
 * Renders "_ClipboardEntry" nodes as cards whose body depends on the blobs linked to the node.
 * CreateBody returns a deferred component that shows the node's TextContent text while it loads.
 * It then follows _HasBlob edges to _Blob neighbours and fetches every blob. It swaps the
 * placeholder for a PNG image, a sanitized HTML iframe, or the text again when neither type is
 * present. CompactView uses the truncated body, while PreviewAsync and ViewAsync use the preview
 * body, and ViewAsync merges that card into a single component.
 */
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using H5;
using static TNT.T;
using static Mosaik.UI;
using Mosaik.FrontEnd;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.Components.Nodes
{
    public sealed class _ClipboardEntryRenderer : INodeRenderer
    {
        static NodeRendering.NodeRendererDefinition _fileNodeRenderer;

        public string NodeType => "_ClipboardEntry";

        public string DisplayName => t("Clipboard Entry");

        /// <summary>
        /// This is the member name of _Email.TextContent used as a field key, the same key
        /// CreateBody reads for its text fallback.
        /// </summary>
        public string LabelField => nameof(Schema._Email.TextContent);

        public string Color => "#000000";

        public string Icon => "clipboard";

        public CardContent CompactView(Node node)
        {
            return CardContent(Header(this, node), CreateBody(node));
        }

        /// <summary>
        /// Setting preview to true lets the image fill its container and skips the 400-character
        /// cut in Limit.
        /// </summary>
        static IComponent CreateBody(Node node, bool preview = false)
        {
            return Tesserae.UI.Defer(async () =>
            {
                var blobNodes = await API.Aggregated.GetNodeNeighborsAsync(node.UID, nameof(Schema._Blob), nameof(Schema._HasBlob));

                // With no linked blob nodes this branch is skipped and the text fallback below is
                // returned.
                if (blobNodes.Any())
                {
                    // All blob requests start at once; Task.WhenAll waits for every one, so a
                    // single failed fetch faults the whole await.
                    var blobTasks = blobNodes.Select((uid) => API.Blobs.GetAsync(uid)).ToArray();

                    var blobs = await Task.WhenAll(blobTasks);

                    // PNG wins over HTML when both exist, and only the first matching blob of each
                    // type is used.
                    if (blobs.TryGetFirst((n) => n.type == "image/png", out var png))
                    {
                        // The image URL is built from the blob node whose blob matched image/png,
                        // relying on blobs keeping the order of blobNodes.
                        var reqBlobRaw = Helpers.REQ.New("blob", "get", (string)blobNodes[System.Array.IndexOf(blobs, png)]);
                        // The desktop token is added to the request only when one is set.
                        if (!string.IsNullOrEmpty(API.Desktop.DesktopToken))
                            reqBlobRaw.WithParameter("desktopToken", API.Desktop.DesktopToken);

                        var img = Tesserae.UI.Image(reqBlobRaw.GetURL()).Contain();

                        if (preview)
                        {
                            img
                            .MaxHeight(100.percent())
                            .MaxWidth(100.percent());
                        }
                        else
                        {
                            img.MaxHeight(140.px());
                        }
                        return img;
                    }
                    else if (blobs.TryGetFirst((n) => n.type == "text/html", out var html))
                    {
                        var frame = Tesserae.UI.Raw();

                        // Calls the JavaScript Blob.text() on the matched blob through inline
                        // script and awaits its promise to get the HTML as a string.
                        var htmlBlobText = await H5.Script.Write<H5.Core.es5.Promise<H5.Core.dom.USVString>>("{0}.text()", html).ToTask();

                        // The HTML goes through DOMPurify before it is placed in the iframe.
                        var sanitized = await DOMPurify.Sanitize((string)htmlBlobText);

                        // Mouse-enter and tab events inside the iframe are forwarded to the active
                        // search result and then stopped so they go no further.
                        frame.Content(Mosaik.UI.IFrameFromHTML(sanitized, scrollable: false, enableScrollCapture: false, setupLinksToTargetBlank: true, onMouseEnter: (me) =>
                        {
                            RenderedSearchResult.ActiveElement.OnEnter();
                            Tesserae.UI.StopEvent(me);
                        },
                        onTab: (pe) =>
                        {
                            RenderedSearchResult.ActiveElement.OnTab(ContextMenuSource.Mouse, pe);
                            Tesserae.UI.StopEvent(pe);
                        }));

                        return frame;
                    }
                }

                return Tesserae.UI.TextBlock(Limit(node.GetString(nameof(Schema._Email.TextContent)), preview));
            }, Tesserae.UI.TextBlock(Limit(node.GetString(nameof(Schema._Email.TextContent)), preview)));
        }

        /// <summary>
        /// Returns v unchanged in preview mode or when shorter than 400 characters; otherwise keeps
        /// the first 400, so a 1000-character text shows 400.
        /// </summary>
        static string Limit(string v, bool preview)
        {
            if (preview || v.Length < 400)
                return v;

            return v.Substring(0, 400);
        }

        /// <summary>
        /// The ignore flag is set before the desktop copy so it is already in place when the copy
        /// happens.
        /// </summary>
        async Task CopyToClipboard(UID128 nodeUID)
        {
            ClipboardView.IgnoreUpdateOnce();
            await API.Desktop.CopyToClipboard(nodeUID);
        }

        public async Task<CardContent> PreviewAsync(Node node, Parameters parameters)
        {
            return CardContent(Header(this, node), CreateBody(node, true));
        }

        public async Task<IComponent> ViewAsync(Node node, Parameters parameters)
        {
            return (await PreviewAsync(node, parameters))
                .Merge();
        }
    }
}
