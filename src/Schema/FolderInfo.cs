using UID;

namespace Mosaik.Schema
{
    /// <summary>A synced folder (of the computer, a drive ...) shown as a space.</summary>
    public class FolderInfo : ISpaceMetadata
    {
        public UID128 TaskUID { get; set; }
        public string TaskHash { get; set; }
        public UID128 RootFolderUID { get; set; }
        public string DisplayName { get; set; }
        public string FullPath { get; set; }
        public string ExternalLink { get; set; }
        public string Icon { get; set; }
        public string Source { get; set; }
        public FolderType Type { get; set; }
    }
}
