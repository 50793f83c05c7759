namespace Mosaik.Schema
{
    /// <summary>Features the workspace's plan includes.</summary>
    public class FrontEndFeatures
    {
        /// <summary>Text is extracted from file contents (not only from names and metadata).</summary>
        public bool FileContentExtraction { get; set; }
    }
}
