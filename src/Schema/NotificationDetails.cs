using System;
using UID;

namespace Mosaik.Schema
{
    /// <summary>A notification for the user: a title and either HTML or a JsonNotification as JSON.</summary>
    public class NotificationDetails
    {
        public UID128 UID { get; set; }
        public string Title { get; set; }
        public string HtmlContent { get; set; }
        public string JsonContent { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}
