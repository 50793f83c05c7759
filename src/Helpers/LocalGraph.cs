using System.Collections.Generic;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.Helpers
{
    /// <summary>
    /// The nodes the page lists, by UID, each with the row last built to show it, so a component
    /// that has only the node's UID can show it the same way.
    /// </summary>
    public sealed class LocalGraph
    {
        private readonly Dictionary<UID128, (Node Node, IComponent View)> _nodes = new();

        public void Put(Node node, IComponent view)
        {
            if (node == null || UID128.IsNull(node.UID)) return;
            _nodes[node.UID] = (node, view);
        }

        public bool TryGet(UID128 uid, out Node node, out IComponent view)
        {
            if (uid is not null && _nodes.TryGetValue(uid, out var entry))
            {
                node = entry.Node;
                view = entry.View;
                return true;
            }
            node = null;
            view = null;
            return false;
        }
    }
}
