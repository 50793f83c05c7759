namespace Mosaik.Shared
{
    /// <summary>A comment whose text is a structured record (ObsoleteComment, NotObsoleteComment), as JSON.</summary>
    public class JsonComment
    {
        public object Content { get; set; }

        public static JsonComment FromJson(string json) => new JsonComment { Content = SharedContent.FromJson(json) };

        public string ToJson() => SharedContent.ToJson(Content);
    }
}
