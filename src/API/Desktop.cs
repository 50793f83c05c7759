using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    /// <summary>
    /// What the desktop version of the app asks of the workspace: e-mail windows, clipboard, file pickers, plans,
    /// hotkeys and desktop preferences. In the browser (IsDesktop false) the same requests go to the server, which
    /// answers what it can.
    /// </summary>
    public static class Desktop
    {
        public sealed class CurrentPlan
        {
            public bool Active { get; set; }
            public PlanType PlanType { get; set; }
        }

        public sealed class ConnectWorkspaceResponse
        {
            public bool Success { get; set; }
            public string WorkspaceID { get; set; }
            public string ErrorMessage { get; set; }
        }

        public sealed class MoveEmailTarget
        {
            public UID128 UID { get; set; }
            public string DisplayName { get; set; }
        }

        public sealed class MoveEmailTargets
        {
            /// <summary>Folder id (text) → the folder.</summary>
            public Dictionary<string, MoveEmailTarget> TargetMap { get; set; } = new Dictionary<string, MoveEmailTarget>();
        }

        /// <summary>Whether the app runs as the desktop app (set at start).</summary>
        public static bool IsDesktop { get; set; }

        /// <summary>The token the desktop app uses for links the browser engine loads itself (images, blobs); null in the browser.</summary>
        public static string DesktopToken { get; private set; }

        public static void SetDesktopToken(string token) => DesktopToken = string.IsNullOrWhiteSpace(token) ? null : token;

        /// <summary>Asks the workspace for a desktop token for the signed-in user and keeps it.</summary>
        public static async Task<string> GetDesktopToken()
        {
            SetDesktopToken(await REQ.New("desktop", "token").GetAsync<string>());
            return DesktopToken;
        }

        private static REQ D(params object[] parts)
        {
            var all = new object[parts.Length + 1];
            all[0] = "desktop";
            parts.CopyTo(all, 1);
            return REQ.New(all);
        }

        // desktop onboarding: creating and confirming the user's account
        /// <summary>The sign-in page of Google / Microsoft for the desktop app with this token (the page opens it).</summary>
        public static Task<string> StartGoogleOAuth(string desktopToken) => D("account", "oauth", "google").WithParameter("desktopToken", desktopToken ?? "").GetAsync<string>();
        public static Task<string> StartMicrosoftOAuth(string desktopToken) => D("account", "oauth", "microsoft").WithParameter("desktopToken", desktopToken ?? "").GetAsync<string>();
        /// <summary>The university the e-mail address belongs to; empty when none.</summary>
        public static Task<string> GetUniversityNameFromEmail(CreateAccountRequest request) => D("account", "university").WithBody(request).WithoutProgressBar().PostAsync<string>();
        /// <summary>Creates the account and sends a confirmation code by e-mail; false when it can't be made.</summary>
        public static Task<bool> CreateAccountAsync(CreateAccountRequest request, CancellationToken cancellationToken = default)
            => D("account").WithBody(request).WithCancellationToken(cancellationToken).PostAsync<bool>();
        /// <summary>Confirms the account with the code; answers empty text when accepted, else why not.</summary>
        public static Task<string> ConfirmAccountAsync(ConfirmAccountRequest request, CancellationToken cancellationToken = default)
            => D("account", "confirm").WithBody(request).WithCancellationToken(cancellationToken).PostAsync<string>();

        // plans
        public static Task<CurrentPlan> GetCurrentPlan() => D("plan").GetAsync<CurrentPlan>();
        public static Task<PricePlans> GetPricePlans(PriceType type) => D("plan", "prices", type.ToString()).GetAsync<PricePlans>();
        public static Task OpenCheckout(PlanType planType, PriceType priceType, int quantity, string promoCode)
            => D("plan", "checkout").WithParameter("plan", planType.ToString()).WithParameter("price", priceType.ToString()).WithParameter("quantity", quantity).WithParameter("promo", promoCode ?? "").PostAsync();
        public static Task<string> GetReferralUrl() => D("referral-url").GetAsync<string>();

        // app and updates
        public static Task<WebsiteChangelog> GetChangelog() => D("changelog").GetAsync<WebsiteChangelog>();
        public static Task<UpdateInformation> IsUpdateAvailable() => D("update").GetAsync<UpdateInformation>();
        public static Task CheckForUpdates() => D("update", "check").PostAsync();
        public static Task UpdateNow() => D("update", "now").PostAsync();
        public static Task ClearManualUpdateFlag() => D("update", "manual-flag").DeleteAsync();
        public static Task OpenDashboard(string route) => D("open", "dashboard").WithParameter("route", route).PostAsync();
        public static Task OpenOnboarding() => D("open", "onboarding").PostAsync();
        public static Task OpenSearchBoxAsync() => D("open", "search-box").PostAsync();
        public static Task<ConnectWorkspaceResponse> ConnectToWorkspace(string token) => D("workspaces", "connect").WithBody(token).PostAsync<ConnectWorkspaceResponse>();
        public static Task TrackAppConnected(ScheduledTaskType type) => D("apps", "connected", type.ToString()).WithoutProgressBar().PostAsync();
        public static async Task<ScheduledTaskType[]> GetRecommendedApps() => await D("apps", "recommended").GetAsync<ScheduledTaskType[]>() ?? new ScheduledTaskType[0];
        /// <summary>The address of the icon of the files with this extension.</summary>
        public static string GetExtensionImage(string extension) => D("extension-image", extension ?? "").GetURL();

        // preferences
        public static Task<HotKeys> GetHotkeySettings() => D("hotkeys").GetAsync<HotKeys>();
        public static Task<CalendarPreferences> GetCalendarPreferences() => D("preferences", "calendar").GetAsync<CalendarPreferences>();
        public static Task<AppPreferences> GetGeneralPreferences() => D("preferences", "general").GetAsync<AppPreferences>();
        public static Task<FileContentPreferences> GetFileContentSettings() => D("preferences", "file-content").GetAsync<FileContentPreferences>();
        public static Task SetRecentHomeViewPreferences(RecentHomeViewElement[] elements) => D("preferences", "recent-home-view").WithBody(elements).PostAsync();
        public static Task ChangeBoost(ChangeBoost boost) => D("boost").WithBody(boost).WithoutProgressBar().PostAsync();

        // clipboard
        public static Task<ClipboardOptions> GetClipboardOptions() => D("clipboard", "options").GetAsync<ClipboardOptions>();
        public static Task SetClipboardOptions(ClipboardOptions options) => D("clipboard", "options").WithBody(options).PostAsync();
        public static SettingSaver<ClipboardOptions> SettingSaverForClipboardOptions() => new SettingSaver<ClipboardOptions>(GetClipboardOptions, SetClipboardOptions);
        public static Task CopyToClipboard(UID128 nodeUID) => D("clipboard", "copy", nodeUID).PostAsync();
        public static Task CopyImageFromFileToClipboard(UID128 fileUID) => D("clipboard", "copy-image", fileUID).PostAsync();
        public static Task DeleteClipboardEntry(UID128 nodeUID) => D("clipboard", "entries", nodeUID).DeleteAsync();
        public static Task DeleteClipboardItem(UID128 nodeUID) => D("clipboard", "items", nodeUID).DeleteAsync();

        // file pickers (the choice comes back as FileSelected on the socket)
        public static Task OpenFileSelector(FileSelectorType type) => D("select", "file", type.ToString()).PostAsync();
        public static Task OpenFolderSelector(FileSelectorType type) => D("select", "folder", type.ToString()).PostAsync();
        public static async Task<Dictionary<string, string>> GetOutlookDesktopStores() => await D("outlook", "stores").GetAsync<Dictionary<string, string>>() ?? new Dictionary<string, string>();

        // e-mail
        public static Task OpenNewEmailTo(UID128 account = null, UID128 accountTask = default)
            => OpenEmailWindow(D("email", "new").WithParameter("to", account?.ToString() ?? "").WithParameter("task", accountTask));
        public static Task OpenNewEmailTo(UID128 receiver) => OpenNewEmailTo(null, receiver);
        public static Task OpenReplyOrForwardEmail(EmailAction action, UID128 emailUID, string extraParameters = null)
            => OpenEmailWindow(D("email", emailUID, action.ToString()).WithParameter("extra", extraParameters ?? ""), extraParameters);

        /// <summary>
        /// The desktop app opens its mail window itself; in the browser the server answers the draft it made, which the
        /// page's composer (the in-app send-email route) opens, with the extra route parameters.
        /// </summary>
        private static async Task OpenEmailWindow(REQ request, string extraParameters = null)
        {
            if (IsDesktop)
            {
                await request.PostAsync();
                return;
            }
            var draft = await request.PostAsync<DraftEmail>();
            var source = UID128.IsNull(draft.SourceEmail) ? "" : $"&sourceEmail={draft.SourceEmail}";
            Tesserae.Router.Navigate($"{DefaultRoutes.SendEmailInApp}?taskUID={draft.TaskUID}&action={draft.Action}&draftUID={draft.DraftMessageUID}{source}{extraParameters}");
        }
        public static Task OpenForwardAttachment(UID128 fileUID, UID128 accountTask) => D("email", "forward-attachment", fileUID).WithParameter("task", accountTask).PostAsync();
        public static Task OpenEmailDraft(UID128 draftUID) => D("email", "drafts", draftUID, "open").PostAsync();
        public static Task<DraftEmail> GetDraftEmail(UID128 draftUID) => D("email", "drafts", draftUID).GetAsync<DraftEmail>();
        /// <summary>Saves the draft; answers its id.</summary>
        public static Task<UID128> SaveDraft(DraftEmail draft) => D("email", "drafts").WithBody(draft).PostAsync<UID128>();
        public static Task DeleteDraft(UID128 draftUID, UID128 accountTask) => D("email", "drafts", draftUID).WithParameter("task", accountTask).DeleteAsync();
        public static Task SendEmail(UID128 draftUID) => D("email", "drafts", draftUID, "send").PostAsync();
        public static Task CloseEmailWindow() => D("email", "window", "close").PostAsync();
        /// <summary>The e-mail being replied to or forwarded, as a draft's fields.</summary>
        public static Task<DraftEmail> GetPreviousEmail(UID128 emailUID) => D("email", emailUID, "previous").GetAsync<DraftEmail>();
        public static Task<MoveEmailTargets> PossibleMoveEmailTargets(UID128 emailUID) => D("email", emailUID, "move-targets").GetAsync<MoveEmailTargets>();
        public static Task MoveEmail(UID128 emailUID, UID128 folderUID) => D("email", emailUID, "move", folderUID).PostAsync();
        public static Task ArchiveEmail(UID128 emailUID) => D("email", emailUID, "archive").PostAsync();
        public static Task DeleteEmail(UID128 emailUID) => D("email", emailUID).DeleteAsync();
        public static Task MarkReadEmail(UID128 emailUID, bool automatic = false) => D("email", emailUID, "read").WithParameter("automatic", automatic).PostAsync();
        public static Task MarkUnreadEmail(UID128 emailUID) => D("email", emailUID, "read").DeleteAsync();
    }
}
