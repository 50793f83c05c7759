/*
 * Renders "_Document" nodes from the Document object stored under the node's Document field. The
 * compact card uses Documents.FastRender with a limit of 250 in a scrollable raw element. The
 * preview and the merged full view use a DocumentComponent instead. Every header adds the display
 * name as a bold text block.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using static Mosaik.UI;
using Mosaik.Schema;
using Tesserae;
using static TNT.T;

namespace Mosaik.Components.Nodes
{
    sealed class _DocumentRenderer : INodeRenderer
    {
        public string NodeType => "_Document";

        public string DisplayName => t("Parsed Document");

        public string LabelField => "";

        public string Color => "#136598";

        public string Icon => "info-square";

        IComponent CreateView(Node node)
        {
            var doc = node.UnsafeGetAs<Document>(nameof(_Document.Document));

            return new DocumentComponent(doc);
        }

        IComponent CreateQuickView(Node node)
        {

            // FastRender gets limit 250 and scrollable set, keeping the compact card lighter than
            // the full DocumentComponent.
            return Tesserae.UI.Raw(Documents.FastRender(node.UnsafeGetAs<Document>(nameof(_Document.Document)), limit: 250, scrollable: true));
        }

        public CardContent CompactView(Node node)
        {
            return CardContent(Header(this, node, Tesserae.UI.TextBlock(DisplayName).Primary().SemiBold()), CreateQuickView(node));
        }

        public async Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            return CardContent(Header(this, node, Tesserae.UI.TextBlock(DisplayName).Primary().SemiBold()), CreateView(node));
        }

        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            return (await PreviewAsync(node, state))
                .Merge();
        }
    }
}
