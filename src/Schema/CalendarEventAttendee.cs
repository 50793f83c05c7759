using UID;

namespace Mosaik.Schema
{
    /// <summary>A person invited to a calendar event; ContactUID is empty for an address with no contact node.</summary>
    public class CalendarEventAttendee
    {
        public UID128 ContactUID { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public AttendeeType? Type { get; set; }
        public AttendeeStatus? State { get; set; }
        public bool IsOrganizer { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum AttendeeType
        {
            Required,
            Optional,
            Resource
        }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum AttendeeStatus
        {
            None,
            Accepted,
            Tentative,
            Rejected
        }
    }
}
