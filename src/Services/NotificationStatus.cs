namespace Mosaik
{
    /// <summary>Whether the workspace has unseen notifications, as the server's global notification update says.</summary>
    public sealed class NotificationStatus
    {
        public bool Status { get; set; }
    }
}
