using System;
using UID;

namespace Mosaik.Shared
{
    /// <summary>Notification: new documents were added to a collection since a time.</summary>
    public class SpaceUpdate
    {
        public UID128 CollectionUID { get; set; }
        public int AddedCount { get; set; }
        public DateTimeOffset Since { get; set; }
    }
}
