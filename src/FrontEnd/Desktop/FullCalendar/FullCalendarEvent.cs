using H5;
using Mosaik.Schema;
using Date = H5.Core.es5.Date;

namespace Mosaik.FrontEnd.Desktop.FullCalendar
{
    /// <summary>One event handed to the FullCalendar script (its event-input object); names match the keys it reads.</summary>
    [ObjectLiteral]
    public class FullCalendarEvent
    {
        public string id { get; set; }
        public string title { get; set; }
        public Date start { get; set; }
        public Date end { get; set; }
        public bool allDay { get; set; }
        public string textColor { get; set; }
        public string backgroundColor { get; set; }
        public string borderColor { get; set; }

        /// <summary>The app's own record of the event, given back on a click.</summary>
        public EventProps extendedProps { get; set; }
    }

    /// <summary>
    /// Carries the app's event record through the calendar script, which copies extendedProps key by key:
    /// the record rides in one key, so the copy still holds the same C# object.
    /// </summary>
    [ObjectLiteral]
    public class EventProps
    {
        public object value { get; set; }

        public static implicit operator EventProps(CalendarEventImported e) => e is null ? null : new EventProps { value = e };
        public static implicit operator CalendarEventImported(EventProps p) => p?.value as CalendarEventImported;
    }
}
