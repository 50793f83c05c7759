using System.Threading.Tasks;
using Mosaik.Helpers;
using UID;
using static H5.Core.dom;

namespace Mosaik.API
{
    /// <summary>Connecting accounts of other services: the server answers the service's consent page, the page goes there and the service sends the user back.</summary>
    public static class OAuth
    {
        /// <summary>The consent page for the data source task, returning to returnPath.</summary>
        public static Task<string> GetAuthUrl(UID128 taskUID, string returnPath) => REQ.New("oauth", "url", taskUID).WithParameter("returnTo", returnPath).GetAsync<string>();
        /// <summary>The consent page for a task type connected through the workspace maker's own app registration.</summary>
        public static Task<string> GetCuriosityAuthUrl(string taskType) => REQ.New("oauth", "url", "type", taskType).GetAsync<string>();

        private static async Task StartAsync(string service)
        {
            var url = await REQ.New("oauth", "start", service).WithParameter("returnTo", window.location.href).GetAsync<string>();
            if (!string.IsNullOrWhiteSpace(url)) window.location.href = url;
        }

        public static Task StartGmail() => StartAsync("gmail");
        public static Task StartGoogleCalendar() => StartAsync("google-calendar");
        public static Task StartGoogleDrive() => StartAsync("google-drive");
        public static Task StartMicrosoftOutlookCalendar() => StartAsync("outlook-calendar");
    }
}
