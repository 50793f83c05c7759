namespace Mosaik.Shared
{
    /// <summary>Notification: the workspace reached the number of documents its plan allows.</summary>
    public class DocsQuotaReachedNotification
    {
        public long DocumentLimit { get; set; }
    }
}
