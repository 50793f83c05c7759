namespace Mosaik.Schema
{
    public static class NodeExtensions
    {
        /// <summary>A field of the node as text; null when it is missing.</summary>
        public static string Get(this Node node, string field) => node?.GetString(field);
    }
}
