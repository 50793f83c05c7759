using UID;

namespace Mosaik.Schema
{
    /// <summary>A search index over a node type's field: its kind, the tag naming it and its language (a Tesserae Language value).</summary>
    public class IndexInfo
    {
        public UID128 UID { get; set; }
        public IndexTypes Type { get; set; }
        public string NodeType { get; set; }
        public string Tag { get; set; }
        public int Language { get; set; }
    }
}
