using Mosaik.Schema;

namespace Mosaik.API
{
    /// <summary>The nodes a Query ends at.</summary>
    public sealed class QueryResults
    {
        public Node[] Nodes { get; set; } = new Node[0];
        public int Count { get; set; }
    }
}
