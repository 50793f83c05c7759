namespace Mosaik.Schema
{
    /// <summary>What nodes and edges share: named fields read as text.</summary>
    public abstract class NodeOrEdge
    {
        public abstract string GetString(string field);
        public abstract T UnsafeGetAs<T>(string field);
    }
}
