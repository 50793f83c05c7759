using System;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Components
{
    /// <summary>The card header of a node, made from its style: <c>this.Header(node)</c> inside a renderer.</summary>
    public static class NodeStyleHeaderExtensions
    {
        public static Header Header(this INodeStyle style, Node node, IComponent customTitle = null, string href = null, bool showTimestamp = false, Action onClick = null)
            => new Header(style, node, customTitle, href, showTimestamp, onClick);
    }
}
