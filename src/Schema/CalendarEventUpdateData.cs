namespace Mosaik.Schema
{
    /// <summary>A changed or new calendar event and the calendar it goes to.</summary>
    public class CalendarEventUpdateData
    {
        public CalendarEventImported UpdatedEvent { get; set; }
        public TargetCalendarData TargetCalenderData { get; set; }
    }
}
