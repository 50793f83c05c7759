using UID;

namespace Mosaik.Schema
{
    /// <summary>An edge of a node: its type and the node it leads to.</summary>
    public class NodeEdge
    {
        public string Type { get; set; }
        public UID128 TargetUID { get; set; }
        public string TargetType { get; set; }
    }
}
