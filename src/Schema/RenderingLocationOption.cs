namespace Mosaik.Components.NodeRendering
{
    /// <summary>Where a node renderer item is being drawn; items adapt their layout to it.</summary>
    public enum RenderingLocationOption
    {
        Node,
        NodeViewer,
        Card,
        CardHeader,
        BelowCardHeader,
        CardBody,
        CardFooter,
        CompactView,
        Header,
        Tab,
        In,
        In_Tab,
        MainEditor,
        Explorer,
        SeparateComponent,
        TeamsService,
        UIBrowse
    }
}
