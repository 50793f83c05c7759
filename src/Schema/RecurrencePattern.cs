using System;
using System.Collections.Generic;

namespace Mosaik.Schema
{
    /// <summary>
    /// How a calendar event repeats: every RepeatInterval days, weeks (on the WeekDays flagged,
    /// indexed by DayOfWeek with Sunday at 0), months or years from Start. A relative monthly or
    /// yearly pattern repeats on the same weekday of the same week (e.g. the second Tuesday).
    /// </summary>
    public class RecurrencePattern
    {
        public RecurrencePatternType PatternType { get; set; }
        public DateTime Start { get; set; }
        public int RepeatInterval { get; set; } = 1;
        public bool[] WeekDays { get; set; }
        public bool Relative { get; set; }
        public DayOfWeek FirstDayOfWeek { get; set; }
        public RecurrenceEndType EndType { get; set; }
        public DateTime End { get; set; }
        public int EndOccurrencesCount { get; set; }

        /// <summary>A copy with its own WeekDays array, for edits that may still be cancelled.</summary>
        public RecurrencePattern Clone()
        {
            var copy = (RecurrencePattern)MemberwiseClone();
            copy.WeekDays = (bool[])WeekDays?.Clone();
            return copy;
        }

        public IEnumerable<DayOfWeek> GetDaysOfWeek()
        {
            if (WeekDays is null) yield break;
            for (int i = 0; i < WeekDays.Length && i < 7; i++)
                if (WeekDays[i]) yield return (DayOfWeek)i;
        }

        /// <summary>Which of its month's weekdays of that name the date is; the fifth counts as the last.</summary>
        public static IndexInMonthOrYear DayOfWeekInMonth(DateTime date)
        {
            var index = (date.Day - 1) / 7;
            return index >= 4 ? IndexInMonthOrYear.Last : (IndexInMonthOrYear)index;
        }
    }
}
