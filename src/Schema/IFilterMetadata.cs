namespace GraphDB.Schema
{
    /// <summary>The metadata of a search filter node; each kind of filter has its own class.</summary>
    public interface IFilterMetadata
    {
    }
}
