namespace Mosaik.Schema
{
    /// <summary>The text of a document field (e.g. an email body or a parsed file), as the server extracted it.</summary>
    public class Document
    {
        public string Value { get; set; }
    }
}
