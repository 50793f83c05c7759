/*
 * Turns the five fields of a cron expression into English, either one field alone or a full
 * sentence. The full sentence starts with the time, then adds day-of-month, month and weekday
 * clauses only for fields that are not wildcards. Field handles each comma-separated part with its
 * ranges and steps. Name puts in month or day names where a table is given.
 */
using System;
using System.Linq;

namespace GraphDB.Schema
{
    /// <summary>Readable text of a five-field cron expression, e.g. "0 9 * * 1-5" is "At 09:00, Monday through Friday".</summary>
    public static class CronExpressionDescriptor
    {
        public enum DescriptionTypeEnum { FULL, MINUTES, HOURS, DAYOFMONTH, MONTH, DAYOFWEEK }

        /// <summary>
        /// Index 0 is empty so that months 1 to 12 index directly. An empty or out-of-range entry
        /// leaves the value as written.
        /// </summary>
        private static readonly string[] MonthNames = { "", "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        /// <summary>
        /// Both 0 and 7 map to Sunday, so either way of writing it reads the same.
        /// </summary>
        private static readonly string[] DayNames = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        public static string GetDescription(CronExpression cron, DescriptionTypeEnum type)
        {
            switch (type)
            {
                case DescriptionTypeEnum.MINUTES: return Field(cron.Minutes, "minute", null);
                case DescriptionTypeEnum.HOURS: return Field(cron.Hours, "hour", null);
                case DescriptionTypeEnum.DAYOFMONTH: return Field(cron.Days, "day", null);
                case DescriptionTypeEnum.MONTH: return Field(cron.Months, "month", MonthNames);
                case DescriptionTypeEnum.DAYOFWEEK: return Field(cron.Weekdays, "day of the week", DayNames);
            }

            string time;
            // Two plain numbers give a clock time: minutes "5" and hours "9" give "At 09:05".
            if (IsNumber(cron.Minutes) && IsNumber(cron.Hours))
                time = $"At {int.Parse(cron.Hours):00}:{int.Parse(cron.Minutes):00}";
            else
                time = (IsAny(cron.Minutes) ? "Every minute" : "At " + Field(cron.Minutes, "minute", null))
                     + (IsAny(cron.Hours) ? "" : ", " + (IsNumber(cron.Hours) ? "past hour " + cron.Hours : Field(cron.Hours, "hour", null)));

            var text = time;
            if (!IsAny(cron.Days)) text += ", on " + Field(cron.Days, "day", null) + " of the month";
            if (!IsAny(cron.Months)) text += ", in " + Field(cron.Months, "month", MonthNames);
            if (!IsAny(cron.Weekdays)) text += ", " + Field(cron.Weekdays, "day of the week", DayNames);
            return text;
        }

        /// <summary>
        /// Empty, "*" and "?" all mean any value.
        /// </summary>
        private static bool IsAny(string f) => string.IsNullOrEmpty(f) || f == "*" || f == "?";
        private static bool IsNumber(string f) => int.TryParse(f, out _);

        // One field: "*", "*/n", "a-b", "a,b,c" or a value; names replace numbers where given.
        private static string Field(string f, string unit, string[] names)
        {
            if (IsAny(f)) return "every " + unit;
            if (f.StartsWith("*/")) return $"every {f.Substring(2)} {unit}s";
            var parts = f.Split(',').Select(p =>
            {
                var step = p.Split('/');
                var range = step[0].Split('-');
                // Weekdays "1-5" give "Monday through Friday", and hours "9-17" give "hour 9
                // through hour 17".
                var s = range.Length == 2 ? $"{Name(range[0], unit, names)} through {Name(range[1], unit, names)}" : Name(range[0], unit, names);
                return step.Length == 2 ? $"every {step[1]} {unit}s from {s}" : s;
            }).ToArray();
            // The last part is joined with "and": days "1,15,28" give "day 1, day 15 and day 28".
            return parts.Length == 1 ? parts[0] : string.Join(", ", parts.Take(parts.Length - 1)) + " and " + parts[parts.Length - 1];
        }

        /// <summary>
        /// Without a table the unit is put in front of the value. With a table, a value that has no
        /// usable name is returned bare.
        /// </summary>
        private static string Name(string v, string unit, string[] names)
            => names != null && int.TryParse(v, out var i) && i >= 0 && i < names.Length && names[i].Length > 0 ? names[i] : (names == null ? $"{unit} {v}" : v);
    }
}
