namespace Mosaik.Components.NodeRendering
{
    /// <summary>An item that may be shown in a node's compact view.</summary>
    public interface ICompactViewItem : INodeRendererItem
    {
    }
}
