namespace Mosaik.Schema
{
    public class ScheduledTask
    {
    }
}
