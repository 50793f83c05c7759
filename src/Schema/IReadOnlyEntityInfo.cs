namespace Mosaik.Schema
{
    /// <summary>A kind of entity the text pipelines recognize (a person, a place ...).</summary>
    public interface IReadOnlyEntityInfo
    {
        string Name { get; }
        string Icon { get; }
    }
}
