namespace Curiosity.Metadata.Models
{
    /// <summary>What is known about a company from its web domain (field names as the metadata service writes them).</summary>
    public sealed class Company
    {
        public sealed class LocationInfo
        {
            public string name { get; set; }
            public string geo { get; set; }
            public string street_address { get; set; }
            public string locality { get; set; }
            public string country { get; set; }
        }

        public string name { get; set; }
        public string domain { get; set; }
        public string founded { get; set; }
        public string size_range { get; set; }
        public string industry { get; set; }
        public string linkedin_url { get; set; }
        public string crunchbase_url { get; set; }
        public string facebook_url { get; set; }
        public string twitter_url { get; set; }
        public LocationInfo location { get; set; }
    }
}
