using UID;

namespace Mosaik.Schema
{
    /// <summary>What the server knows of a stored file: its node UID, original name, MIME type, size and whether its text was extracted.</summary>
    public class FileInfo
    {
        public UID128 UID { get; set; }
        public string OriginalName { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }
        public bool Indexed { get; set; }
    }
}
