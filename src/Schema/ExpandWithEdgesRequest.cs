using UID;

namespace Mosaik.Schema
{
    /// <summary>Asks for the neighbors of some nodes and the edges to them, limited to some node and edge types.</summary>
    public class ExpandWithEdgesRequest
    {
        public UID128[] UIDs { get; set; }
        /// <summary>Nodes already shown, so edges among them come back too.</summary>
        public UID128[] VisibleUIDs { get; set; }
        public string[] FilterNodeTypes { get; set; }
        public string[] FilterEdgeTypes { get; set; }
        public int Skip { get; set; }
        /// <summary>At most this many new neighbors; -1 (unset) for all.</summary>
        public int Limit { get; set; } = -1;
    }
}
