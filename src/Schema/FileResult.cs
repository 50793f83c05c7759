using UID;

namespace Mosaik.Schema
{
    /// <summary>A file found for the user: its node UID, name and MIME type.</summary>
    public class FileResult
    {
        public UID128 UID { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
    }
}
