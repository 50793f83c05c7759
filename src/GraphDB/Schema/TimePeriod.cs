/*
 * Lists named time periods, from Today through this or last week, month, quarter, semester and
 * year, plus FromText members and fixed day counts.
 */
namespace GraphDB.Schema
{
    public enum TimePeriod
    {
        ThisWeek,
        ThisMonth,
        ThisQuarter,
        ThisSemester,
        ThisYear,
        LastWeek,
        LastMonth,
        LastQuarter,
        LastSemester,
        LastYear,
        Today,
        Yesterday,
        FromTextBefore,
        FromTextAfter,
        FromTextBetween,
        FromTextOn,
        Last14Days,
        Last30Days,
        Last60Days,
        Last90Days,
    }
}
