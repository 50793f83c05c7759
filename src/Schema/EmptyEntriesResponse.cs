namespace Mosaik.Schema
{
    /// <summary>What the search box offers before anything is typed: recent and most used nodes.</summary>
    public class EmptyEntriesResponse
    {
        public Node[] Recent { get; set; } = new Node[0];
        public Node[] MostUsed { get; set; } = new Node[0];
    }
}
