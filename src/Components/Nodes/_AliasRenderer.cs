/*
 * Renders _Alias nodes as cards. The header uses the Value field, and the body lists the nodes
 * reached from this one through _HasAlias edges. The preview is built synchronously and wrapped in
 * a completed task; the full view merges that card.
 */
using TNT;
using Tesserae;
using Mosaik.Components.NodeRendering;
using Mosaik.Schema;
using System.Threading.Tasks;

namespace Mosaik.Components.Nodes
{
    internal class _AliasRenderer : INodeRenderer, INodeStyle
    {
        public string NodeType => "_Alias";
        public string DisplayName => "Alias".t();
        public string LabelField => "Value";
        public string Color => "#424242";
        public string Icon => "tags";
        public CardContent CompactView(Node node)
        {
            return UI.CardContent(UI.Header(this, node), null);
        }
        public Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            Tesserae.IComponent c = CreateView(node, state);

            return Task.FromResult(UI.CardContent(UI.Header(this, node), c));
        }
        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            var content = await PreviewAsync(node, state);

            return content.Merge();
        }
        private IComponent CreateView(Node node, Parameters state)
        {
            // The query runs inside the lambda. It starts at this node, follows outgoing _HasAlias
            // edges with no type filter, and takes every result's UID.
            return UI.Neighbors(() => API.Query
                    .StartAt(node.UID)
                    .Out(null, "_HasAlias")
                    .TakeAll()
                    .GetUIDsAsync());
        }
    }
}
