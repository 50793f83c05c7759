using UID;

namespace Mosaik.Schema
{
    /// <summary>A highlighted excerpt of a search hit: the text with the matches marked, and the field it came from.</summary>
    public class TextAndUID
    {
        public string Highlight { get; set; }
        public string Source { get; set; }
        public UID128 UID { get; set; }
    }
}
