/*
 * Renders nodes of type _Issue. The compact card shows the Id and Title and offers an action that
 * opens the issue's Url in a new window through ElectronBridge. The preview header has no such
 * action but adds four tabs: the issue's HTML, its comments, its labels and its attached files.
 * The full view is the preview set to 80% of the viewport height and width.
 */
using Mosaik;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.Components.Nodes
{

    internal sealed class _IssueRenderer : INodeRenderer, INodeStyle
    {
        public string NodeType => "_Issue";

        public string DisplayName => T.t("Issue");

        public string LabelField => _labelFieldStatic;

        public static string _labelFieldStatic => "Title";

        public string Color => "#136598";

        public string Icon => "bug";

        public CardContent CompactView( Node node )
        {
            // The node is captured, so the Url is read when the action is clicked, not when the
            // card is built.
            return UI.CardContent(UI.Header(this, node, CreateTitle(node), onActionClick: () => {
                                      ElectronBridge.OpenNewWindow(node.GetString("Url"), true);
                                  }),
                                  null);
        }

        private Stack CreateTitle(Node node)
        {
            // Uses the same layout as the project title: icon, Id, a separator icon in the
            // secondary foreground color, then the Title.
            return UI.HStack().WS().Children(UI.Icon(Helpers.JS.FontAwesome.AppendStyle(Icon), Color).PR(8),
                                        UI.TextBlock(node.GetString("Id")).SemiBold().Primary().PR(8),
                                        UI.Icon(UIcons.AngleSrightBold, size: TextSize.Small, color: "var(--tss-secondary-foreground-color)").PR(8),
                                        UI.TextBlock(Mosaik.Helpers.Labels.Get(node, _labelFieldStatic)).SemiBold().Primary()
                             ).AlignItemsCenter();
        }

        public async System.Threading.Tasks.Task<CardContent> PreviewAsync( Node node, Tesserae.Parameters state )
        {
            return UI.CardContent( UI.Header(this, node, CreateTitle(node)),
                                   CreateView( node ) );
        }

        public async System.Threading.Tasks.Task<Tesserae.IComponent> ViewAsync( Node node, Tesserae.Parameters state )
        {
            return (await PreviewAsync(node, state)).PreviewHeight(80.vh()).PreviewWidth(80.vw()).Merge();
        }

        private Tesserae.IComponent CreateView( Node node )
        {

            // Every tab but the first runs the same query shape from this issue's UID. Comments
            // come via _IssueHasComment, labels via _IssueHasLabel and files via _HasAttachment,
            // each limited to the matching node type.
            var pivot = UI.Pivot().Pivot( "content", UI.PivotTitle( "Issue" ), () => UI.IFrameFromHTML( node.GetString( "HTML" ) ).P( 16 ) )
                          .Pivot( "comments", UI.PivotTitle( "Comments" ), () => UI.Neighbors( () => Mosaik.API.Query.StartAt( node.UID ).Out( "_IssueComment", "_IssueHasComment" ).TakeAll().GetUIDsAsync(), new string[] { "_IssueComment" } ).S() )
                          .Pivot( "labels", UI.PivotTitle( "Labels" ), () => UI.Neighbors( () => Mosaik.API.Query.StartAt( node.UID ).Out( "_IssueLabel", "_IssueHasLabel" ).TakeAll().GetUIDsAsync(), new string[] { "_IssueLabel" } ).S() )
                          .Pivot( "attachments", UI.PivotTitle( "Attachments" ), () => UI.Neighbors( () => Mosaik.API.Query.StartAt( node.UID ).Out( "_FileEntry", "_HasAttachment" ).TakeAll().GetUIDsAsync(), new string[] { "_FileEntry" } ).S() );

            return pivot.S();
        }
    }
}
