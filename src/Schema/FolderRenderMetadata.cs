namespace Mosaik.Schema
{
    /// <summary>How a folder node is pictured, from its "Metadata" field; FolderType is a FolderType name.</summary>
    public class FolderRenderMetadata
    {
        public string FolderType { get; set; }
        public string FolderImageUrl { get; set; }
        public string FolderEmoji { get; set; }
        public string Image { get; set; }
    }
}
