using UID;

namespace Mosaik.Schema
{
    /// <summary>A feed the user follows: its address, name, icon and how often it is fetched.</summary>
    public class RssFeedConfig
    {
        public UID128 TaskUID { get; set; }
        public string Url { get; set; }
        public string DisplayName { get; set; }
        public string Icon { get; set; }
        /// <summary>Null for a feed with no stored frequency.</summary>
        public SyncFrequency? SyncFrequency { get; set; }
    }
}
