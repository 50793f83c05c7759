namespace Mosaik.Schema
{
    public class CalendarEventImported
    {
    }
}
