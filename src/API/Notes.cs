/*
 * Creates, updates and deletes the user's notes; a delete is also announced through
 * Nodes.OnNodesDeleted.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using UID;

namespace Mosaik.API
{
    /// <summary>The user's notes.</summary>
    public static class Notes
    {
        /// <summary>Creates an empty note (linked to relatedToUID when given) and answers its id.</summary>
        public static Task<UID128> NewAsync(UID128 relatedToUID = null)
        {
            var req = REQ.New("notes");
            // WithParameter changes req itself, so its return value need not be kept; a null
            // relatedToUID sends no parameter.
            if (!UID128.IsNull(relatedToUID)) req.WithParameter("relatedTo", relatedToUID);
            return req.PostAsync<UID128>();
        }

        /// <summary>
        /// Title, HTML and icon are all sent on every update.
        /// </summary>
        public static Task UpdateAsync(UID128 noteUID, string title, string html, string icon)
            => REQ.New("notes", noteUID).WithBody(new { Title = title, HTML = html, Icon = icon }).PutAsync();

        public static async Task DeleteAsync(UID128 noteUID)
        {
            // The deletion is announced only after the server accepted it.
            await REQ.New("notes", noteUID).DeleteAsync();
            Nodes.OnNodesDeleted(noteUID);
        }
    }
}
