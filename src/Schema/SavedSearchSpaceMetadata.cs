using System;
using UID;

namespace Mosaik.Schema
{
    /// <summary>A space that shows the results of a saved search; SavedSearchRequest is the SearchRequest as JSON.</summary>
    public class SavedSearchSpaceMetadata : ISpaceMetadata
    {
        public UID128 TaskUID { get; set; }
        public string TaskHash { get; set; }
        public string DisplayName { get; set; }
        public string Icon { get; set; }
        public string FaIcon { get; set; }
        public string Image { get; set; }
        public string SavedSearchRequest { get; set; }
        public bool IsSharedSpace { get; set; }
        public UserAccess Access { get; set; }
        /// <summary>Results newer than the user's last visit.</summary>
        public int NewItemsCount { get; set; }
        public DateTimeOffset? LastSeenDate { get; set; }
        public DateTimeOffset? LastUpdateDate { get; set; }
    }
}
