using System;
using System.Collections.Generic;
using UID;

namespace Mosaik.Schema
{
    /// <summary>The user's calendar settings: the first day of the week and the default calendar per calendar account.</summary>
    public class CalendarPreferences
    {
        public DayOfWeek FirstDayOfWeek { get; set; } = DayOfWeek.Monday;
        /// <summary>Calendar account (task) UID to the UID of its default calendar.</summary>
        public Dictionary<UID128, UID128> DefaultCalendar { get; set; } = new Dictionary<UID128, UID128>();
    }
}
