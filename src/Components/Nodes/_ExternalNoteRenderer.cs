/*
 * Renders _ExternalNote nodes as a header-only compact card, plus a preview and a full view that
 * share one layout. That layout puts the note's HTML field, sanitized and shown in a scrollable
 * area, beside a column of nodes linked by outgoing _IsRelated edges.
 */
using Mosaik.API;
using Mosaik.Schema;
using System.Threading.Tasks;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Components.Nodes
{
    internal sealed class _ExternalNoteRenderer : Mosaik.Components.NodeRendering.INodeRenderer
    {
        const string LabelFieldStatic = "Title|Url";

        public string NodeType => "_ExternalNote";

        public string DisplayName => TNT.T.t("Note");

        public string LabelField => LabelFieldStatic;

        public string Color => "#f5c131";

        public string Icon => "note";
        public CardContent CompactView(Node node)
        {
            var header = Mosaik.UI.Header(
                this,
                node);

            return Mosaik.UI.CardContent(header, UI.Empty());
        }

        public async Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            var header = Mosaik.UI.Header(this, node);
            return Mosaik.UI.CardContent(header, CreateView(node))
                .PreviewHeight(80.vh())
                .PreviewWidth(80.vw());
        }

        public Task<Component> ViewAsync(Node node, Parameters parameters)
        {
            return Task.FromResult(CreateView(node));
        }

        private Component CreateView(Node node)
        {
            var relatedStack = VStack();

            relatedStack.Add(
                UI.HorizontalSeparator(
                    UI.TextBlock(TNT.T.t("Related")))
                    .Left());

            // The search text is empty, so only the target query produces results; when there are
            // none, the related column collapses along with its separator.
            var relatedSearchArea = Mosaik.UI.SearchArea(allowPreview: true)
                .NoFacets()
                .NoSearchBox()
                .Renderer(r => r
                    .WithPosition(SearchAreaPosition.Right)
                    .WithNoResultsMessage(_ =>
                {
                    relatedStack.Collapse();
                    return UI.Empty();
                }))
                .SearchFor(new SearchRequest("")
                    .WithTargetQuery(
                        Query.StartAt(node.UID).Out(null, "_IsRelated").TakeAll()));

            relatedStack.Add(relatedSearchArea.H(100).Grow());

            // Defer shows the text only after DOMPurify has sanitized the HTML field; the 100px
            // base height with Grow lets the scroll area stretch with the row.
            return HStack().Children(
                ScrollBar.Scroll(
                    Defer(async () => UI.TextBlock(await FrontEnd.DOMPurify.Sanitize(node.GetString("HTML")), breakHTML: true, breakLines: true).WS()
                        .BreakSpaces()).WS()
                        .Height(100.px()).Grow()),
                relatedStack.HS().MaxWidth(600.px()).MinWidth(300.px()));
        }
    }
}
