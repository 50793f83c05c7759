using System;
using H5;
using static H5.Core.es5;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.FrontEnd.Helpers
{
    /// <summary>
    /// Helper class for different timezone operations
    /// </summary>
    public static class DateTimeHelpers
    {
        /// <summary>
        /// getTimezoneOffset is minutes to add to local time to reach UTC, so it is positive west
        /// of UTC (UTC-5 gives 300), the opposite sign of a .NET offset.
        /// </summary>
        internal static double TIMEZONE_OFFSET_MINUTES => new Date().getTimezoneOffset();
        internal static string LOCAL_TIMEZONE_IANA_CODE => Script.Write<string>("Intl.DateTimeFormat().resolvedOptions().timeZone");

        /// <summary>
        /// Keeps the wall-clock fields and attaches the negated getTimezoneOffset value as the offset,
        /// matching the .NET sign.
        /// </summary>
        public static DateTimeOffset ToDateTimeOffsetWithLocalTimezone(this DateTime dt) =>
            new DateTimeOffset(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, TimeSpan.FromMinutes(-TIMEZONE_OFFSET_MINUTES));

        /// <summary>
        /// Rebuilds the wall-clock fields without the offset and shifts them by the zone's UTC
        /// offset, so the input offset is ignored.
        /// </summary>
        public static DateTime ToTimeZone(this DateTimeOffset dto, TimeZoneInfoData timeZoneInfoData) =>
            new DateTime(dto.Year, dto.Month, dto.Day, dto.Hour, dto.Minute, dto.Second, dto.Millisecond).Add(timeZoneInfoData.UTCOffset);

        public static DateTime ToTimeZone(this DateTime dto, TimeZoneInfoData timeZoneInfoData) =>
            new DateTime(dto.Year, dto.Month, dto.Day, dto.Hour, dto.Minute, dto.Second, dto.Millisecond).Add(timeZoneInfoData.UTCOffset);

        /// <summary>
        /// Converts a DateTimeOffset to a LocalDateTime using representing the local time to display the time. The parameter will include the timezone info.
        /// </summary>
        public static DateTime ToLocalDateTime(this DateTimeOffset dto) =>
            new DateTime(dto.Year, dto.Month, dto.Day, dto.Hour, dto.Minute, dto.Second, dto.Millisecond).Add(TimeSpan.FromMinutes(-TIMEZONE_OFFSET_MINUTES));

        /// <summary>
        /// Converts a DateTimeOffset to LocalDateTime, maintaining the original DTO's offset in timezone without modification to the time values
        /// </summary>
        public static DateTime ToLocalDateTimeSkipOffset(this DateTimeOffset dto) =>
            new DateTime(dto.Year, dto.Month, dto.Day, dto.Hour, dto.Minute, dto.Second, dto.Millisecond, DateTimeKind.Local);

        internal static Date ToJSDate(this DateTimeOffset dateTime)
        {
            // When the offset already equals the browser's local offset, the fields are used as
            // they are, without a conversion.
            if (dateTime.Offset.TotalMinutes != -TIMEZONE_OFFSET_MINUTES)
            {
                // Convert given time to local time
                DateTimeOffset localdatetime = dateTime.ToOffset(-TimeSpan.FromMinutes(TIMEZONE_OFFSET_MINUTES));
                // JavaScript months are zero-based, so 1 is subtracted (March, 3, becomes 2).
                var date = new Date(localdatetime.Year, localdatetime.Month - 1, localdatetime.Day, localdatetime.Hour, localdatetime.Minute, localdatetime.Second, localdatetime.Millisecond);
                return date;
            }

            // The Date constructor reads these fields as browser local time.
            return new Date(dateTime.Year, dateTime.Month - 1, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        }

        internal static DateTimeOffset ToUTCDateTimeOffset(this Date date)
        {
            // getMonth is zero-based, so 1 is added back. The offset is the negated getTimezoneOffset
            // value, matching the .NET sign.
            var dtOffset = new DateTimeOffset((int)date.getFullYear(), (int)date.getMonth() + 1, (int)date.getDate(), (int)date.getHours(), (int)date.getMinutes(), (int)date.getSeconds(), (int)date.getMilliseconds(), TimeSpan.FromMinutes(-TIMEZONE_OFFSET_MINUTES));
            return dtOffset;
        }
    }
}
