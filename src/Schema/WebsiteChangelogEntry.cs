using System;

namespace Mosaik.Schema
{
    /// <summary>One release note of the changelog.</summary>
    public class WebsiteChangelogEntry
    {
        public DateTimeOffset? Date { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
    }
}
