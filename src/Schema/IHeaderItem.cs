namespace Mosaik.Components.NodeRendering
{
    /// <summary>An item that may stand in a card's header.</summary>
    public interface IHeaderItem : INodeRendererItem
    {
        new IHeaderItem Clone();
    }
}
