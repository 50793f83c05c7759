namespace Mosaik.Schema
{
    /// <summary>The edge type _HasBlob of the workspace schema: its name.</summary>
    public class _HasBlob
    {
        public const string Name = "_HasBlob";
    }
}
