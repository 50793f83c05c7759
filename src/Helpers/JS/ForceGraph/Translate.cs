namespace Mosaik.Helpers.JS.ForceGraph.Graph2D
{
    /// <summary>How far a dragged node moved since the last drag event (force-graph's onNodeDrag translate).</summary>
    public sealed class Translate
    {
        public double x;
        public double y;
    }
}
