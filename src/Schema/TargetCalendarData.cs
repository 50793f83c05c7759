using UID;

namespace Mosaik.Schema
{
    /// <summary>The calendar an event is written to.</summary>
    public class TargetCalendarData
    {
        public UID128 UID { get; set; }
        public UID128 TaskUID { get; set; }
        public string Identifier { get; set; }
    }
}
