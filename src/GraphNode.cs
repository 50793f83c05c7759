using Mosaik.Schema;
using UID;

namespace Mosaik
{
    /// <summary>
    /// Plain JavaScript object literal. X and Y stay null until a layout assigns positions.
    /// </summary>
    [H5.ObjectLiteral]
    public class GraphNode
    {
        public UID128 ID;
        public string Name;
        public string Type;
        public float? X;
        public float? Y;
        public string Color;
        public string[] EdgeTypes;

        public int EdgesCount;

        /// <summary>
        /// For tracking missing nodes. (i.e. where the edge may "technically" exist but the Node at the end doesn't),
        /// so we need to know it, and go fetch the Node
        /// </summary>
        public int MissingEdgesCount;
        /// <summary>
        /// Content holds the full schema node; the other fields are the display projection used by
        /// the graph view.
        /// </summary>
        public bool Hidden;
        public Node Content;
    }
}
