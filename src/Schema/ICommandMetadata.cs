namespace GraphDB.Schema
{
    /// <summary>The metadata of a command node; each kind of command has its own class.</summary>
    public interface ICommandMetadata
    {
    }
}
