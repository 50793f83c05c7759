using UID;

namespace Mosaik.API
{
    /// <summary>One page of the nodes the user has hidden.</summary>
    public sealed class HiddenNodes
    {
        public UID128[] Hidden { get; set; } = new UID128[0];
        public int Total { get; set; }
    }
}
