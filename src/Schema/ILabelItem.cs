namespace Mosaik.Components.NodeRendering
{
    /// <summary>An item that may be the content of a label.</summary>
    public interface ILabelItem : INodeRendererItem
    {
    }
}
