/*
 * The latest notifications; MostRecent starts as an empty array rather than null.
 */
namespace Mosaik.Schema
{
    public class NotificationList
    {
        public NotificationDetails[] MostRecent { get; set; } = new NotificationDetails[0];
    }
}
