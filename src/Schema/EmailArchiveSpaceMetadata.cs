using System;
using UID;

namespace Mosaik.Schema
{
    /// <summary>An imported mail archive (e.g. an Outlook PST file) shown as a space.</summary>
    public class EmailArchiveSpaceMetadata : ISpaceMetadata
    {
        public UID128 TaskUID { get; set; }
        public string TaskHash { get; set; }
        public DateTimeOffset? LastStartTime { get; set; }
        public DateTimeOffset? LastFinishTime { get; set; }
        public UID128 RootFolderUID { get; set; }
        public string DisplayName { get; set; }
        public string FullPath { get; set; }
        public string Source { get; set; }
    }
}
