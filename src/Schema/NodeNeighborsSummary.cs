using System.Collections.Generic;

namespace Mosaik.Schema
{
    /// <summary>How many neighbors some nodes have: per edge type, per neighbor node type.</summary>
    public class NodeNeighborsSummary
    {
        public Dictionary<string, Dictionary<string, int>> EdgeTypes { get; set; } = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>The same counts per neighbor node type, then per edge type.</summary>
        public Dictionary<string, Dictionary<string, int>> Transpose()
        {
            var byNodeType = new Dictionary<string, Dictionary<string, int>>();
            foreach (var (edgeType, perNodeType) in EdgeTypes ?? new Dictionary<string, Dictionary<string, int>>())
            {
                foreach (var (nodeType, count) in perNodeType)
                {
                    if (!byNodeType.TryGetValue(nodeType, out var perEdgeType))
                        byNodeType[nodeType] = perEdgeType = new Dictionary<string, int>();
                    perEdgeType[edgeType] = count;
                }
            }
            return byNodeType;
        }
    }
}
