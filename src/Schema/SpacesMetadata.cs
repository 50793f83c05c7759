namespace Mosaik.Schema
{
    /// <summary>All spaces of the user, by kind, as the server lists them.</summary>
    public class SpacesMetadata
    {
        public UserDataConnectorTask[] DataConnectorTasks { get; set; }
        public UserDefinedSpaceMetadata[] UserDefinedSpacesTasks { get; set; }
        public SavedSearchSpaceMetadata[] SavedSearchSpaces { get; set; }
        public FolderInfo[] LocalFolderSpacesTasks { get; set; }
        public EmailArchiveSpaceMetadata[] EmailArchiveSpacesTasks { get; set; }
    }
}
