using System;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    /// <summary>Comments on nodes, and marking nodes as obsolete (a comment of its own kind).</summary>
    public static class Comments
    {
        public static Task<CommentsFeed> GetCommentsFor(UID128 nodeUID, int skip, int count)
            => REQ.New("comments", nodeUID).WithParameter("skip", skip).WithParameter("count", count).GetAsync<CommentsFeed>();

        public static Task<CommentsFeed.CommentDetails> GetComment(UID128 commentUID) => REQ.New("comments", "comment", commentUID).GetAsync<CommentsFeed.CommentDetails>();

        /// <summary>Adds a comment to the node; answers the comment's id.</summary>
        public static Task<UID128> CreateCommentFor(UID128 nodeUID, string text, CommentType type)
            => REQ.New("comments", nodeUID).WithParameter("type", type.ToString()).WithBody(text).PostAsync<UID128>();

        public static Task DeleteComment(UID128 nodeUID, UID128 commentUID) => REQ.New("comments", nodeUID, commentUID).DeleteAsync();
        public static Task MarkAsObsolete(UID128 nodeUID) => REQ.New("comments", nodeUID, "obsolete").PostAsync();
        public static Task UnmarkAsObsolete(UID128 nodeUID) => REQ.New("comments", nodeUID, "obsolete").DeleteAsync();

        /// <summary>Calls onResult with whether the node has comments (false when that can't be read).</summary>
        public static void AreThereCommentsFor(UID128 nodeUID, Action<bool> onResult)
        {
            REQ.New("comments", nodeUID, "any").WithoutProgressBar().GetAsync<bool>().ContinueWith(t => onResult(t.IsCompletedSuccessfully && t.Result));
        }
    }
}
