using System.Collections.Generic;
using UID;

namespace Mosaik.Schema
{
    /// <summary>A calendar of a connected account: its name, colours, source and whether the user may add events.</summary>
    public class CalendarData
    {
        public UID128 UID { get; set; }
        public UID128 TaskUID { get; set; }
        /// <summary>The calendar's id in its source system.</summary>
        public string Identifier { get; set; }
        public string DisplayName { get; set; }
        public string Source { get; set; }
        public string Color { get; set; }
        public string TextColor { get; set; }
        public bool Hidden { get; set; }
        public bool UserCanAdd { get; set; }
        /// <summary>IANA code.</summary>
        public string DefaultTimeZone { get; set; }
        public Dictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();
    }
}
