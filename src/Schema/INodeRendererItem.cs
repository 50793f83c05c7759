using System;
using System.Collections.Generic;
using Tesserae;

namespace Mosaik.Components.NodeRendering
{
    /// <summary>
    /// One piece of a custom node renderer (a field, a label, a tab, a list of neighbors ...):
    /// it draws itself for a node and says which items may wrap or hold it.
    /// </summary>
    public interface INodeRendererItem
    {
        /// <summary>The name the renderer designer shows for this kind of item.</summary>
        string Name { get; }
        INodeRendererItem Clone();
        IComponent Render(Node node, RenderingLocationOption renderingOn = RenderingLocationOption.Tab, Action<INodeRendererItem, IComponent> onCustomise = null);
        bool CanContainChildContent(Type type, RenderingLocationOption renderingOn);
    }
}
