using UID;

namespace Mosaik.Schema
{
    /// <summary>The nodes found by an expansion and the edges between them.</summary>
    public class ExpandResponseWithEdges
    {
        public UID128[] NodesUIDs { get; set; } = new UID128[0];
        public EdgeInfo[] Edges { get; set; } = new EdgeInfo[0];

        public class EdgeInfo
        {
            public UID128 UID { get; set; }
            public UID128 From { get; set; }
            public UID128 To { get; set; }
            public string EdgeName { get; set; }
        }
    }
}
