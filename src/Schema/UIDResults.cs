using UID;

namespace Mosaik.Schema
{
    /// <summary>The ids of the nodes a graph query found.</summary>
    public sealed class UIDResults
    {
        public UID128[] UIDs { get; set; } = new UID128[0];
    }
}
