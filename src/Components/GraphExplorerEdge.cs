/*
 * Holds one edge of the explorer graph as plain public fields, and implements ILink2D for the 2D
 * force-graph helper.
 */
using Mosaik.Components;
using Mosaik.Helpers.JS.ForceGraph.Graph2D;

namespace Mosaik.Components
{
    public class GraphExplorerEdge : ILink2D
    {
        public string UID;
        public string TargetUID;
        public string SourceUID;
        public float? Curvature;
        public string EdgeTypeName;
        public bool Hidden = false;
        public bool FadedOut = false;
        public string Color;
    }
}
