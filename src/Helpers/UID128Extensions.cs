using System;
using System.Threading.Tasks;
using Mosaik.Components;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik
{
    /// <summary>Shortcuts on a node's id: load the node, or show its neighbours as links.</summary>
    public static class UID128Extensions
    {
        public static Task<Node> GetNodeAsync(this UID128 uid) => API.Nodes.GetAsync(uid);

        public static NeighborsLinks NeighborsLinks(this UID128 uid, string nodeType, string edgeType = null, Func<IComponent> empty = null, TextSize textSize = TextSize.Medium)
            => UI.NeighborsLinks(uid, nodeType, edgeType, showIfNone: empty, textSize: textSize);
    }
}
