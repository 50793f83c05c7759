namespace Mosaik.Schema
{
    /// <summary>The node type _FileEntry of the workspace schema: its name and the names of its fields and edges.</summary>
    public class _FileEntry
    {
        public const string Name = "_FileEntry";
        public const string ContentType = "ContentType";
        public const string Size = "Size";
        public const string Extension = "Extension";
    }
}
