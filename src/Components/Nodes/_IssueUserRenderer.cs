/*
 * Renders nodes of type _IssueUser, showing the user's picture beside the Name field, or the type
 * icon when there is no picture. The preview adds two tabs listing the issues this user created
 * and the comments they wrote. The full view is that preview at 80% of the viewport.
 */
using Mosaik;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.Components.Nodes
{
    internal sealed class _IssueUserRenderer : INodeRenderer, INodeStyle
    {
        public string NodeType => "_IssueUser";

        public string DisplayName => T.t("User (Issues)");

        public string LabelField => "Name";

        public string Color => "#136598";

        public string Icon => "user-hard-hat";

        public CardContent CompactView( Node node )
        {
            return UI.CardContent(UI.Header(this, node, CreateTitle( node )),
                                  null);
        }

        public async System.Threading.Tasks.Task<CardContent> PreviewAsync( Node node, Tesserae.Parameters state )
        {
            return UI.CardContent( UI.Header(this, node, CreateTitle( node )),
                                   CreateView( node ) );
        }

        private Tesserae.IComponent CreateTitle( Node node )
        {
            Tesserae.IComponent image;

            var profileImg = node.GetString( "ProfileImageUrl" );

            // An absent or empty ProfileImageUrl falls back to the tinted icon, so every card has
            // a leading graphic.
            if (string.IsNullOrEmpty(profileImg))
            {
                image = UI.Icon(Helpers.JS.FontAwesome.AppendStyle(Icon), Color);
            } else { 
                // The image is fixed at 32 by 32 pixels, cropped to fill and clipped to a circle,
                // so images of any shape give the same avatar size.
                image = UI.Image(profileImg).W(32.px()).H(32.px()).Cover().Circle();
            }

            return UI.HStack().WS().AlignItemsCenter().Children(image,
                                                           UI.TextBlock( node.GetString( "Name" ) ).SemiBold().Primary().Ellipsis().PL( 8 ) ).WS();
        }

        public async System.Threading.Tasks.Task<Tesserae.IComponent> ViewAsync( Node node, Tesserae.Parameters state )
        {
            return (await PreviewAsync(node, state)).PreviewHeight(80.vh()).PreviewWidth(80.vw()).Merge();
        }

        private Tesserae.IComponent CreateView( Node node )
        {
            // Both tabs start from the user's UID: _CreatedIssue edges lead to _Issue nodes, and
            // _AuthorOfIssueComment edges lead to _IssueComment nodes.
            var pivot = UI.Pivot().Pivot( "issues", UI.PivotTitle( "Issues" ), () => UI.Neighbors( () => Mosaik.API.Query.StartAt( node.UID ).Out( "_Issue", "_CreatedIssue" ).TakeAll().GetUIDsAsync(), new string[] { "_Issue" } ).S() )
                          .Pivot( "comments", UI.PivotTitle( "Comments" ), () => UI.Neighbors( () => Mosaik.API.Query.StartAt( node.UID ).Out( "_IssueComment", "_AuthorOfIssueComment" ).TakeAll().GetUIDsAsync(), new string[] { "_IssueComment" } ).S() ); 

            return pivot.S();
        }
    }
}
