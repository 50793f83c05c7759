/*
 * Classifies scheduled task types and drives the connect flow for a user's data-connector tasks.
 * The predicates sort types into simple-connect, has-settings and user-data groups, and
 * GetBenefits turns a type into rows of icon and text. ShowConnectAsync resolves a task's type,
 * handles a few types directly, and otherwise picks an action from the task's AuthState: a modal,
 * a direct API connect or run, or TriggerRedirectToToOAuth. That method checks the source limit
 * and shows the Google or Dropbox dialogs, then hands off to StartAuthDefault, which fetches an
 * auth URL and leaves the page for it. TriggerTask starts a sync in the background and reports the
 * outcome; the class keeps no state of its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using H5;
using Mosaik.Schema;
using Tesserae;
using Mosaik.API;
using H5.Core;
using static Tesserae.UI;
using static H5.Core.dom;
using TNT;
using UID;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;

namespace Mosaik.Components
{
    /// <summary>
    /// Fairly macro-type functions for accessing or inspecting user's data connection tasks
    /// </summary>
    public static class UserDataConnectorTaskHelper
    {
        /// <summary>
        /// Tasks can behave differently according to what type of task they are
        /// Some tasks can simply be connected without further configuration,
        /// while others require session authentication.
        /// This method helps determine the difference
        /// </summary>
        /// <param name="type">task type to inspect</param>
        public static bool IsSimpleConnect(ScheduledTaskType type)
        {
            // Only the listed search-provider, browser and chat types return true; every other
            // value, including one added to the enum later, falls to default and returns false.
            // Some of these types are also true in TaskHasSettings. For example, HackerNewsTask is
            // true in both, so ShowConnectAsync skips its simple-connect branch and handles it as
            // a task with settings.
            switch(type)
            {
                case ScheduledTaskType.XKCDTask:
                case ScheduledTaskType.HackerNewsTask:
                case ScheduledTaskType.GoogleSearchProviderTask:
                case ScheduledTaskType.GoogleMapsSearchProviderTask:
                case ScheduledTaskType.BingSearchProviderTask:
                case ScheduledTaskType.BingMapsSearchProviderTask:
                case ScheduledTaskType.HereMapsSearchProviderTask:
                case ScheduledTaskType.YahooSearchProviderTask:
                case ScheduledTaskType.DuckDuckGoSearchProviderTask:
                case ScheduledTaskType.StackOverflowSearchProviderTask:
                case ScheduledTaskType.LinkedInSearchProviderTask:
                case ScheduledTaskType.TwitterSearchProviderTask:
                case ScheduledTaskType.YouTubeSearchProviderTask:
                case ScheduledTaskType.WikipediaSearchProviderTask:
                case ScheduledTaskType.PubMedSearchProviderTask:
                case ScheduledTaskType.MicrosoftAcademicSearchProviderTask:
                case ScheduledTaskType.SemanticScholarSearchProviderTask:
                case ScheduledTaskType.GoogleScholarSearchProviderTask:
                case ScheduledTaskType.arXivSearchProviderTask:
                case ScheduledTaskType.GrepAppSearchProviderTask:
                case ScheduledTaskType.GiphySearchProviderTask:
                case ScheduledTaskType.EmojiSearchProviderTask:
                case ScheduledTaskType.UnsplashSearchProviderTask:
                case ScheduledTaskType.IconfinderSearchProviderTask:
                case ScheduledTaskType.WolframAlphaSearchProviderTask:
                case ScheduledTaskType.EdgeBrowserProviderTask:
                case ScheduledTaskType.EdgeBetaBrowserProviderTask:
                case ScheduledTaskType.EdgeDevBrowserProviderTask:
                case ScheduledTaskType.ChromeBrowserProviderTask:
                case ScheduledTaskType.FirefoxBrowserProviderTask:
                case ScheduledTaskType.SafariBrowserProviderTask:
                case ScheduledTaskType.ChromeBetaBrowserProviderTask:
                case ScheduledTaskType.OperaBrowserProviderTask:
                case ScheduledTaskType.VivaldiBrowserProviderTask:
                case ScheduledTaskType.BraveBrowserProviderTask:
                case ScheduledTaskType.ChatGPTTask:
                case ScheduledTaskType.ChatGPTPlusTask:
                    {
                        return true;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Some task types need their own settings to be configured
        /// before they can be connected.
        /// This method helps determine the difference
        /// </summary>
        /// <param name="taskType">task type to inspect</param>
        public static bool TaskHasSettings(ScheduledTaskType taskType)
        {
            // Types not listed here drop out of the switch and reach the final return false.
            switch(taskType)
            {
                case ScheduledTaskType.RssTask:
                case ScheduledTaskType.RssFolderTask:
                case ScheduledTaskType.WebcamPhotoProviderTask:
                case ScheduledTaskType.WebcamVideoProviderTask:
                case ScheduledTaskType.NotesTask:
                case ScheduledTaskType.ImapTask:
                case ScheduledTaskType.ImapInboxTask:
                case ScheduledTaskType.CalendarReaderTask:
                case ScheduledTaskType.WebcamPhotoProviderTask_GroupEvent:
                case ScheduledTaskType.WebcamVideoProviderTask_GroupEvent:
                case ScheduledTaskType.RunbleTask:
                case ScheduledTaskType.HackerNewsTask:
                    return true;
                case ScheduledTaskType.ChatGPTPlusTask:
                    // The answer for this type depends on the host. Under Electron it is false, so
                    // ChatGPTPlusTask counts as simple-connect with no settings and gets a direct
                    // connect. In a plain browser it is true, so ShowConnectAsync sends it through
                    // the settings switch instead.
                    return FrontEnd.Desktop.ElectronBridge.IsRunningOnElectron() == false;
            }
            return false;
        }

        /// <summary>
        /// Builds one non-wrapping row with an icon and a text block, tagged with the app-benefit
        /// CSS classes. GetBenefits calls it for every row it yields.
        /// </summary>
        static IComponent Benefit(Tesserae.UIcons icon, string text)
        {
            return UI.HStack().Class("app-benefit").AlignItemsCenter().NoWrap().
                Children(
                    UI.Icon(icon).Class("app-benefit-ico"),
                    UI.TextBlock(text).Class("app-benefit-text")
                    );
        }

        /// <summary>
        /// Because this is an iterator, nothing is built until the caller enumerates it, and each
        /// enumeration creates new components. A type with no case, such as RssTask, gives an empty
        /// sequence rather than null.
        /// </summary>
        public static IEnumerable<IComponent> GetBenefits(ScheduledTaskType taskType)
        {
            switch (taskType)
            {
                case ScheduledTaskType.GoogleSearchProviderTask:
                case ScheduledTaskType.GoogleMapsSearchProviderTask:
                case ScheduledTaskType.BingSearchProviderTask:
                case ScheduledTaskType.BingMapsSearchProviderTask:
                case ScheduledTaskType.HereMapsSearchProviderTask:
                case ScheduledTaskType.YahooSearchProviderTask:
                case ScheduledTaskType.DuckDuckGoSearchProviderTask:
                case ScheduledTaskType.StackOverflowSearchProviderTask:
                case ScheduledTaskType.LinkedInSearchProviderTask:
                case ScheduledTaskType.TwitterSearchProviderTask:
                case ScheduledTaskType.YouTubeSearchProviderTask:
                case ScheduledTaskType.WikipediaSearchProviderTask:
                case ScheduledTaskType.PubMedSearchProviderTask:
                case ScheduledTaskType.MicrosoftAcademicSearchProviderTask:
                case ScheduledTaskType.SemanticScholarSearchProviderTask:
                case ScheduledTaskType.GoogleScholarSearchProviderTask:
                case ScheduledTaskType.arXivSearchProviderTask:
                case ScheduledTaskType.GrepAppSearchProviderTask:
                case ScheduledTaskType.WolframAlphaSearchProviderTask:
                    // All of these search providers share the same single row.
                    yield return Benefit(UIcons.Browser, T.t("Search on the site"));
                    break;
                case ScheduledTaskType.ChatGPTTask:
                    yield return Benefit(UIcons.Edit, T.t("Create notes"));
                    break;
                case ScheduledTaskType.ChatGPTPlusTask:
                    yield return Benefit(UIcons.MagicWand, T.t("Magic AI-Answers"));
                    yield return Benefit(UIcons.Bulb, T.t("Personalized AI Assistance"));
                    break;
                case ScheduledTaskType.EmojiSearchProviderTask:
                    yield return Benefit(UIcons.Gallery, T.t("Search emojis"));
                    yield return Benefit(UIcons.Copy, T.t("Copy emojis"));
                    break;
                case ScheduledTaskType.GiphySearchProviderTask:
                case ScheduledTaskType.UnsplashSearchProviderTask:
                case ScheduledTaskType.IconfinderSearchProviderTask:
                    yield return Benefit(UIcons.Gallery, T.t("Search images"));
                    yield return Benefit(UIcons.Copy, T.t("Copy images"));
                    break;
                case ScheduledTaskType.ChromeBrowserProviderTask:
                case ScheduledTaskType.ChromeBetaBrowserProviderTask:
                case ScheduledTaskType.EdgeBrowserProviderTask:
                case ScheduledTaskType.EdgeBetaBrowserProviderTask:
                case ScheduledTaskType.EdgeDevBrowserProviderTask:
                case ScheduledTaskType.FirefoxBrowserProviderTask:
                case ScheduledTaskType.OperaBrowserProviderTask:
                case ScheduledTaskType.SafariBrowserProviderTask:
                case ScheduledTaskType.VivaldiBrowserProviderTask:
                case ScheduledTaskType.BraveBrowserProviderTask:
                    yield return Benefit(UIcons.TimePast, T.t("Search History"));
                    yield return Benefit(UIcons.Star, T.t("Search Bookmarks"));
                    break;
                case ScheduledTaskType.MicrosoftOutlookTask:
                case ScheduledTaskType.GmailTask:
                case ScheduledTaskType.ImapInboxTask:
                case ScheduledTaskType.ImapTask:
                case ScheduledTaskType.YahooImapTask:
                    yield return Benefit(UIcons.Search, T.t("Search & Organize Emails "));
                    yield return Benefit(UIcons.Users, T.t("Explore Contacts"));
                    // The inbox-only IMAP type skips the write row. ImapInboxTask therefore yields
                    // three rows: search, contacts and unified inbox. The other mail types yield
                    // four.
                    if (taskType != ScheduledTaskType.ImapInboxTask)
                        yield return Benefit(UIcons.Pencil, T.t("Write & Answer Emails"));
                    yield return Benefit(UIcons.Inbox, T.t("Get an Unified Inbox"));
                    break;
                case ScheduledTaskType.MicrosoftOutlookCalendarTask:
                case ScheduledTaskType.GoogleCalendarTask:
                    yield return Benefit(UIcons.Calendar, T.t("View Calendars"));
                    yield return Benefit(UIcons.Search, T.t("Search Events"));
                    yield return Benefit(UIcons.Presentation, T.t("Join Meetings"));
                    break;
                case ScheduledTaskType.GoogleTask:
                case ScheduledTaskType.DropboxBusinessTask:
                case ScheduledTaskType.DropboxPersonalTask:
                case ScheduledTaskType.MicrosoftSharePointTask:
                case ScheduledTaskType.MicrosoftOneDriveTask:
                case ScheduledTaskType.BoxTask:
                case ScheduledTaskType.PCloudPersonalTask:
                    yield return Benefit(UIcons.Search, T.t("Search Files"));
                    yield return Benefit(UIcons.Document, T.t("Open Files"));
                    break;
                case ScheduledTaskType.MicrosoftTeamsTask:
                case ScheduledTaskType.SlackTask:
                    yield return Benefit(UIcons.Search, T.t("Search Messages"));
                    yield return Benefit(UIcons.Users, T.t("Search Contacts"));
                    yield return Benefit(UIcons.SearchAlt, T.t("Search Files"));
                    break;
                case ScheduledTaskType.NotionTask:
                    yield return Benefit(UIcons.Search, T.t("Search Pages"));
                    break;
                case ScheduledTaskType.EvernoteTask:
                    yield return Benefit(UIcons.Search, T.t("Search Notes"));
                    yield return Benefit(UIcons.SearchAlt, T.t("Search Files"));
                    break;
                case ScheduledTaskType.SalesforceTask:
                    yield return Benefit(UIcons.Search, T.t("Search Contacts, Companies, Deals, Tasks, Meetings, Files"));
                    yield return Benefit(UIcons.Calendar, T.t("View Meetings"));
                    break;
                case ScheduledTaskType.XKCDTask:
                    yield return Benefit(UIcons.Laugh, T.t("Search Comics"));
                    break;
                case ScheduledTaskType.JiraTask:
                    yield return Benefit(UIcons.Search, T.t("Search Issues"));
                    break;
                case ScheduledTaskType.GitHubTask:
                    yield return Benefit(UIcons.Search, T.t("Search Tasks"));
                    yield return Benefit(UIcons.Search, T.t("Search Issues"));
                    break;
                case ScheduledTaskType.TwitterTask:
                    yield return Benefit(UIcons.Search, T.t("Search your Tweets"));
                    yield return Benefit(UIcons.Following, T.t("Search Followers"));
                    yield return Benefit(UIcons.Heart, T.t("Search Likes"));
                    break;
                case ScheduledTaskType.HackerNewsTask:
                    yield return Benefit(UIcons.World, T.t("See all news"));
                    yield return Benefit(UIcons.Search, T.t("Search Posts"));
                    break;
                case ScheduledTaskType.ConfluenceTask:
                    yield return Benefit(UIcons.Search, T.t("Search Pages"));
                    break;
                case ScheduledTaskType.HubSpotTask:
                    yield return Benefit(UIcons.Search, T.t("Search Leads"));
                    yield return Benefit(UIcons.Search, T.t("Search Opportunities"));
                    yield return Benefit(UIcons.Search, T.t("Search Accounts"));
                    yield return Benefit(UIcons.MenuDots, T.t("and more"));
                    break;
                // Ends the sequence with no rows for any type not listed above.
                default:
                    yield break;
            }
        }

        
        /// <summary>
        /// Content for a Google-style button: an 18×18 logo beside the label, with 16px left
        /// padding, full width and no wrapping. ReplaceWithGoogleSignin puts it inside the OK
        /// button of the Google dialogs.
        /// </summary>
        static IComponent CreateTheDamnGoogleSignInButton()
        {
            var image = UI
                .Image("./assets/img/icons/logos/google.svg")
                .W(18)
                .H(18)
                .Contain();

            return UI.HStack()
                .WS()
                .NoWrap()
                .Children(
                    image
                    , UI
                    .TextBlock(T.t("Sign In with Google"))
                    .NoWrap()
                    .PL(16)
                    );
        }

        /// <summary>
        /// Matches the raw type name as a string, so a name can be checked without parsing it into
        /// ScheduledTaskType. The match is exact and case-sensitive. Any other string, including
        /// null, returns false.
        /// </summary>
        static public bool IsUserDataTask(string taskType)
        {
            switch (taskType)
            {
                case "GoogleDriveTask":
                case "GoogleCalendarTask":
                case "GmailTask":
                case "YahooImapTask":
                case "MicrosoftSharePointTask":
                case "MicrosoftOneDriveTask":
                case "MicrosoftTeamsTask":
                case "MicrosoftOutlookTask":
                case "MicrosoftOutlookCalendarTask":
                case "JiraTask":
                case "ConfluenceTask":
                case "NotionTask":
                case "TwitterTask":
                case "SalesforceTask":
                case "PCloudPersonalTask":
                case "EvernoteTask":
                case "HubSpotTask":
                case "ZenDeskTask":
                case "GitHubTask":
                case "SlackTask":
                case "DropboxBusinessTask":
                case "DropboxPersonalTask":
                case "BoxTask":
                case "ImapTask":
                case "NotesTask":
                case "FtpTask":
                case "XKCDTask":
                case "HackerNewsTask":
                case "GoogleSearchProviderTask":
                case "GoogleMapsSearchProviderTask":
                case "BingSearchProviderTask":
                case "BingMapsSearchProviderTask":
                case "HereMapsSearchProviderTask":
                case "YahooSearchProviderTask":
                case "DuckDuckGoSearchProviderTask":
                case "StackOverflowSearchProviderTask":
                case "LinkedInSearchProviderTask":
                case "TwitterSearchProviderTask":
                case "YouTubeSearchProviderTask":
                case "WikipediaSearchProviderTask":
                case "PubMedSearchProviderTask":
                case "MicrosoftAcademicSearchProviderTask":
                case "SemanticScholarSearchProviderTask":
                case "GoogleScholarSearchProviderTask":
                case "arXivSearchProviderTask":
                case "GrepAppSearchProviderTask":
                case "GiphySearchProviderTask":
                case "EmojiSearchProviderTask":
                case "ChatGPTTask":
                case "UnsplashSearchProviderTask":
                case "IconfinderSearchProviderTask":
                case "WolframAlphaSearchProviderTask":
                case "EdgeBrowserProviderTask":
                case "EdgeBetaBrowserProviderTask":
                case "EdgeDevBrowserProviderTask":
                case "ChromeBrowserProviderTask":
                case "FirefoxBrowserProviderTask":
                case "SafariBrowserProviderTask":
                case "ChromeBetaBrowserProviderTask":
                case "OperaBrowserProviderTask":
                case "VivaldiBrowserProviderTask":
                case "BraveBrowserProviderTask":
                case "OutlookDesktopTask":
                    {
                        return true;
                    }
            }
            return false;
        }
        public static async Task ShowConnectAsync(UserDataConnectorTask task)
        {
            // A null result means the name did not resolve to a known type, and the method then
            // throws before any UI is shown.
            var taskType = UserDataConnectorTask.MaybeGetTaskType(task.TaskTypeName);
            if (!taskType.HasValue)
                throw new ArgumentException("unknown task type", nameof(task));

            // These type-specific cases run before the task's AuthState is looked at. The default
            // case is the only path that uses AuthState.
            switch (taskType.Value)
            {
                case ScheduledTaskType.RunbleTask:
                    throw new NotImplementedException();
                case ScheduledTaskType.MosaikPointTask:
                    throw new NotImplementedException();
                case ScheduledTaskType.ImapTask:
                    {
                        // Closes every open tooltip before the IMAP connect flow opens.
                        Tippy.HideAll();
                        // A fresh ImapTask component is passed in, not this task. The connect flow
                        // therefore starts as a new connection whatever state the card is in.
                        ConnectedApps.TriggerConnectForTaskOfType(new UserDataConnectorTaskComponent(ScheduledTaskType.ImapTask));
                        break;
                    }
                case ScheduledTaskType.OutlookLocalTask:
                    {
                        // PST archives are configured only inside the desktop app. Web users are
                        // sent to the desktop app download instead.
                        if (App.IsDesktopApp)
                        {
                            new ConfigOutlookPSTArchivesModal().Show();                         
                        }
                        else
                        {
                            ConnectedApps.TriggerDesktopAppDownload();
                        }
                        break;
                    }
                case ScheduledTaskType.RssTask:
                    // For an RSS task the feed modal opens every time, whatever its auth state.
                    new ConfigRssFeedModal().Show();
                    break;
                default:
                    // A card not connected yet (a placeholder) starts a new connection, as the
                    // available apps list does.
                    if (task.AuthState == AuthState.Disconnected)
                    {
                        ConnectedApps.TriggerConnectForTaskOfType(new UserDataConnectorTaskComponent(taskType.Value));
                        break;
                    }

                    // A type goes through this branch only if it is simple-connect and has no
                    // settings. Each case returns, so a type that matches never reaches the later
                    // switches. Disconnected was handled above and never gets here. Any state not
                    // listed throws ArgumentOutOfRangeException.
                    if (IsSimpleConnect(taskType.Value) && !TaskHasSettings(taskType.Value))
                        switch (task.AuthState)
                        {
                            case AuthState.Unknown:
                                // For a simple task in the Unknown state, this disconnects it on
                                // the server and records SetDisabled.
                                await API.DataSources.SimpleDisconnect(taskType.Value);
                                // taskType is a nullable here, but it is known to hold a value, so
                                // ToString gives the enum member name.
                                Analytics.Track(Analytics.EventType.SetDisabled, new { taskType = taskType.ToString() });
                                return;
                            case AuthState.NeedsAuthAndInit:
                                // Connect is tracked before the API call, so a failed or empty
                                // connect still leaves a Connect event without a matching
                                // Connected.
                                Analytics.Track(Analytics.EventType.Connect, new { taskType = taskType.ToString() });
                                // The new id is written back onto the caller's task object, and
                                // RunImmediately below uses it. A null id ends the flow without
                                // the Connected event or a sync.
                                task.TaskUID = await API.DataSources.SimpleConnect(taskType.Value);
                                if (task.TaskUID == null)
                                    return;
                                Analytics.Track(Analytics.EventType.Connected, new { taskType = taskType.ToString() });
                                // The desktop connect tracking is sent in the background. It is
                                // skipped in the Setapp build and in the web app.
                                if (App.IsDesktopApp && !App.IsSetapp)
                                    API.Desktop.TrackAppConnected(taskType.Value).FireAndForget();
                                // The first sync is awaited before the UI settings are rebuilt.
                                // The spaces view then reloads in the background without being
                                // awaited.
                                await API.DataSources.RunImmediately(task.TaskUID);
                                await App.RefreshUISettings(forceRebuild: true);
                                Views.SpacesView.LoadDataAsync().FireAndForget();
                                return;
                            case AuthState.HasAuth:
                                // A simple task that already has auth is just synced again, and
                                // this call is awaited.
                                await API.DataSources.RunImmediately(task.TaskUID);
                                return;
                            case AuthState.NeedsAuth:
                            case AuthState.NeedsInit:
                            case AuthState.Disabled:
                                return;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(task.AuthState), task.AuthState, null);
                        }

                    // This branch is for types with settings. Unknown, NeedsAuth and NeedsInit
                    // open the edit modal. NeedsAuthAndInit opens the create modal. HasAuth starts
                    // a sync without awaiting it, unlike the other two branches. Disabled does
                    // nothing.
                    if (TaskHasSettings(taskType.Value)) switch (task.AuthState)
                        {
                            case AuthState.Unknown:
                                AppEditModal.ShowAppSpaceEditorModal(task);
                                return;
                            case AuthState.NeedsAuth:
                                AppEditModal.ShowAppSpaceEditorModal(task);
                                return;
                            case AuthState.NeedsAuthAndInit:
                                AppCreateModal.ShowAppSpaceCreateModal(task);
                                return;
                            case AuthState.NeedsInit:
                                AppEditModal.ShowAppSpaceEditorModal(task);
                                return;
                            case AuthState.HasAuth:
                                API.DataSources.RunImmediately(task.TaskUID).FireAndForget();
                                return;
                            case AuthState.Disabled:
                                return;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(task.AuthState), task.AuthState, null);
                        }

                    // Every remaining type is handled by auth state alone; these are mostly types
                    // that need OAuth.
                    switch (task.AuthState)
                    {
                        case AuthState.Connected:
                        case AuthState.Unknown:
                            AppEditModal.ShowAppSpaceEditorModal(task);
                            break;
                        case AuthState.NeedsAuth:
                        case AuthState.NeedsAuthAndInit:
                        case AuthState.NeedsInit:
                            // The task is reconnected with its own UID and curiosity flag. Because
                            // isReconnect is true, the source-limit check in
                            // TriggerRedirectToToOAuth is skipped.
                            await TriggerRedirectToToOAuth(taskType.Value, task.TaskUID, task.IsCuriosityAuth, true);
                            break;
                        case AuthState.HasAuth:
                            // A task that already has auth syncs right away, and the call is
                            // awaited.
                            await API.DataSources.RunImmediately(task.TaskUID);
                            break;
                        case AuthState.Disabled:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(task.AuthState), task.AuthState, null);
                    }

                    break;
            }
        }

        /// <summary>Starts sign-in for a new connection of the given type (no task yet).</summary>
        public static Task TriggerRedirectToToOAuth(ScheduledTaskType taskType) => TriggerRedirectToToOAuth(taskType, null, true, false);

        /// <summary>
        /// Starts sign-in for a new connection of the given type. requireOfflineAccess (access while the user is away) and
        /// enableHold (keeping the sign-in on hold) are accepted, but the auth URL the server gives decides both, so they
        /// change nothing here.
        /// </summary>
        public static Task TriggerRedirectToToOAuth(ScheduledTaskType taskType, bool requireOfflineAccess, bool enableHold) => TriggerRedirectToToOAuth(taskType);

        /// <summary>
        /// The main sign-in entry point. Everything is wrapped in try, so an exception from a
        /// dialog or an API call is logged, shown as an error toast and tracked as ConnectionError.
        /// It is never rethrown, so callers that await this always see it finish normally.
        /// </summary>
        public static async Task TriggerRedirectToToOAuth(ScheduledTaskType taskType, UID128 taskUID, bool taskIsCuriosityAuth, bool isReconnect)
        {
            try
            {
                // Connect is tracked before the limit check. A blocked attempt therefore records
                // both Connect and BlockedBySourceLimit.
                Analytics.Track(Analytics.EventType.Connect, new { taskType = taskType.ToString() });
                var isAdding = !isReconnect;
                // Only new connections ask the server whether another source is allowed;
                // reconnects skip this call. The one-argument overload passes isReconnect false,
                // so it always runs this check.
                if (isAdding && !await API.DataSources.CanConnectMore())
                {
                    Analytics.Track(Analytics.EventType.BlockedBySourceLimit, new { taskType = taskType.ToString() });
                    // Setapp users get an information toast. Everyone else gets the upgrade modal,
                    // whose task is awaited before returning.
                    if (App.IsSetapp)
                        Toast().Information(T.t("License limit reached."));
                    else
                        await UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.SourceLimit);
                    return;
                }
                // In the desktop app, Gmail first shows a dialog with an animation of the
                // permission checkboxes. Its OK button is restyled as a Google sign-in button.
                // Only Ok starts the Gmail OAuth; Cancel or dismissing the dialog ends the flow
                // quietly. This path calls its own API start rather than StartAuthDefault, so
                // taskUID is not used.
                if (App.IsDesktopApp && taskType == ScheduledTaskType.GmailTask)
                {
                    var okClicked = await UI.Dialog(UI.VStack().W(500).Children(
                        UI.TextBlock(T.t("Don't forget check all boxes when you're asked:")).SemiBold().Wrap().MT(16),
                        UI.Image("./assets/img/animated/gmail-checkbox.gif").WS().H(741).Contain()
                        )).OkCancelAsync(b => ReplaceWithGoogleSignin(b));
                    if (okClicked == Tesserae.Dialog.Response.Ok)
                    {
                        await API.OAuth.StartGmail();
                    }
                }
                else if (App.IsDesktopApp && taskType == ScheduledTaskType.GoogleCalendarTask)
                {
                    // Same dialog pattern as Gmail, with the calendar animation and extra bottom
                    // margins; Ok starts the Google Calendar OAuth.
                    var okClicked = await UI.Dialog(UI.VStack().W(500).Children(
                        UI.TextBlock(T.t("Don't forget check all boxes when you're asked:")).SemiBold().Wrap().MT(16).MB(32),
                        UI.Image("./assets/img/animated/google-calendar-checkbox.gif").WS().H(476).Contain().MB(32)
                    )).OkCancelAsync(b => ReplaceWithGoogleSignin(b));
                    if (okClicked == Tesserae.Dialog.Response.Ok)
                    {
                        await API.OAuth.StartGoogleCalendar();
                    }
                }
                else if (App.IsDesktopApp && taskType == ScheduledTaskType.GoogleTask)
                {
                    // Same dialog pattern again, for the GoogleTask type; Ok starts the Google
                    // Drive OAuth.
                    var okClicked = await UI.Dialog(UI.VStack().W(500).Children(
                        UI.TextBlock(T.t("Don't forget check all boxes when you're asked:")).SemiBold().Wrap().MT(16).MB(32),
                        UI.Image("./assets/img/animated/google-drive-checkbox.gif").WS().H(467).Contain().MB(32)
                    )).OkCancelAsync(b => ReplaceWithGoogleSignin(b));
                    if (okClicked == Tesserae.Dialog.Response.Ok)
                    {
                        await API.OAuth.StartGoogleDrive();
                    }
                }
                else if (taskType == ScheduledTaskType.MicrosoftOutlookCalendarTask)
                {
                    if (App.IsDesktopApp)
                    {
                        await API.OAuth.StartMicrosoftOutlookCalendar();
                    }
                    else
                    {
                        UI.Toast().Information("Only available on the desktop app.");
                    }
                }
                else if (App.IsDesktopApp && (taskType == ScheduledTaskType.DropboxPersonalTask || taskType == ScheduledTaskType.DropboxBusinessTask))
                {
                    // The account-type picker appears only when a new connection is being made
                    // with curiosity auth: a null UID and the flag set. The user's choice replaces
                    // the incoming type, so a DropboxBusinessTask request can end up as a personal
                    // connection. Any other case goes straight to StartAuthDefault with the type
                    // as given.
                    if (UID128.IsNull(taskUID) && taskIsCuriosityAuth)
                    {
                        // md is declared first so that the button handlers can capture it. UI.Var
                        // fills it while the modal is built, and the handlers read it only later,
                        // when they are clicked.
                        Modal md = null;
                        UI.Var(UI.Modal().SetHeader(UI
                                .TextBlock(T.t("Which type of Dropbox account do you have ?")).SemiBold()), out md).Content(UI
                            .HStack()
                            .H(250)
                            .W(400)
                            .JustifyContent(ItemJustify.Center)
                            .AlignItemsCenter()
                            .Children(
                                UI.Button("")
                                    .H(190)
                                    .W(150)
                                    .ReplaceContent(UI.VStack().Children(
                                            UI.Image("./assets/img/icons/folder.svg").Contain()
                                            , UI.TextBlock(T.t("Personal files only")).Bold()
                                        ))
                                    .OnClickSpinWhile(async () =>
                                    {
                                        // The modal is hidden before auth starts. OnClickSpinWhile
                                        // keeps the button spinning while the handler runs.
                                        // Because LightDismiss lets the user close the modal by
                                        // clicking outside it, no auth may start at all.
                                        md.Hide();
                                        // This handler runs after TriggerRedirectToToOAuth has
                                        // already returned, so the try/catch around that method
                                        // does not cover an exception thrown here.
                                        await StartAuthDefault(ScheduledTaskType.DropboxPersonalTask, taskUID, taskIsCuriosityAuth);
                                    }),
                                UI.Button("")
                                    .H(190)
                                    .W(150)
                                    .ReplaceContent(UI.VStack().Children(
                                            UI.Image("./assets/img/icons/folder-team.svg").Contain()
                                            , UI.TextBlock(T.t("Personal files and team drives")).Bold()
                                        ))
                                    .OnClickSpinWhile(async () =>
                                    {
                                        md.Hide();
                                        await StartAuthDefault(ScheduledTaskType.DropboxBusinessTask, taskUID, taskIsCuriosityAuth);
                                    })
                            ))
                            .LightDismiss()
                            .Show();
                    }
                    else
                    {
                        await StartAuthDefault(taskType, taskUID, taskIsCuriosityAuth);
                    }
                }
                else
                {
                    // Every other type and host ends here, including the Google and Dropbox types
                    // when not in the desktop app.
                    await StartAuthDefault(taskType, taskUID, taskIsCuriosityAuth);

                }
            }
            catch (Exception e)
            {
                // Logs the message to the browser console with an empty argument array, then shows
                // it in a toast.
                H5.Core.dom.console.error(e.Message, new object[0]);
                UI.Toast().Error(e.Message);
                Analytics.Track(Analytics.EventType.ConnectionError, new { taskType = taskType.ToString(), error = e.ToString() });
            }
        }

        /// <summary>Gets the auth URL for a new connection of the given type (no task yet) and leaves the app for it.</summary>
        public static Task StartAuthDefault(ScheduledTaskType taskType) => StartAuthDefault(taskType, null, true);

        /// <summary>
        /// Picks an auth URL. A null UID or the curiosity flag fetches the curiosity URL keyed by
        /// the type name. Otherwise the URL is built for the existing task, with the data-sources
        /// settings page as the return path. For example, the one-argument overload passes null and
        /// true, so it always takes the curiosity URL.
        /// </summary>
        public static async Task StartAuthDefault(ScheduledTaskType taskType, UID128 taskUID, bool taskIsCuriosityAuth)
        {
            string authURL = null;
            if (UID128.IsNull(taskUID) || taskIsCuriosityAuth)
            {
                authURL = await API.OAuth.GetCuriosityAuthUrl(taskType.ToString());
            }
            else
            {
                authURL = await API.OAuth.GetAuthUrl(taskUID, "/#/settings/accounts/data-sources");
            }

            
            // A null URL from either call gives an error toast and stops without navigating.
            if (authURL == null)
            {
                UI.Toast().Error(T.t("Authentication for this connector has not been implemented yet."));
                return;
            }

            // Any URL starting with "/" or "#" throws. When this runs inside
            // TriggerRedirectToToOAuth's try, the catch turns it into an error toast and a
            // ConnectionError event. When it runs from the Dropbox buttons or a direct call, the
            // exception reaches the caller.
            if (authURL.StartsWith("/") || authURL.StartsWith("#"))
                throw new InvalidOperationException("Internal auth urls should not be used like this, since window.location.href strips the auth token");
            // Under Electron the URL opens in a new window and the app stays loaded. In a browser
            // the current page navigates away to the URL.
            if (FrontEnd.Desktop.ElectronBridge.IsRunningOnElectron())
            {
                FrontEnd.Desktop.ElectronBridge.OpenNewWindow(authURL);
            }
            else
            {
                window.location.href = authURL;
            }
        }

        /// <summary>
        /// Swaps the button's content for the Google sign-in look and returns the same button, so
        /// it can be used as OkCancelAsync's button customizer. Once the button is mounted, a
        /// tooltip appears under it after 2000 ms and is hidden 10000 ms later, about 12 seconds
        /// after mounting.
        /// </summary>
        static Button ReplaceWithGoogleSignin(Button b)
        {
            b.ReplaceContent(CreateTheDamnGoogleSignInButton());
            DomObserver.WhenMounted(b.Render(), () =>
            {
                window.setTimeout(_ =>
                {
                    Tippy.ShowFor(b, UI.TextBlock(T.t("👋 Click here to continue")).WS().Wrap().SemiBold(),
                        out var hide, TooltipAnimation.None, TooltipPlacement.Bottom, maxWidth: 350);

                    window.setTimeout(__ => hide(), 10000);
                }, 2000);
            });
            return b;
        }
        /// <summary>
        /// Starts a sync and returns at once; the outcome is handled in a continuation that is
        /// fired and forgotten. On success it tracks Connected with the raw type name, shows a
        /// toast and rebuilds the sidebar. A faulted or cancelled sync shows only an error toast.
        /// </summary>
        internal static void TriggerTask(UserDataConnectorTask task)
        {
            API.DataSources.RunImmediately(task.TaskUID).ContinueWith(t =>
            {
                if (!t.IsFaulted && !t.IsCanceled)
                {
                    Analytics.Track(Analytics.EventType.Connected, new { taskType = task.TaskTypeName });

                    // If the name does not resolve to a type, only the desktop connect tracking is
                    // skipped. The success toast and the sidebar rebuild still happen.
                    if (UserDataConnectorTask.MaybeGetTaskType(task.TaskTypeName) is var taskType && taskType is not null)
                        if (App.IsDesktopApp && !App.IsSetapp)
                            API.Desktop.TrackAppConnected(taskType.Value).FireAndForget();

                    UI.Toast().Success(TNT.T.t("Syncing now"));
                    App.Sidebar.Rebuild();
                }
                else
                {
                    UI.Toast().Error(TNT.T.t("Sorry, there was an error syncing"));
                }
            }
            ).FireAndForget();
        }
    }
}
