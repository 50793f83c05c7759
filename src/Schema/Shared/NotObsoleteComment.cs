using UID;

namespace Mosaik.Shared
{
    /// <summary>The comment left when an item's obsolete mark is removed, with an explanation (a link or a node).</summary>
    public class NotObsoleteComment
    {
        public string ActualComment { get; set; }
        public string ExplanationUrl { get; set; }
        public UID128 ExplanationNode { get; set; }
    }
}
