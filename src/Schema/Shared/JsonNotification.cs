namespace Mosaik.Shared
{
    /// <summary>A notification whose content is one of the notification kinds (UserCommentedAt, SpaceUpdate ...), as JSON.</summary>
    public class JsonNotification
    {
        public object Content { get; set; }

        public static JsonNotification FromJson(string json) => new JsonNotification { Content = SharedContent.FromJson(json) };

        public string ToJson() => SharedContent.ToJson(Content);
    }
}
