/*
 * Reads and changes calendars and their events on the server; each method is one request, and list
 * methods answer an empty array instead of null when the server answers nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.API
{
    /// <summary>Calendars and their events.</summary>
    public static class Calendar
    {
        public static async Task<CalendarData[]> ListCalendar() => await REQ.New("calendar", "calendars").GetAsync<CalendarData[]>() ?? new CalendarData[0];
        public static Task<CalendarData> GetCalendar(UID128 calendarUID) => REQ.New("calendar", "calendars", calendarUID).GetAsync<CalendarData>();
        /// <summary>
        /// visible is sent as lowercase true or false in the query.
        /// </summary>
        public static Task ChangeVisibility(UID128 calendarUID, bool visible) => REQ.New("calendar", "calendars", calendarUID, "visible").WithParameter("visible", visible).PostAsync();
        /// <summary>The first day of the week the calendar's source uses (a DayOfWeek name), or empty.</summary>
        public static Task<string> GetFirstDayOfWeek(UID128 calendarUID) => REQ.New("calendar", "calendars", calendarUID, "first-day-of-week").GetAsync<string>();

        public static async Task<ReadOnlyArray<UID128>> ListCalendarTaskUIDs() => new ReadOnlyArray<UID128>(await REQ.New("calendar", "tasks").GetAsync<UID128[]>() ?? new UID128[0]);
        public static Task ForceSync() => REQ.New("calendar", "sync").PostAsync();

        /// <summary>
        /// Both bounds go in the query in round-trip format, offset included, so a time at +02:00
        /// keeps its +02:00.
        /// </summary>
        public static async Task<CalendarEventImported[]> ListCalendarEvents(UID128 calendarUID, DateTimeOffset start, DateTimeOffset end)
            => await REQ.New("calendar", "calendars", calendarUID, "events").WithParameter("start", start.ToString("o")).WithParameter("end", end.ToString("o")).GetAsync<CalendarEventImported[]>() ?? new CalendarEventImported[0];

        /// <summary>
        /// The same time window as ListCalendarEvents, but for one contact or organization instead
        /// of one calendar.
        /// </summary>
        public static async Task<CalendarEventImported[]> ListCalendarEventsForContactOrOrganization(UID128 uid, DateTimeOffset start, DateTimeOffset end)
            => await REQ.New("calendar", "events", "for", uid).WithParameter("start", start.ToString("o")).WithParameter("end", end.ToString("o")).GetAsync<CalendarEventImported[]>() ?? new CalendarEventImported[0];

        /// <summary>The user's events happening now or starting soon.</summary>
        public static async Task<CalendarEventImported[]> ListNowEvents() => await REQ.New("calendar", "events", "now").WithoutProgressBar().GetAsync<CalendarEventImported[]>() ?? new CalendarEventImported[0];

        /// <summary>The event; with refresh the server reads it anew from its source first.</summary>
        public static Task<CalendarEventImported> GetEvent(UID128 eventUID, bool refresh = false) => REQ.New("calendar", "events", eventUID).WithParameter("refresh", refresh).GetAsync<CalendarEventImported>();

        /// <summary>
        /// Create posts the data to the events collection; Update puts it to the event's own path.
        /// </summary>
        public static Task Create(CalendarEventUpdateData data) => REQ.New("calendar", "events").WithBody(data).PostAsync();
        public static Task Update(UID128 eventUID, CalendarEventUpdateData data) => REQ.New("calendar", "events", eventUID).WithBody(data).PutAsync();
        /// <summary>
        /// The edit type is sent by its enum name in the edit parameter.
        /// </summary>
        public static Task Delete(UID128 eventUID, CalendarEventRecurrentEventEditType editType) => REQ.New("calendar", "events", eventUID).WithParameter("edit", editType.ToString()).DeleteAsync();
        /// <summary>
        /// Both enums are sent by name in the query string.
        /// </summary>
        public static Task ChangeAttendance(UID128 eventUID, CalendarEventRecurrentEventEditType editType, CalendarEventAttendanceTypes attendance)
            => REQ.New("calendar", "events", eventUID, "attendance").WithParameter("edit", editType.ToString()).WithParameter("attendance", attendance.ToString()).PostAsync();

        /// <summary>The time zones, by their IANA identifier.</summary>
        public static async Task<Dictionary<string, TimeZoneInfoData>> ListTimeZones() => (await REQ.New("calendar", "timezones").GetAsync<TimeZoneInfoData[]>() ?? new TimeZoneInfoData[0]).ToDictionary(tz => tz.IANATimeZoneIdentifier);
    }
}
