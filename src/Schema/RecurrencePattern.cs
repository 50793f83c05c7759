namespace Mosaik.Schema
{
    public class RecurrencePattern
    {
    }
}
