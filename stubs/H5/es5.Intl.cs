// Stand-in for the H5 toolchain's H5.Core.es5.Intl: the formatting options passed to JS as plain objects.
namespace H5.Core
{
    public static partial class es5
    {
        public static partial class Intl
        {
            [ObjectLiteral]
            public partial class DateTimeFormatOptions
            {
                public string localeMatcher, weekday, era, year, month, day, hour, minute, second, timeZoneName, formatMatcher, timeZone;
                public bool? hour12;
            }
        }
    }
}
