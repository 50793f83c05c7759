namespace Mosaik.Schema
{
    /// <summary>Field names of the node types, by node type.</summary>
    public static class Property
    {
        public static class _User
        {
            public const string FullName = "FullName";
        }
    }
}
