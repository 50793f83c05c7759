using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.API
{
    /// <summary>Who can see a shared space or node: its members and which of them are admins.</summary>
    public sealed class AccessListResponse
    {
        public ReadOnlyArray<Node> Members { get; set; } = new ReadOnlyArray<Node>();
        public ReadOnlyArray<UID128> Admins { get; set; } = new ReadOnlyArray<UID128>();
    }
}
