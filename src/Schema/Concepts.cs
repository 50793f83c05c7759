namespace Mosaik.Schema
{
    /// <summary>Names of node types the code refers to.</summary>
    public static class Concepts
    {
        public const string _Note = "_Note";
        public const string _Organization = "_Organization";
    }
}
