namespace Mosaik.Components.NodeRendering
{
    /// <summary>An item that may stand in a card's footer.</summary>
    public interface IFooterItem : INodeRendererItem
    {
        new IFooterItem Clone();
    }
}
