namespace Mosaik.Schema
{
    /// <summary>The node type _Email of the workspace schema: its name and the names of its fields and edges.</summary>
    public class _Email
    {
        public const string Name = "_Email";
        public const string TextContent = "TextContent";
    }
}
