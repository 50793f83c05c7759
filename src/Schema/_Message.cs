namespace Mosaik.Schema
{
    /// <summary>The node type _Message of the workspace schema: its name and the names of its fields and edges.</summary>
    public class _Message
    {
        public const string Name = "_Message";
        public const string Title = "Title";
        public const string Author = "Author";
        public const string Url = "Url";
        public const string __HasReply = "_HasReply";
        public const string __HasAuthor = "_HasAuthor";
        public const string __HasAttachment = "_HasAttachment";
    }
}
