/*
 * Renders nodes of type _IssueLabel with the standard header only. The preview adds a list of the
 * issues that carry the label, and the full view is that preview at 80% of the viewport in each
 * direction.
 */
using Mosaik;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.Components.Nodes
{
    using Component = Tesserae.IComponent;

    internal sealed class _IssueLabelRenderer : INodeRenderer, INodeStyle
    {
        public string NodeType => "_IssueLabel";

        public string DisplayName => T.t( "Label (Issues)" );

        public string LabelField => "Title";

        public string Color => "#136598";

        public string Icon => "tag";

        public CardContent CompactView( Node node )
        {
            return UI.CardContent(UI.Header(this, node),
                                  null);
        }

        public async System.Threading.Tasks.Task<CardContent> PreviewAsync( Node node, Tesserae.Parameters state )
        {
            return UI.CardContent( UI.Header(this, node),
                                   CreateView( node ) );
        }

        public async System.Threading.Tasks.Task<Component> ViewAsync( Node node, Tesserae.Parameters state )
        {
            return (await PreviewAsync(node, state)).PreviewHeight(80.vh()).PreviewWidth(80.vw()).Merge();
        }

        private Component CreateView( Node node )
        {
            // The query is passed as a function, so Neighbors runs it itself. It starts at this
            // label's UID, follows every outgoing _LabelOfIssue edge to _Issue nodes and returns
            // all their UIDs.
            return UI.Neighbors( () => API.Query.StartAt( node.UID ).Out( "_Issue", "_LabelOfIssue" ).TakeAll().GetUIDsAsync(),
                                new string [] { "_Issue" } ).S();
        }
    }
}
