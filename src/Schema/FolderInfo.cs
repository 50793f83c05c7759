using System;
using UID;

namespace Mosaik.Schema
{
    /// <summary>A synced folder (of the computer, a drive ...) shown as a space.</summary>
    public class FolderInfo : ISpaceMetadata
    {
        public UID128 TaskUID { get; set; }
        public string TaskHash { get; set; }
        public DateTimeOffset? LastStartTime { get; set; }
        public DateTimeOffset? LastFinishTime { get; set; }
        public UID128 RootFolderUID { get; set; }
        public string DisplayName { get; set; }
        public string FullPath { get; set; }
        public string ExternalLink { get; set; }
        public string Icon { get; set; }
        public string Source { get; set; }
        public FolderType Type { get; set; }
        public int FilesCount { get; set; }
        public int IndexableFilesCount { get; set; }
        public double SizeMB { get; set; }
        public UID128 OwnerUID { get; set; }
        public bool IsPublic { get; set; }
        /// <summary>The folder is indexed where it is, not copied.</summary>
        public bool InPlace { get; set; }
        public DateTimeOffset? LastRun { get; set; }
    }
}
