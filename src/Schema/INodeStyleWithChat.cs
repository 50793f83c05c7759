namespace Mosaik.Schema
{
    /// <summary>A style naming the fields that are handed to the AI chat about a node.</summary>
    public interface INodeStyleWithChat
    {
        string[] ChatFields { get; }
    }
}
