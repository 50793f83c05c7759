namespace Mosaik.Components.NodeRendering
{
    /// <summary>
    /// The node renderer under the name some renderers give it, in the node rendering namespace: the same
    /// renderer as Mosaik.Components.INodeRenderer.
    /// </summary>
    public interface INodeRenderer : Mosaik.Components.INodeRenderer
    {
    }
}
