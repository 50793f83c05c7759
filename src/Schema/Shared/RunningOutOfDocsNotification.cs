namespace Mosaik.Shared
{
    /// <summary>Notification: the workspace nears the number of documents its plan allows.</summary>
    public class RunningOutOfDocsNotification
    {
        public long DocumentCount { get; set; }
        public long DocumentLimit { get; set; }
    }
}
