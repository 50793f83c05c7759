namespace Mosaik.Schema
{
    /// <summary>How many pages a file has, and whether a PDF rendering of it exists.</summary>
    public sealed class FilePagesResponse
    {
        public int Pages { get; set; }
        public bool HasPDFRender { get; set; }
    }
}
