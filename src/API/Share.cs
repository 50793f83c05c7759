using System.Threading.Tasks;
using Mosaik.Helpers;
using UID;

namespace Mosaik.API
{
    /// <summary>Sharing a space or node with other users.</summary>
    public static class Share
    {
        public static Task MakeShared(UID128 uid) => REQ.New("share", uid).PostAsync();
        public static Task MakePrivate(UID128 uid) => REQ.New("share", uid).DeleteAsync();
        public static Task<AccessListResponse> ListAccess(UID128 uid) => REQ.New("share", uid, "access").GetAsync<AccessListResponse>();
        public static Task AddUserAccess(UID128 uid, UID128[] users) => REQ.New("share", uid, "access").WithBody(users).PostAsync();
        public static Task RemoveAccess(UID128 uid, UID128 user) => REQ.New("share", uid, "access", user).DeleteAsync();
        public static Task GrantAdmin(UID128 uid, UID128 user) => REQ.New("share", uid, "admins", user).PostAsync();
        public static Task RemoveAdmin(UID128 uid, UID128 user) => REQ.New("share", uid, "admins", user).DeleteAsync();
        /// <summary>Leaves a shared space; answers empty text when done, else why not (shown to the user).</summary>
        public static Task<string> RemoveOwnAccess(UID128 uid) => REQ.New("share", uid, "access", "me").DeleteAsync<string>();
    }
}
