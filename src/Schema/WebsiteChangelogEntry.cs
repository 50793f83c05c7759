using System;

namespace Mosaik.Schema
{
    /// <summary>One release note of the changelog.</summary>
    public class WebsiteChangelogEntry
    {
        public DateTimeOffset? Date { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        /// <summary>A label shown beside the title ("New" when empty) and the page that tells more.</summary>
        public string Tag { get; set; }
        public string Link { get; set; }
    }
}
