using UID;

namespace Mosaik.Shared
{
    /// <summary>The comment left when an item is marked obsolete, with what supersedes it (a link or a node).</summary>
    public class ObsoleteComment
    {
        public string ActualComment { get; set; }
        public string SupersededByUrl { get; set; }
        public UID128 SupersededByNode { get; set; }
    }
}
