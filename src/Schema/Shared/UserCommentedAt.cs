using UID;

namespace Mosaik.Shared
{
    /// <summary>Notification: someone commented on a node (Target); Comment is the comment's UID.</summary>
    public class UserCommentedAt
    {
        public UID128 Target { get; set; }
        public UID128 Comment { get; set; }
        public CommentType CommentType { get; set; }
    }
}
