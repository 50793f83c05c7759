namespace Mosaik.Schema
{
    /// <summary>A result of an outside search provider: title, subtitle, excerpt and an optional preview (video, image or HTML).</summary>
    public class SimpleSearchResult
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Excerpt { get; set; }
        public string Url { get; set; }
        public string PreviewVideo { get; set; }
        public string PreviewImage { get; set; }
        public string PreviewHtml { get; set; }
        public int PreviewHeight { get; set; }
    }
}
