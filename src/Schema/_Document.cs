namespace Mosaik.Schema
{
    /// <summary>The node type _Document of the workspace schema: its name and the names of its fields and edges.</summary>
    public class _Document
    {
        public const string Name = "_Document";
        public const string Document = "Document";
    }
}
