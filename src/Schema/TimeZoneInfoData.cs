using System;

namespace Mosaik.Schema
{
    /// <summary>A time zone offered for calendar events: its IANA id, display name and offset from UTC.</summary>
    public class TimeZoneInfoData
    {
        public string IANATimeZoneIdentifier { get; set; }
        public string DisplayName { get; set; }
        public TimeSpan UTCOffset { get; set; }
    }
}
