namespace Mosaik.Components.NodeRendering
{
    /// <summary>An item that may become a command in a card's footer bar.</summary>
    public interface IFooterCommandBarItem : INodeRendererItem
    {
        new IFooterCommandBarItem Clone();
    }
}
