namespace Mosaik.Components.NodeRendering
{
    /// <summary>
    /// A custom renderer for a node type: the items of the card header, the card body (ContentCard),
    /// the full view (ContentView), the footer and the footer commands.
    /// </summary>
    public class NodeRendererDefinition
    {
        public IHeaderItem[] Header { get; set; }
        public INodeRendererItem ContentCard { get; set; }
        public INodeRendererItem ContentView { get; set; }
        public IFooterItem[] Footer { get; set; }
        public FooterCommands FooterCommands { get; set; }
        public NodeRendererSettings NodeRendererSettings { get; set; }

        /// <summary>A definition with nothing in it, ready for a renderer to fill in.</summary>
        public static NodeRendererDefinition GetEmpty() => new NodeRendererDefinition
        {
            Header = new IHeaderItem[0],
            Footer = new IFooterItem[0],
            FooterCommands = new FooterCommands { AdditionalCommands = new IFooterCommandBarItem[0] },
            NodeRendererSettings = new NodeRendererSettings(),
        };
    }
}
