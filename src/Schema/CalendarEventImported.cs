using System;
using System.Collections.Generic;
using UID;

namespace Mosaik.Schema
{
    /// <summary>
    /// A calendar event as the server holds it (imported from a connected calendar or made here).
    /// Start and end are UTC; the IANA time zones say where they were set.
    /// </summary>
    public class CalendarEventImported
    {
        public UID128 UID { get; set; }
        public UID128 CalendarUID { get; set; }
        public string Name { get; set; }
        public DateTimeOffset StartUtc { get; set; }
        public DateTimeOffset EndUtc { get; set; }
        public string IANAStartTimeZone { get; set; }
        public string IANAEndTimeZone { get; set; }
        public bool IsAllDay { get; set; }
        /// <summary>The event's colour in its calendar; the calendar's metadata maps "BG."/"FG." + ColorId to colours.</summary>
        public string ColorId { get; set; }
        public EventShowAs ShowAs { get; set; }
        public RecurrencePattern Recurrence { get; set; }
        /// <summary>Whether the event repeats (has a recurrence pattern).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsRecurrent => Recurrence != null;
        public CalendarEventAttendee[] Attendees { get; set; } = new CalendarEventAttendee[0];
        public EventLocation[] Locations { get; set; }
        public string Description { get; set; }
        public string DescriptionHTML { get; set; }
        public string ConferenceUrl { get; set; }
        /// <summary>File nodes attached to the event.</summary>
        public UID128[] Attachments { get; set; }
        /// <summary>Extra data of the source system; keys start with the source name.</summary>
        public Dictionary<string, string> Metadata { get; set; }
    }
}
