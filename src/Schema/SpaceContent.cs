using UID;

namespace Mosaik.Schema
{
    /// <summary>One node put in a space: its UID and node type.</summary>
    public class SpaceContent
    {
        public UID128 UID { get; set; }
        public string Type { get; set; }
    }
}
