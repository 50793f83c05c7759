namespace Mosaik.Schema
{
    /// <summary>The node type _Blob of the workspace schema: its name.</summary>
    public class _Blob
    {
        public const string Name = "_Blob";
    }
}
