/*
 * Calendar display modes; Day is 0, the default value.
 */
namespace Mosaik.Components
{
    public enum CalendarViewMode
    {
        Day,
        Week,
        Month,
        List
    }
}
