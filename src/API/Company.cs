namespace Curiosity.Metadata.Models
{
    /// <summary>What is known about a company from its web domain.</summary>
    public sealed class Company
    {
        public string name { get; set; }
        public string domain { get; set; }
        public string logo { get; set; }
    }
}
