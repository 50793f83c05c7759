namespace Mosaik.Schema
{
    /// <summary>The node type _Contact of the workspace schema: its name.</summary>
    public class _Contact
    {
        public const string Name = "_Contact";
    }
}
