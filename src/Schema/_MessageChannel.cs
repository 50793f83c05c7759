namespace Mosaik.Schema
{
    /// <summary>The node type _MessageChannel of the workspace schema: its name.</summary>
    public class _MessageChannel
    {
        public const string Name = "_MessageChannel";
    }
}
