namespace Mosaik.Schema
{
    /// <summary>The edge type _CollectionOf of the workspace schema: its name.</summary>
    public class _CollectionOf
    {
        public const string Name = "_CollectionOf";
    }
}
