using UID;

namespace Mosaik.Schema
{
    /// <summary>Asks for the paths between two nodes, at most MaxLevels edges long.</summary>
    public class PathBetweenRequest
    {
        public UID128 From { get; set; }
        public UID128 To { get; set; }
        public int MaxLevels { get; set; }
    }
}
