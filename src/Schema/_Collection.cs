namespace Mosaik.Schema
{
    /// <summary>The node type _Collection of the workspace schema: its name (nameof(_Collection.Name) also names its Name field).</summary>
    public class _Collection
    {
        public const string Name = "_Collection";
    }
}
