/*
 * Renders nodes of type _IssueProject with a title row built from the project's Id and Title. The
 * preview adds tabs for the project's description text and its comments, and the view wraps the
 * preview at 80% of the viewport. The type name, label field and icon also exist as static
 * members, so they can be read without an instance.
 */
using H5;
using Tesserae;
using Mosaik.Schema;
using Mosaik;
using Mosaik.Helpers;
using TNT;

namespace Mosaik.Components.Nodes
{
    internal sealed class _IssueProjectRenderer : INodeRenderer, INodeStyle
    {
        /// <summary>
        /// Holds the same string that NodeType returns; the two must be kept equal by hand.
        /// </summary>
        public const string NodeTypeStatic = "_IssueProject";
        public string NodeType => "_IssueProject";

        public string DisplayName => T.t("Issue Project");

        public string LabelField => _labelFieldStatic;

        public static string _labelFieldStatic => "Title";

        public string Color => "#136598";

        /// <summary>
        /// Explicit interface member that forwards to the static Icon, since a static property
        /// cannot itself satisfy INodeStyle.
        /// </summary>
        string INodeStyle.Icon => Icon;

        public static string Icon => "project-diagram";

        public CardContent CompactView( Node node ) => UI.CardContent(UI.Header(this, node, CreateTitle(node)), null);

        public async System.Threading.Tasks.Task<CardContent> PreviewAsync( Node node, Tesserae.Parameters state )
        {
            return UI.CardContent( UI.Header(this, node, CreateTitle(node)), CreateView(node) ); ;
        }

        public async System.Threading.Tasks.Task<IComponent> ViewAsync( Node node, Tesserae.Parameters state )
        {
            return (await PreviewAsync(node, state)).PreviewHeight(80.vh()).PreviewWidth(80.vw()).Merge();
        }

        private IComponent CreateView( Node node )
        {
            var pivot = UI.Pivot()
                          .Pivot("content", UI.PivotTitle("Description"), () => UI.TextBlock(node.GetString("Description")).P(16))
                          .Pivot("comments", UI.PivotTitle("Comments"), () => UI.Neighbors(() => API.Query.StartAt(node.UID).Out("_IssueComment", "_IssueHasComment").TakeAll().GetUIDsAsync(), new string[] { "_IssueComment" }).S()); 

            return pivot.S();
        }

        private Stack CreateTitle(Node node)
        {
            // Shows the Id, then a small angle icon as a separator, then the label read through
            // Labels.Get with the same field LabelField reports.
            return UI.HStack().Children(UI.Icon(Helpers.JS.FontAwesome.AppendStyle(Icon), Color).PR(8),
                                        UI.TextBlock(node.GetString("Id")).SemiBold().Primary().PR(8),
                                        UI.Icon(UIcons.AngleSrightBold, size: TextSize.Small, color: "var(--tss-secondary-foreground-color)").PR(8),
                                        UI.TextBlock(Helpers.Labels.Get(node, _labelFieldStatic)).SemiBold().Primary()
                                        ).AlignItemsCenter().WS();
        }
    }
}
