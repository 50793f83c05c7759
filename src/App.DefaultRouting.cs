/*
 * Registers the app's hash routes and the helpers their handlers share. Define wires each route
 * pattern to a handler that builds a view and shows it, opens a modal, or forwards to another
 * route, and adds a fallback for unmatched hashes. Several handlers run the same sequence on their
 * query parameters: show a toast, show an error dialog, then possibly open a data-source
 * preferences modal. Each step removes the parameters it used from the URL so they are not handled
 * a second time. GetQueryParametersFromHash parses the current hash directly for routes that need
 * the raw query, and TryToastAToastString turns a compact type-plus-message string into a toast
 * while suppressing repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mosaik.Components;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Core;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using Mosaik.Settings;
using Mosaik.Views;
using Tesserae;
using TNT;
using UID;
using H5.Core;
using static Tesserae.UnitSizeExtensions;

namespace Mosaik
{
    public static partial class App
    {
        public static partial class DefaultRouting
        {

            /// <summary>
            /// Holds the last toast string shown so the same string is not toasted again while it
            /// is still set. A timer in TryToastAToastString clears it after five seconds, but only
            /// if no newer toast has replaced it.
            /// </summary>
            static string _lastShownToast;

            /// <summary>
            /// Optional hook: when it is set, TryShowUserDataSourceModal passes the data-source UID
            /// to it and does nothing else. When it is null, the method opens the apps preferences
            /// modal itself.
            /// </summary>
            internal static Action<UID128> RedirectAppsConfirmation { get; set; }


            /// <summary>
            /// Registers every route in turn, then the admin routes, then the not-matched fallback.
            /// Routes are matched only after this runs, so it needs to be called before the first
            /// hash is resolved.
            /// </summary>
            public static void Define()
            {
                // Define the home route
                Router.Register(
                    "#/login",
                    state => LoginView.ViewWithoutAutoRedirect()
                );
                // "#/sign-in" is an alias for "#/login", and both use the login view that does not
                // auto-redirect.
                Router.Register(
                    "#/sign-in",
                    state => LoginView.ViewWithoutAutoRedirect()
                );
                Router.Register("#/",
                state =>
                {
                    // The order matters: the toast and the known-error dialog are shown first,
                    // then a data-source modal takes over the route if one is requested. The home
                    // view is rendered only when no such modal was opened.
                    MaybeShowToast(state);

                    MaybeKnownErrorModal(state);
                    
                    if (TryShowUserDataSourceModal(state))
                        return;

                    ShowHomeView(state);
                });

                Router.Register(
                    "#/desktop/welcome",
                        state =>
                        {
                            // The welcome and search-box routes run without the navigation shell;
                            // the onboarding view reads its inputs from the raw hash query rather
                            // than from the route state.
                            HideNavigation();

                            App.Show(new OnboardingView(GetQueryParametersFromHash()), "Create Account");
                        }
                );

                Router.Register(
                    "#/desktop/search-box",
                        state =>
                        {
                            HideNavigation();

                            // The search box is shown in a transparent, frameless window, so
                            // support chat is turned off for it.
                            SupportChat.Disable = true;

                            App.ShowTransparentFrameless(new SearchBoxComponent(GetQueryParametersFromHash(), true));
                        }
                );

                Router.Register(
                    "#/send-email",
                    state =>
                    {
                        // The composer opens as a modal over whatever is already displayed, and
                        // nothing is rendered behind it. The handler returns false.
                        EmailComposerView.FromState(GetQueryParametersFromHash(), false).ShowAsModal();

                        return false;
                    }
                );

                Router.Register(
                    "#/empty",
                        state =>
                        {
                            // With reload=true, the handler drops the query by setting the hash to
                            // plain "#/empty", which triggers the else branch on the next match.
                            // If the page is still on "#/empty" after ten seconds, it reloads the
                            // page.
                            if (state.TryGetValue("reload", out var reloadString) && bool.Parse(reloadString))
                            {
                                // When called with ?reload=true, we will reload the page if we can't get render the empty view correctly. Workaround for Electron.
                                dom.window.location.href = "#/empty";

                                dom.window.setTimeout(_ =>
                                {
                                    if (dom.window.location.hash.Contains("#/empty"))
                                    {
                                        dom.window.location.reload();
                                    }
                                }, 10000 /* refresh */);
                            }
                            else
                            {
                                // The normal path shows an empty view, tags the body with a CSS
                                // class so styles can react to the empty state, and asks the
                                // desktop bridge to collect garbage.
                                ShowDefault(UI.Empty(), T.t("Curiosity"));

                                dom.document.body.classList.add("empty-app");

                                ElectronBridge.CollectGC();
                            }
                        }
                );

                Router.Register(
                    "#/home",
                    state => ShowHomeView(state)
                );

                // ShowSearchView uses the configured search view factory when there is one and
                // falls back to HomeView otherwise.
                Router.Register(
                    "#/search",
                    state => ShowSearchView(state)
                );

                Router.Register(
                    "#/contacts",
                    state => ShowDefault(new ContactsView(), T.t("Contacts"))
                );

                Router.Register(
                    "#/contacts/organizations",
                    state => ShowDefault(new OrganizationsView(), T.t("Organizations"))
                );

                Router.Register(
                    "#/contacts/people",
                    state => ShowDefault(new PeopleView(), T.t("People"))
                );


                Router.Register(
                    "#/graph",
                    async state
                        =>
                    {
                        UID128[] uids;
                        // "uids" is a ';'-separated list, and entries that fail LooksValid are
                        // dropped without error. For example, "abc;<valid uid>" yields a single
                        // UID. A missing or empty parameter opens the explorer with an empty
                        // array.
                        if (state.TryGetValue("uids", out var uidsStr) && !string.IsNullOrEmpty(uidsStr))
                        {
                            uids = uidsStr.Split(';')
                                .Where(uid => UID128.LooksValid(uid))
                                .Select(uid => new UID128(uid))
                                .ToArray();
                        }
                        else
                        {
                            uids = Array.Empty<UID128>();
                        }

                        await GraphExplorerView.ViewAsync(uids);
                    }
                );

                Router.Register(
                    "#/admin/settings/about",
                    state => ShowDefault(new AboutView(), T.t("About"))
                );


                Router.Register(
                    "#/workspaces/connect-app",
                    state => ShowDefault(new ConnectToWorkspaceView(state), T.t("Connect to Workspace"))
                );

                // The ":uid" segment is parsed into a UID128, and the resolver decides which view
                // fits that node.
                Router.Register(
                    "#/node/:uid",
                    state => NodeResolver.ResolveAsync(UID128FromParameters(state), state)
                );
                // This route takes three path segments: the type string is passed through
                // unchanged, and both uid and queryuid are parsed into UID128 values.
                Router.Register(
                    "#/redirect/:type/:uid/:queryuid",
                    state => Redirecter.RecordAndRedirect(state["type"], UID128FromParameters(state), UID128FromParameters(state, "queryuid"))
                );

                Router.Register(
                    "#/clipboard",
                    state => ShowDefault(new ClipboardView(state), T.t("Clipboard"))
                );

                Router.Register(
                    "#/file/:uid",
                    state =>
                    {
                        // Rewrites the current location to the internal "_FileEntry" route, then
                        // forces the router to match again so that route's handler runs without
                        // waiting for another hash change.
                        Router.Replace($"#/_FileEntry/{UID128FromParameters(state)}");
                        Router.ForceMatchCurrent();
                    }
                );

                Router.Register(
                    "#/users",
                    state => ShowDefault(new UsersHub(), T.t("Users"))
                );

                // Both "#/users" and "#/admin/users" show the same UsersHub.
                Router.Register(
                    "#/admin/users",
                    state => ShowDefault(new UsersHub(), T.t("Users"))
                );

                Router.Register(
                    "#/teams",
                    state
                        =>
                    {
                        // A team is preselected only when "teamuid" is present and non-empty;
                        // otherwise teamuid is null. Access checks are overridden for this route.
                        ShowDefault(
                            new TeamsHub(
                                createTeam: false,
                                teamuid: state.TryGetValue("teamuid", out var t) && !string.IsNullOrEmpty(t) ? new UID128(t) : null,
                                overrideAccess: true
                            ),
                            T.t("Teams")
                        );
                    }
                );
                // "#/team/X" redirects to "#/teams?teamuid=X", so a single handler renders both
                // forms.
                Router.Register(
                    "#/team/:uid",
                    state => Router.Navigate(DefaultRoutes.WithQueryParams("#/teams", new Dictionary<string, string>() { ["teamuid"] = state["uid"] }))
                );

                Router.Register(
                    "#/abbreviations",
                    state => ShowDefault(new AbbreviationsHub(null), T.t("Abbreviations & Acronyms"))
                );

                // Browsing resolves the root folder as if it were a node route.
                Router.Register(
                    "#/browse",
                    state => NodeResolver.ResolveAsync(FolderSelector.RootFolder, state)
                );

                Router.Register(
                    "#/calendar",
                    state => ShowDefault(new CalendarsView(state), "Calendar")
                );

                Router.Register(
                    "#/notes",
                    state => ShowDefault(new NotesView(), "Notes")
                );
                // Starts a new note with a null argument instead of rendering a list view.
                Router.Register(
                    "#/notes/new",
                    state => _NoteRenderer.NewNote(null)
                );

                Router.Register(
                    "#/inboxes",
                    state => ShowDefault(new InboxesView(), "Inboxes")
                );

                Router.Register(
                    "#/spaces",
                    state => ShowDefault(new SpacesView(false), T.t("Spaces"))
                );

                Router.Register(
                    "#/spaces/apps",
                    state => ShowDefault(new SpacesView(true), T.t("Apps"))
                );

                Router.Register(
                    "#/spaces/feeds",
                    state => ShowDefault(new FeedsView(), T.t("Feeds"))
                );

                Router.Register(
                    "#/chat-ai",
                    state => ShowDefault(new ChatAIView(state, false), "AI Chat")
                );

                Router.Register(
                    "#/spaces/connect-apps",
                    state => 
                    {
                        // This route and "#/spaces/configure-apps" run the same toast, error and
                        // data-source sequence as "#/". The only difference is the preferences
                        // mode they pass.
                        MaybeShowToast(state);

                        MaybeKnownErrorModal(state);

                        if (TryShowUserDataSourceModal(state))
                            return;

                        // limitReached is true only when "limit-reached" parses as the boolean
                        // true; a missing or malformed value counts as false. For example,
                        // "limit-reached=yes" gives false.
                        new AppsPreferences(
                            mode: AppsPreferences.Mode.ConnectApps,
                            trigger: state.TryGetValue("trigger", out var trigger) ? trigger : null,
                            limitReached: state.TryGetValue("limit-reached", out var limitReachedSTr) && bool.TryParse(limitReachedSTr, out var limitReached) && limitReached
                        ).Show();

                        // The preferences modal opens over the spaces list, which is rendered only
                        // if no view is currently shown.
                        ShowDefaultIfEmpty(new SpacesView(false), T.t("Spaces"));
                    }
                );

                Router.Register(
                    "#/spaces/configure-apps",
                    state =>
                    {
                        MaybeShowToast(state);

                        MaybeKnownErrorModal(state);

                        if (TryShowUserDataSourceModal(state))
                            return;

                        new AppsPreferences(
                            mode: AppsPreferences.Mode.ConfigureApps,
                            trigger: state.TryGetValue("trigger", out var trigger) ? trigger : null,
                            limitReached: state.TryGetValue("limit-reached", out var limitReachedSTr) && bool.TryParse(limitReachedSTr, out var limitReached) && limitReached
                        ).Show();

                        ShowDefaultIfEmpty(new SpacesView(false), T.t("Spaces"));
                    }
                );

                Router.Register(
                    "#/spaces/app",
                    state =>
                    {
                        MaybeShowToast(state);

                        // "uid" is required and cast straight to UID128. "folder" is optional and
                        // becomes a null target when it is absent.
                        ShowDefault(SpaceView.OpenApp(
                            uid: (UID128)state["uid"],
                            folderTarget: state.TryGetValue("folder", out var folder) ? (UID128)folder : null
                        ), T.t("App"));
                    }
                );

                Router.Register(
                    "#/spaces/space",
                    state =>
                    {
                        ShowDefault(SpaceView.OpenSpace(
                            uid: (UID128)state["uid"],
                            rootFolder: state.TryGetValue("rootFolder", out var rootFolder) ? (UID128)rootFolder : null,
                            folderTarget: state.TryGetValue("folder", out var folder) ? (UID128)folder : null
                        ), T.t("Space"));
                    }
                );

                Router.Register(
                    "#/spaces/new",
                    state =>
                    {
                        // The name defaults to a translated placeholder when the query has none.
                        var name = state.TryGetValue("name", out var name_value) ? name_value : T.t("My awesome space");
                        // UIDs are '|' separated and empty entries are skipped. The created space
                        // gets them, and the app goes to it.
                        var uidsToAdd = state.TryGetValue("uids", out var uids_value) ? uids_value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(v => new UID128(v)).ToArray() : null;
                        // The spaces list is shown first so the new-space modal opens on top of
                        // it.
                        ShowDefault(new SpacesView(false), T.t("Spaces"));

                        SpaceEditorModal.NewSpaceModal(async meta =>
                        {
                            // UIDs are added one at a time, each awaited in order. Navigation to
                            // the new space happens only after all of them have been added.
                            foreach (var uid in uidsToAdd ?? new UID128[0]) await API.Spaces.AddToCollection(meta.TaskUID, uid);
                            Router.Navigate(DefaultRoutes.Spaces.ForUserSpace(meta.TaskUID));
                        }, null, false, name, false);
                    }
                );

                Router.Register(
                    "#/spaces/saved-search",
                    state =>
                    {
                        // Saved-search spaces take only the required "uid" parameter.
                        ShowDefault(SpaceView.OpenSavedSearchSpace(uid: (UID128)state["uid"]), T.t("Space"));
                    }
                );

                Router.Register(
                    "#/spaces/folder",
                    state =>
                    {
                        ShowDefault(SpaceView.OpenLocalFolderSpace(uid: (UID128)state["uid"],
                            folderTarget: state.TryGetValue("folder", out var folder) ? (UID128)folder : null
                        ), T.t("Space"));
                    }
                );

                Router.Register(
                    "#/spaces/email-archive",
                    state =>
                    {
                        // Archive spaces require both "uid" and "root"; "folder" is optional.
                        ShowDefault(
                            SpaceView.OpenEmailArchiveSpace(
                                uid: (UID128)state["uid"], 
                                root: (UID128)state["root"], 
                                folderTarget: state.TryGetValue("folder", out var folder) ? (UID128)folder : null
                        ), T.t("Outlook Archive"));
                    }
                );

                // Admin routes are registered after the routes above.
                FrontEnd.Admin.AdminBridge.RegisterAdminRoutes();

                // Define the not matched route
                Router.OnNotMatched(
                    _ => {
                        // An unmatched hash that carries a login token marker is handed to the
                        // token check, which runs in the background. Any other unmatched hash
                        // shows the not-found view.
                        if (LoginView.HasTokenMarker())
                        {
                            LoginView.CheckForTokenOnURLAsync(async () => {}, null).FireAndForget();
                        }
                        else
                        {
                            NotFound.View();
                        }
                    }
                );
            }

            /// <summary>
            /// Reads a path or query parameter and parses it into a UID128. The default name is
            /// "uid", as filled in by ":uid" route segments.
            /// </summary>
            public static UID128 UID128FromParameters(Parameters state, string name = "uid") => new UID128(state[name]);

            private static void ShowHomeView(Parameters state)
            {
                IComponent homeView;

                // Settings.HomeView, when set, is a factory that replaces the built-in HomeView
                // and receives the same route state.
                if (Settings.HomeView != null)
                {
                    homeView = Settings.HomeView(state);
                }
                else
                {                     
                    homeView = new HomeView(state);
                }

                ShowDefault(homeView, T.t("Home"));
            }

            private static void ShowSearchView(Parameters state)
            {
                IComponent homeView;

                if (Settings.SearchView != null)
                {
                    homeView = Settings.SearchView(state);
                }
                else
                {                     
                    homeView = new HomeView(state);
                }

                ShowDefault(homeView, T.t("Search"));
            }

            private static bool TryShowUserDataSourceModal(Parameters state)
            {
                // Acts only when "userdatasourceuid" is present and looks like a UID. A true
                // result tells the calling route to stop, so the home view or preferences it would
                // have shown are skipped.
                if (state.TryGetValue("userdatasourceuid", out string? uid) && UID128.LooksValid(uid))
                {
                    if (RedirectAppsConfirmation != null)
                    {
                        RedirectAppsConfirmation(new UID128(uid));
                    }
                    else
                    {
                        var u = new UID128(uid);
                        // Opens the preferences in configure mode for that data source. Closing it
                        // navigates back to "#/".
                        var prefs = new AppsPreferences(AppsPreferences.Mode.ConfigureApps, u);
                        prefs.OnClose(() => Router.Navigate("#/", true));
                        prefs.Show();

                        // The parameter is removed so that re-matching the route does not reopen
                        // the modal. The reload flag is set so the query change does not reload
                        // the page.
                        Router.ReplaceQueryParameters(p => p.Remove("userdatasourceuid"));

                        App.IgnoreReloadOnCurrentPage = true;
                    }


                    return true;
                }

                return false;
            }

            private static void MaybeKnownErrorModal(Parameters state)
            {
                // "knwnerr" names the error kind, and "msg" is optional extra detail. Both are
                // removed from the query after handling, even when the kind is not recognized.
                if (state.TryGetValue("knwnerr", out var type))
                {
                    string? msg = default;
                    state.TryGetValue("msg", out msg);
                    // The two account-kind errors offer to restart authorization with the other
                    // account kind. Cancel simply closes the dialog.
                    if (type == "NotDropboxBusinessAccount")
                    {
                        UI.Dialog(
                            UI.TextBlock("The connected account is a Dropbox Business account. Dropbox supports different interfaces for personal and business accounts.")
                            .Wrap().MaxWidth(px(500)),
                            UI.TextBlock("Retry as Dropbox for Business?").Primary().SemiBold(),
                            canBeClosed: true
                        )
                        .OkCancel(
                            ok: () =>
                            {
                                UserDataConnectorTaskHelper.StartAuthDefault(ScheduledTaskType.DropboxBusinessTask).FireAndForget();
                            },
                            cancel: null,
                            convertOkBtn: b => b.Primary().SetText("Try Dropbox Business"),
                            convertCancelBtn: b => b.SetText("Don't connect now")
                       );
                    }
                    else if (type == "NotDropboxPersonalAccount")
                    {
                        UI.Dialog(
                            UI.TextBlock("The connected account is a personal Dropbox account. Dropbox supports different interfaces for personal and business accounts.")
                            .Wrap().MaxWidth(px(500)),
                            UI.TextBlock("Retry as Dropbox for Personal?").Primary().SemiBold(),
                            canBeClosed: true
                        )
                        .OkCancel(
                            ok: () =>
                            {
                                UserDataConnectorTaskHelper.StartAuthDefault(ScheduledTaskType.DropboxPersonalTask).FireAndForget();
                            },
                            cancel: null,
                            convertOkBtn: b => b.Primary().SetText("Try Dropbox Personal"),
                            convertCancelBtn: b => b.SetText("Don't connect now")
                       );
                    }
                    else if (type == "UserCanceledFlow")
                    {
                        // For UserCanceledFlow, msg is either a space UID or a task type name. A
                        // UID is mapped to a task type through the space's display name. If that
                        // space is unknown or its name maps to no type, no dialog is shown.
                        if (UID128.LooksValid(msg) && UID128.IsValid(msg))
                        {
                            if (SpacesView.Spaces.TryGetValue(new UID128(msg), out var space) &&
                                UserDataConnectorTask.MaybeGetTaskType(space.DisplayName) is {} type2)
                            {
                                ShowUserCanceledForTypeDialog(type2);
                            }
                        }
                        else
                        {
                            // Each listed name maps to the ScheduledTaskType of the same name. Any
                            // other msg, including null, falls to the generic dialog, which shows
                            // msg as its text.
                            switch (msg)
                            {
                                case "DropboxBusinessTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.DropboxBusinessTask); break;
                                case "DropboxPersonalTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.DropboxPersonalTask); break;
                                case "GmailTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.GmailTask); break;
                                case "GoogleCalendarTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.GoogleCalendarTask); break;
                                case "GoogleDriveTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.GoogleDriveTask); break;
                                case "GitHubTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.GitHubTask); break;
                                case "ConfluenceTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.ConfluenceTask); break;
                                case "JiraTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.JiraTask); break;
                                case "SlackTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.SlackTask); break;
                                case "MicrosoftOutlookTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.MicrosoftOutlookTask); break;
                                case "MicrosoftOutlookCalendarTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.MicrosoftOutlookCalendarTask); break;
                                case "MicrosoftOneDriveTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.MicrosoftOneDriveTask); break;
                                case "MicrosoftSharePointTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.MicrosoftSharePointTask); break;
                                case "MicrosoftTeamsTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.MicrosoftTeamsTask); break;
                                case "NotionTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.NotionTask); break;
                                case "TwitterTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.TwitterTask); break;
                                case "SalesforceTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.SalesforceTask); break;
                                case "PCloudPersonalTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.PCloudPersonalTask); break;
                                case "EvernoteTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.EvernoteTask); break;
                                case "HubSpotTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.HubSpotTask); break;
                                case "YahooImapTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.YahooImapTask); break;
                                case "BoxTask": ShowUserCanceledForTypeDialog(ScheduledTaskType.BoxTask); break;
                                default:
                                    UI.Dialog(
                                        UI.TextBlock(msg),
                                        UI.TextBlock("There was an error in the authorization process").SemiBold()
                                    ).Ok(
                                        () => { },
                                        btnOk => btnOk
                                    );
                                    break;
                            }
                        }
                    }

                    // The keys are removed from the current URL so the dialog does not reappear
                    // when the route is matched again.
                    Router.ReplaceQueryParameters(p => p.Remove("knwnerr").Remove("msg"));
                }
            }

            /// <summary>
            /// Shows a reassurance line with the cancellation notice. "Authorize again" restarts
            /// the OAuth redirect for the given task type, requiring offline access and with hold
            /// disabled, and runs it in the background.
            /// </summary>
            private static void ShowUserCanceledForTypeDialog(ScheduledTaskType taskType)
            => UI.Dialog(
                    UI.VStack().Children(
                        UI.HStack()
                        .AlignItemsCenter()
                        .PB(24)
                        .PL(4)
                        .WS()
                        .Children(
                            UI.Image("./assets/img/icons/green-shield.svg").H(24).Contain(),
                            UI.TextBlock("Everything you connect to Curiosity is kept safe on your computer.").Wrap().PL(12).SemiBold()
                        )
                    ),
                    UI.TextBlock("The authorization process was canceled").Primary().SemiBold()
                ).OkCancel(
                    ok: () =>
                    {
                        UserDataConnectorTaskHelper.TriggerRedirectToToOAuth(taskType, requireOfflineAccess: true, enableHold: false).FireAndForget();
                    },
                    cancel: null, // do nothing
                    convertOkBtn: b => b.Primary().SetText("Authorize again"),
                    convertCancelBtn: b => b.SetText("Not now")
               );

            /// <summary>
            /// Parses the query part of the current location hash into Parameters, without using
            /// the router's state.
            /// </summary>
            public static Parameters GetQueryParametersFromHash()
            {
                var queryParams = new Dictionary<string, string>();

                var uri = dom.window.location.hash ?? "";
                // The leading '#' is stripped, leaving for example "/x?a=1".
                uri = uri.TrimStart('#');

                // remove #/login/withtoken/ and everything after it from uri
                var indexOfWithToken = uri.IndexOf("/withtoken/");
                // Anything from "/withtoken/" on is cut off, including any query after it, so the
                // token segment is never parsed as parameters.
                if (indexOfWithToken >= 0)
                {
                    uri = uri.Substring(0, indexOfWithToken);
                }

                // Only the first '?' separates path from query, so any later '?' stays inside the
                // query text.
                var parts = uri.Split(new[] { '?' }, 2);

                if (parts.Length > 1)
                {
                    var queryString = parts[1];
                    var pairs = queryString.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var pair in pairs)
                    {
                        // Empty pieces are dropped, so "a=" and "a" both yield key "a" with an
                        // empty value. "=x" yields key "x", and in "a=1=2" only "1" is kept. For
                        // example, "?a=1&b" gives a="1" and b="".
                        var keyValue = pair.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

                        if (keyValue.Length == 1)
                        {
                            // Keys and values are URI-decoded, and a repeated key keeps its last
                            // value.
                            queryParams[es5.decodeURIComponent(keyValue[0])] = "";
                        }
                        else
                        {
                            queryParams[es5.decodeURIComponent(keyValue[0])] = es5.decodeURIComponent(keyValue[1]);
                        }
                    }
                }

                return new Parameters(queryParams);
            }

            private static void MaybeShowToast(Parameters state)
            {
                // Shows the toast once, then removes "toast" from the URL so a re-match does not
                // show it again.
                if (state.TryGetValue("toast", out var toast))
                {
                    TryToastAToastString(toast);

                    Router.ReplaceQueryParameters(p => p.Remove("toast"));
                }
            }

            /// <summary>
            /// The toast string passed in should conform to the format: one character for "type" (e,i,s,w),
            /// followed by ";", followed by the escaped string to be shown
            /// </summary>
            /// <param name="toastString"></param>
            public static void TryToastAToastString(string toastString)
            {
                // A string identical to the one shown within the last five seconds is ignored,
                // which stops the same toast from appearing twice when a route is matched twice.
                if(_lastShownToast == toastString) return;

                _lastShownToast = toastString;

                // The last shown toast must be cleared appropriate time passes
                dom.window.setTimeout(_ =>
                {
                    if (_lastShownToast == toastString) _lastShownToast = null;
                }, 5000);

                // The string is split on the first ';' only, so the message itself may contain
                // ';'.
                var toastParts = toastString.Split(new[] { ';' }, 2);

                if (toastParts.Length == 2)
                {
                    var typeStr = toastParts.First();
                    var messageEncoded = toastParts.Skip(1).First();
                    // Each known letter picks the toast kind, and error toasts last ten seconds.
                    // For example, "s;Saved%20ok" shows a success toast with "Saved ok".
                    switch (typeStr)
                    {
                        case "e": UI.Toast().Duration(TimeSpan.FromSeconds(10)).Error(es5.decodeURIComponent(messageEncoded)); return;
                        case "i": UI.Toast().Information(es5.decodeURIComponent(messageEncoded)); return;
                        case "s": UI.Toast().Success(es5.decodeURIComponent(messageEncoded)); return;
                        case "w": UI.Toast().Warning(es5.decodeURIComponent(messageEncoded)); return;
                    }
                }

                // Reached when the string has no ';' or an unknown type letter. The whole string,
                // prefix included, is decoded and shown as a warning; for example, "x;hi" shows
                // "x;hi".
                UI.Toast().Warning(es5.decodeURIComponent(toastString));
            }
        }
    }
}
