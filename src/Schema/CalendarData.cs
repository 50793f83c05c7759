namespace Mosaik.Schema
{
    public class CalendarData
    {
    }
}
