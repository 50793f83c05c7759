/*
 * Renders nodes of type _IssueComment as cards. The compact card holds only a title row. The
 * preview adds two tabs: one with the comment's stored HTML, and one with the issue the comment
 * belongs to. The full view reuses the preview and only enlarges it.
 */
using H5;
using Mosaik;
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Threading.Tasks;
using Tesserae;
using TNT;

namespace Mosaik.Components.Nodes
{
    internal sealed class _IssueCommentRenderer : INodeRenderer, INodeStyle
    {
        public string NodeType => "_IssueComment";

        public string DisplayName => T.t( "Comment (Issues)" );

        public string LabelField => "Text";

        public string Color => "#136598";

        public string Icon => "comment-alt-lines";

        public CardContent CompactView( Node node )
        {
            return UI.CardContent( UI.Header( this, node, CreateTitle( node ) ),
                                   null );
        }

        /// <summary>
        /// Builds the title row: the type's icon tinted with Color, then the node's Text field,
        /// which is the same field LabelField names. The text is cut off with an ellipsis when it
        /// is too wide.
        /// </summary>
        private IComponent CreateTitle( Node node )
        {
            return UI.HStack().WS().AlignItemsCenter()
                           .Children( UI.Icon( Helpers.JS.FontAwesome.AppendStyle( Icon ), Color )
                                        .PR( 8 ),
                                      UI.TextBlock( node.GetString( "Text" ) ).SemiBold().Primary().Ellipsis() ).WS();
        }

        public async Task<CardContent> PreviewAsync( Node node, Parameters state )
        {
            return UI.CardContent( UI.Header( this, node, CreateTitle( node ) ),
                                   CreateView( node ) );
        }

        public async Task<IComponent> ViewAsync( Node node, Parameters state )
        {
            return (await PreviewAsync(node, state)).PreviewHeight(80.vh()).PreviewWidth(80.vw()).Merge();
        }

        private IComponent CreateView( Node node )
        {
            // Each tab is given a function that builds its content. The parent tab follows
            // _CommentOnIssue from this comment's UID to an _Issue node.
            var pivot = UI.Pivot().Pivot( "content", UI.PivotTitle( "Comment" ), () => UI.IFrameFromHTML( node.GetString( "HTML" ) ).P( 8 ) )
                          .Pivot( "parent", UI.PivotTitle( "Issue" ), () => UI.Neighbor( node.UID, "_Issue", "_CommentOnIssue" ).S() );

            return pivot.S();
        }
    }
}
