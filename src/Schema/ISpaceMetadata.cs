using UID;

namespace Mosaik.Schema
{
    /// <summary>What every kind of space in the sidebar has: the id of the task behind it, a hash that changes when it changes, and its name.</summary>
    public interface ISpaceMetadata
    {
        UID128 TaskUID { get; }
        string TaskHash { get; }
        string DisplayName { get; }
    }
}
