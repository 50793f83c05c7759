/*
 * Client calls for user accounts, team (group) membership and administration, and two-factor
 * devices, each one REQ to a users or groups route. Reads that answer arrays replace a null answer
 * with an empty array, and the group list reads take a cancellation token that is passed on to the
 * request. Two-factor setup takes three calls in order: AddTwoFactorAuthentication answers the
 * secret key, GetTwoFactorAuthenticationQrCode fetches its image, and
 * ConfirmTwoFactorAuthentication sends a one-time password for that same device name.
 */
using System.Threading;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;
using static H5.Core.dom;

namespace Mosaik.API
{
    /// <summary>Users, teams (access groups) and two-factor sign-in.</summary>
    public static class UserManagement
    {
        public static Task<UID128> AddUser(UserData user) => REQ.New("users", "user").WithBody(user).PostAsync<UID128>();
        public static Task<int> AvailableUserSeats() => REQ.New("users", "seats").GetAsync<int>();

        /// <summary>
        /// The token is attached to the request, so cancelling it abandons the GET; a null answer
        /// becomes an empty array.
        /// </summary>
        public static async Task<GroupNode[]> ListAccessGroupsAsync(CancellationToken cancellationToken = default)
            => await REQ.New("groups").WithCancellationToken(cancellationToken).GetAsync<GroupNode[]>() ?? new GroupNode[0];
        public static async Task<GroupNode[]> GetUserAccessGroupsAsync(UID128 userUID, CancellationToken cancellationToken = default)
            => await REQ.New("groups", "of-user", userUID).WithCancellationToken(cancellationToken).GetAsync<GroupNode[]>() ?? new GroupNode[0];
        /// <summary>
        /// Same as GetUserAccessGroupsAsync but for the groups where the user is an admin.
        /// </summary>
        public static async Task<GroupNode[]> GetAdminAccessGroupsAsync(UID128 userUID, CancellationToken cancellationToken = default)
            => await REQ.New("groups", "admin-of-user", userUID).WithCancellationToken(cancellationToken).GetAsync<GroupNode[]>() ?? new GroupNode[0];
        /// <summary>Which of the groups the user asked to join.</summary>
        public static async Task<UID128[]> GetRequestToJoinAccessGroupsAsync(UID128 userUID, UID128[] groupUIDs)
            => await REQ.New("groups", "join-requests", userUID).WithBody(groupUIDs).PostAsync<UID128[]>() ?? new UID128[0];

        /// <summary>
        /// The body is an anonymous object serialized with Name and Description fields; the answer
        /// is the new group's id.
        /// </summary>
        public static Task<UID128> AddGroupAsync(string name, string description) => REQ.New("groups").WithBody(new { Name = name, Description = description }).PostAsync<UID128>();
        /// <summary>Changes the name (unless null) and description; answers the group's id.</summary>
        public static Task<UID128> EditGroupAsync(UID128 groupUID, string name, string description) => REQ.New("groups", groupUID).WithBody(new { Name = name, Description = description }).PutAsync<UID128>();
        /// <summary>
        /// Teams are groups here, so this deletes the groups entry by its id.
        /// </summary>
        public static Task DeleteTeam(UID128 groupUID) => REQ.New("groups", groupUID).DeleteAsync();
        public static Task<int> GetGroupMemberCountAsync(UID128 groupUID) => REQ.New("groups", groupUID, "members", "count").GetAsync<int>();
        public static async Task<UserResult[]> GetGroupAdminMembersAsync(UID128 groupUID) => await REQ.New("groups", groupUID, "admins").GetAsync<UserResult[]>() ?? new UserResult[0];
        /// <summary>
        /// The photo comes back as a Blob through Blobs.FetchAsync rather than as JSON.
        /// </summary>
        public static Task<Blob> GetGroupPhotoAsync(UID128 groupUID) => Blobs.FetchAsync(REQ.New("groups", groupUID, "photo"));

        /// <summary>
        /// The path names no user, unlike the deny call below, which names the user whose request
        /// is dropped.
        /// </summary>
        public static Task RequestToJoinAccessGroupAsync(UID128 groupUID) => REQ.New("groups", groupUID, "join-requests").PostAsync();
        public static Task DenyRequestAccessForUserFromGroupAsync(UID128 groupUID, UID128 userUID) => REQ.New("groups", groupUID, "join-requests", userUID).DeleteAsync();
        /// <summary>
        /// params lets callers pass one or many users; all go in one POST body.
        /// </summary>
        public static Task AddUsersToGroupAsync(UID128 groupUID, params UID128[] userUIDs) => REQ.New("groups", groupUID, "members").WithBody(userUIDs).PostAsync();
        public static Task RemoveUserFromGroupAsync(UID128 groupUID, UID128 userUID) => REQ.New("groups", groupUID, "members", userUID).DeleteAsync();
        /// <summary>
        /// Admin rights are added by POST and removed by DELETE on the same
        /// groups/{group}/admins/{user} route.
        /// </summary>
        public static Task PromoteToAdmin(UID128 groupUID, UID128 userUID) => REQ.New("groups", groupUID, "admins", userUID).PostAsync();
        public static Task DemoteAdmin(UID128 groupUID, UID128 userUID) => REQ.New("groups", groupUID, "admins", userUID).DeleteAsync();
        /// <summary>Sends a notice to each member of the team.</summary>
        public static Task NotifyGroupAsync(UID128 groupUID, string title, string message) => REQ.New("groups", groupUID, "notify").WithBody(new { Title = title, Message = message }).PostAsync();

        /// <summary>The names of the user's two-factor devices.</summary>
        public static async Task<string[]> GetTwoFactorAuthentication(UID128 userUID) => await REQ.New("users", "user", userUID, "2fa").GetAsync<string[]>() ?? new string[0];
        /// <summary>Starts adding a device; answers its secret key.</summary>
        public static Task<string> AddTwoFactorAuthentication(UID128 userUID, string name) => REQ.New("users", "user", userUID, "2fa", name).PostAsync<string>();
        /// <summary>
        /// The one-time password is the whole request body; this completes the device that
        /// AddTwoFactorAuthentication started under the same name.
        /// </summary>
        public static Task ConfirmTwoFactorAuthentication(UID128 userUID, string name, string oneTimePassword) => REQ.New("users", "user", userUID, "2fa", name, "confirm").WithBody(oneTimePassword).PostAsync();
        public static Task<Blob> GetTwoFactorAuthenticationQrCode(UID128 userUID, string name) => Blobs.FetchAsync(REQ.New("users", "user", userUID, "2fa", name, "qrcode"));
        public static Task DeleteTwoFactorAuthentication(UID128 userUID, string name) => REQ.New("users", "user", userUID, "2fa", name).DeleteAsync();
    }
}
