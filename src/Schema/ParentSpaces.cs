namespace Mosaik.Schema
{
    /// <summary>The spaces a node has been put in.</summary>
    public class ParentSpaces
    {
        public UserDefinedSpaceMetadata[] SpacesMetadata { get; set; } = new UserDefinedSpaceMetadata[0];
    }
}
