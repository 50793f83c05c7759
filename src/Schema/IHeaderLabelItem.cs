namespace Mosaik.Components.NodeRendering
{
    /// <summary>An item that may be the content of a label in a card's header.</summary>
    public interface IHeaderLabelItem : INodeRendererItem
    {
    }
}
