namespace Mosaik.Schema
{
    public class NotificationList
    {
    }
}
