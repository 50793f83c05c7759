namespace Mosaik.Schema
{
    /// <summary>The node type _EmailAddress of the workspace schema: its name and the names of its fields and edges.</summary>
    public class _EmailAddress
    {
        public const string Name = "_EmailAddress";
        public const string Email = "Email";
        public const string DisplayName = "DisplayName";
    }
}
