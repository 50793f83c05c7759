using UID;

namespace Mosaik.Schema
{
    /// <summary>A team (access group) node as the team screens use it.</summary>
    public class GroupNode
    {
        public UID128 UID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
