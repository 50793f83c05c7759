/*
 * Lists the user's notifications, marks them read or deletes them, and posts suggestions to the
 * server.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    /// <summary>The user's notifications, and feedback sent to the workspace's makers.</summary>
    public static class Notifications
    {
        /// <summary>
        /// Sent without the progress bar.
        /// </summary>
        public static Task<NotificationList> ListNotifications() => REQ.New("notifications").WithoutProgressBar().GetAsync<NotificationList>();
        public static Task MarkAsRead(UID128 uid) => REQ.New("notifications", uid, "read").PostAsync();
        /// <summary>
        /// Marks several notifications as read in one POST.
        /// </summary>
        public static Task MarkMultipleAsRead(UID128[] uids) => REQ.New("notifications", "read").WithBody(uids).PostAsync();
        public static Task DeleteNotification(UID128 uid) => REQ.New("notifications", uid).DeleteAsync();
        public static Task SendSuggestion(SuggestionData suggestion) => REQ.New("notifications", "suggestion").WithBody(suggestion).PostAsync();
    }
}
