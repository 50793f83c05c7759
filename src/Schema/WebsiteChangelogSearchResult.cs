namespace Mosaik.Schema
{
    /// <summary>The index of the changelog: its files, oldest first; the last one is the latest version.</summary>
    public class WebsiteChangelogSearchResult
    {
        public ChangelogFile[] files { get; set; } = new ChangelogFile[0];

        public class ChangelogFile
        {
            public string name { get; set; }
        }
    }
}
