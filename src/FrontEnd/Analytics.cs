// Stand-in for the product-analytics (event tracking) service the front end reports to. That outside service
// can't be had here: events are written to the browser console (console.debug) and nothing leaves the page.
using System;
using H5;
using Mosaik.External;
using Newtonsoft.Json;
using static H5.Core.dom;

namespace Mosaik.FrontEnd
{
    /// <summary>
    /// Reports tracking events as debug lines in the browser console, and only once TryActivate has
    /// found consent. Register, TrackNodeType and Track all check the same _active flag, so calls
    /// made before activation or without consent are dropped, not queued. Track serializes its data
    /// to JSON and falls back to ToString when serialization throws.
    /// </summary>
    public static class Analytics
    {
        public enum EventType
        {
            AccountConfirmErrors, AccountCreated, AccountLoginRequested, AddDefaultFolder, AddFolder, BlockedBySourceLimit,
            CLICK_UPDATE, ClickedCalendarEvent_From_HomeView, Connect, ConnectAppClicked, ConnectAppSimpleConnectTriggered,
            Connected, ConnectionError, DBCount, DataConnectionDeleted, DiskSpace, InteractAIDraftReply, ItemsPerSource,
            NewCodeRequested, OnboardingView, RAM, SearchResultClicked, SendEmail, SetDisabled, Subscribed, TaskTiming,
            UpgradeLimitReach, UpgradeModalOpenReached, UpsellPlanSelectionOpened, UpsellPlanSelectionPersonal,
            UpsellPlanSelectionProfessional, UpsellPlanSelectionStudent, UpsellPlanSelectionTeams, UpsellSourceLimitModalShown,
            UserSeenIntro, UserSeenSplit, UserSignupComplete, ViewChatMessage, ViewChatMessageWithNodeContext,
            ViewChatMessageWithSearchContext, ViewChatMessageWithSelectionContext, VoteForApp
        }

        public static bool IsTrial { get; set; }
        public static bool IsDesktopApp { get; set; }
        public static string LicensedTo { get; set; }

        private static bool _active;
        private static string _user;

        /// <summary>Starts tracking once the user has agreed to it (see ConsentHelper).</summary>
        public static void TryActivate()
        {
            // Consent is read only here, so a later change takes effect at the next TryActivate.
            _active = ConsentHelper.HasConsent;
            if (_active) console.debug($"[analytics] active (trial: {IsTrial}, desktop: {IsDesktopApp}, licensed to: {LicensedTo})");
        }

        public static void Register(string name, string email)
        {
            // Stored even while inactive. A blank name keeps just the e-mail; otherwise the e-mail
            // follows the name in angle brackets.
            _user = string.IsNullOrWhiteSpace(name) ? email : $"{name} <{email}>";
            if (_active) console.debug("[analytics] register " + _user);
        }

        internal static void TrackNodeType(string nodeType)
        {
            if (_active) console.debug("[analytics] node type in use: " + nodeType);
        }

        public static void Track(EventType eventType, object data = null)
        {
            if (!_active) return;
            string payload;
            // Null data gives an empty payload.
            try { payload = data is null ? "" : JsonConvert.SerializeObject(data); }
            catch (Exception) { payload = data.ToString(); }
            console.debug($"[analytics] {eventType} {payload}");
        }
    }
}
