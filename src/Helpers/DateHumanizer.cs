/*
 * Renders a time relative to now in words. The sign of the difference gives the direction, past or
 * future, and its size gives the unit. Both DateTime and DateTimeOffset values are brought to UTC
 * first. HumanizeLowRes instead sorts local calendar days into coarse groups.
 */
using System;
using TNT;

namespace Mosaik
{
    /// <summary>Times as people say them: "just now", "5 minutes ago", "in 2 days", "yesterday".</summary>
    public static class DateHumanizer
    {
        public static string Humanize(this DateTimeOffset time) => Humanize(time.UtcDateTime, DateTime.UtcNow);

        public static string Humanize(this DateTime time)
        {
            // Unspecified times are taken as UTC, as the server sends them
            var utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            return Humanize(utc, DateTime.UtcNow);
        }

        private static string Humanize(DateTime utc, DateTime now)
        {
            var diff = now - utc;
            var future = diff < TimeSpan.Zero;
            var span = future ? -diff : diff;

            // Anything under a minute either way gets no number.
            if (span.TotalSeconds < 60) return future ? T.t("in a moment") : T.t("just now");

            // Counts are truncated. 90 minutes gives "1 hour ago" and 30 hours gives "yesterday".
            // 45 days gives "1 month ago", since a month is counted as 30 days and a year as 365.
            string amount;
            if (span.TotalMinutes < 60) amount = Count((int)span.TotalMinutes, "minute");
            else if (span.TotalHours < 24) amount = Count((int)span.TotalHours, "hour");
            else if (span.TotalDays < 2) return future ? T.t("tomorrow") : T.t("yesterday");
            else if (span.TotalDays < 30) amount = Count((int)span.TotalDays, "day");
            else if (span.TotalDays < 365) amount = Count((int)(span.TotalDays / 30), "month");
            else amount = Count((int)(span.TotalDays / 365), "year");

            return future ? T.t("in ") + amount : amount + T.t(" ago");
        }

        /// <summary>A coarse period for grouping: "today", "yesterday", "this week", "this month", "this year" or "older".</summary>
        public static string HumanizeLowRes(this DateTimeOffset time)
        {
            var local = time.ToLocalTime().Date;
            var today = DateTime.Now.Date;
            // Counts whole local calendar days, so 23:59 on the previous day is already
            // "yesterday". Future dates give zero or negative days and count as today.
            var days = (today - local).TotalDays;
            if (days <= 0) return T.t("today");
            if (days < 2) return T.t("yesterday");
            if (days < 7) return T.t("this week");
            if (days < 31) return T.t("this month");
            if (days < 365) return T.t("this year");
            return T.t("older");
        }

        /// <summary>
        /// One is translated as a whole phrase, while plurals translate only the unit word.
        /// </summary>
        private static string Count(int n, string unit) => n == 1 ? T.t("1 " + unit) : n + " " + T.t(unit + "s");
    }
}
