namespace Mosaik.Schema
{
    public class NotificationDetails
    {
    }
}
