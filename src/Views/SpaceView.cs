/*
 * Builds the pages behind the spaces routes (connected apps, user-defined spaces, saved searches,
 * email archives and local computer folders) and the icon buttons placed in their headers. Each
 * page is a deferred component that awaits API data, then renders a folder navigator or a search
 * area. Several of these pages rebuild themselves through Refresh when a sync status changes or a
 * folder is chosen. Folder selections are written back into captured locals and the router, so a
 * later refresh reloads the folder the user is viewing. Header buttons come from the
 * SpaceCommandIcon and SpaceCommandRefreshIcon helpers, which add tooltips, click spinners and
 * task-status tracking, and the static _lastTaskRun is shared by every app page.
 */
using Mosaik.Components;
using Mosaik.Components.Nodes;
using Mosaik.Core;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using Tesserae.HTML;
using static Mosaik.FrontEnd.Components.DataTaskStatus;
using static TNT.T;
namespace Mosaik.Views
{
    /// <summary>
    /// Holds only static members and one static field, so callers use it without creating an
    /// instance; each method builds a fresh component on demand.
    /// </summary>
    public class SpaceView
    {
        /// <summary>
        /// Delay in milliseconds between retries of the email archive placeholder; each retry that
        /// fires also adds this amount to the running total that is checked against the cap below.
        /// </summary>
        private const int BUSY_REFRESH_LOCAL_FOLDER_TIMEOUT = 2000;
        /// <summary>
        /// Cap on the accumulated retry delay, in milliseconds. Once the total exceeds it, the
        /// email archive page gives up and navigates home. With 2000 per retry, totals of 0, 2000,
        /// 4000 and 6000 still schedule another retry, and a total of 8000 leaves the page.
        /// </summary>
        private const int MAX_REFRESHES_LOCAL_FOLDER_TIMEOUT = 6000;
        /// <summary>
        /// Task that was most recently started because its app folder was not found. It is shared
        /// by all app pages, so a refresh that hits the same missing folder does not start the task
        /// a second time; a successful folder load clears it.
        /// </summary>
        private static UID.UID128? _lastTaskRun = null;
        /// <summary>
        /// Seconds a saved-search view must stay mounted before it is marked as read on the server.
        /// </summary>
        private const int MARK_AS_READ_TIMEOUT_SECONDS = 3;

        #region Pages
        /// <summary>
        /// Renders an app's page. It waits for the spaces dictionary and looks up appUID. The
        /// result is a removal notice, the app's folder view, or, when the app is absent, a
        /// redirect to the root route with nothing rendered. folderUID defaults to the app's root
        /// folder.
        /// </summary>
        internal static IComponent OpenApp(UID.UID128 appUID, UID.UID128 folderUID = null)
        {
            return UI.Defer(
                SpacesView.Spaces,
                async spacesDict =>
                {
                    // An appUID missing from the dictionary falls through to the redirect after
                    // this block.
                    if (spacesDict.TryGetValue(appUID, out var spaceTask))
                    {
                        var task = spaceTask.As<UserDataConnectorTask>();
                        // While the task is being removed, the page shows a spinner and a notice
                        // instead of folders, because the app's indexed data is being deleted.
                        if (task.AuthState != AuthState.TaskRemoved)
                        {
                            // This mutates the captured parameter, which the selection callback
                            // overwrites later, so each refresh of the inner container fetches the
                            // folder currently selected instead of the one first opened.
                            folderUID ??= task.RootFolderUID;

                            // The type is null when the name is not recognised. Null compares
                            // unequal to both RssTask and LocalFolderScraping, so such apps get
                            // the Apps hub and no folder-sync tips.
                            ScheduledTaskType? taskType = UserDataConnectorTask.MaybeGetTaskType(task.TaskTypeName);
                            bool isRss = taskType == ScheduledTaskType.RssTask;

                            // Declared before it is assigned so the lambdas inside the deferred
                            // body can call Refresh on the container that holds them.
                            IDefer container = null;

                            // This body runs again on every Refresh. It either renders the folder
                            // view or, when the folder node cannot be found, starts the task and
                            // shows its progress.
                            container = UI.Defer(
                                async () =>
                                {
                                    try
                                    {
                                        // A NotFoundException here jumps to the catch below, which
                                        // shows the task's sync progress instead of folders.
                                        var node = await API.Nodes.GetAsync(folderUID);
                                        // Reaching this line means the folder exists, so the guard
                                        // is reset; a later missing folder will again trigger one
                                        // run.
                                        _lastTaskRun = null;
                                        // The observable current node feeds the reveal shortcut,
                                        // which re-renders each time a new folder is selected.
                                        var observableNode = new SettableObservable<Node>(node);
                                        (var content, var folderNavigator) = await _FolderRenderer.FolderSearchArea(folderUID, task.RootFolderUID, selectedFolderUIDs =>
                                        {
                                            // The last entry of the selected path is the folder
                                            // now shown. The route is updated and the captured
                                            // folderUID is overwritten so that refreshes stay on
                                            // that folder.
                                            var selectedFolder = selectedFolderUIDs.Last();
                                            Router.Push(DefaultRoutes.Spaces.ForApp(appUID, selectedFolder));
                                            folderUID = selectedFolder;
                                            // The node is fetched in the background. The reveal
                                            // shortcut updates when the result arrives, and the
                                            // selection callback does not wait for it.
                                            API.Nodes.GetAsync(selectedFolder).ContinueWith(n => observableNode.Value = n.Result).FireAndForget();
                                        },
() =>
                                        {
                                            // Placeholder view handed to the folder renderer: an
                                            // embedded status widget for this app's task, centred
                                            // in the available space.
                                            var emptyScrape = new DataTaskStatus(
                                                task.TaskUID,
                                                DataTaskStatus.DataTaskStatusUILocation.Embedded,
                                                4,
                                                true,
                                                true);
                                            emptyScrape.OnUpdate(
                                                status =>
                                                {
                                                    // Refreshes when there is no status, when progress
                                                    // is 0, or when progress reaches 1. For example, 0.5
                                                    // leaves the placeholder in place, while 1
                                                    // re-renders the container so the folder contents
                                                    // can load.
                                                    if (!(status is not null && status.Progress != 0) || status.Progress == 1)
                                                        container?.Refresh();
                                                }
                                            );
                                            return UI.VStack().S()
                                                .AlignItemsCenter()
                                                .JustifyContent(ItemJustify.Center)
                                                .Children(
                                                    emptyScrape.W(200).H(50));
                                        }
);
                                        // The sync button runs the task at once and refreshes the
                                        // container after the run request returns.
                                        var DataConnectorShortcut = SpaceView.CreateSyncShortcut(task, () => container?.Refresh());
                                        var configShortcut = SpaceView.CreateConfigAppShortcut(task);

                                        // Open file explorer if tat app scraped local-folder
                                        var invokeFileExplorer = SpaceView.CreateLocalFolderRevealShortcut(observableNode);

                                        // The array order is the order of the header buttons
                                        // (reveal, sync, manage); an expiry warning may be put in
                                        // front below.
                                        var things = new IComponent[] { invokeFileExplorer, DataConnectorShortcut, configShortcut };
                                        // Folder tips are registered only for local folder apps;
                                        // every other app type gets just the sync tip.
                                        if (taskType == ScheduledTaskType.LocalFolderScraping)
                                        {
                                            Tutorial.RegisterTip(
                                                UserTips.syncFolder,
                                                configShortcut,
                                                TutorialItem.Tooltip(
                                                    t("Folder Sync Configuration"),
                                                    t("Manage your device files search by adding or removing folders. The app will only index the folders that are important to you.")),
                                                true
                                            );

                                            Tutorial.RegisterTip(
                                                UserTips.openFolder,
                                                invokeFileExplorer,
                                                TutorialItem.Tooltip(
                                                    t("Open Folder"),
                                                    t("Access the contents of your folders outside the app with a single click.")
                                                )
                                            );
                                        }

                                        // The sync tip is attached to the sync button for every
                                        // app type, whatever the task type.
                                        Tutorial.RegisterTip(
                                            UserTips.syncNow,
                                            DataConnectorShortcut,
                                            TutorialItem.Tooltip(
                                                t("Folder Sync"),
                                                t("Ensure your files are up to date in the app by clicking here to sync your folders instantly. The app will also periodically check for changes in the background.")
                                            )
                                        );

                                        // Expired authorization puts an orange info button first;
                                        // clicking it opens the connect flow for this same task.
                                        if (task.AuthState == AuthState.Expired) things = [.. things.Prepend(
                                                SpaceCommandIcon(UIcons.fr_info, t("Expired"), t("Authorize again to keep syncing"), () => UserDataConnectorTaskHelper.ShowConnectAsync(task))
                                                .Style(s => s.color = "orange"))];

                                        // RSS apps title the hub Feeds and link back to the feeds
                                        // list; all other apps use Apps.
                                        return SectionStackExtensions.Section(
                                            UI.HubStack(isRss ? t("Feeds") : t("Apps"), isRss ? "#/spaces/feeds" : "#/spaces/apps", "#/", [content], things),
                                            folderNavigator.S(),
                                            true,
                                            false
                                        );
                                    }
                                    catch (REQ.NotFoundException ex)
                                    {
                                        // Starts the task at most once while its folder stays
                                        // missing. For example, the first miss sets _lastTaskRun
                                        // to this task, and the status widget's later refreshes
                                        // come back here, skip the run request and only redraw the
                                        // progress view, until a successful load clears the guard.
                                        if (_lastTaskRun != task.TaskUID)
                                        {
                                            API.DataSources.RunImmediately(task.TaskUID).FireAndForget();
                                            _lastTaskRun = task.TaskUID;
                                        }
                                        // A larger embedded status widget than the empty-folder
                                        // placeholder, shown under a Syncing label.
                                        var initialScrape = new DataTaskStatus(
                                            task.TaskUID,
                                            DataTaskStatus.DataTaskStatusUILocation.Embedded,
                                            8,
                                            true,
                                            true);
                                        initialScrape.OnUpdate(
                                            status =>
                                            {
                                                // Same refresh rule as the placeholder: an idle or
                                                // finished status re-renders the container, so once
                                                // the run completes the node fetch is tried again.
                                                if (!(status is not null && status.Progress != 0) || status.Progress == 1)
                                                    container?.Refresh();
                                            }
                                        );
                                        return UI.VStack().S()
                                                            .AlignItemsCenter()
                                                            .JustifyContent(ItemJustify.Center)
                                                            .Children(
                                                                UI.TextBlock(t("Syncing..."))
                                                                    .Secondary()
                                                                    .PB(16),
                                                                initialScrape.W(200));
                                    }
                                }
).S();

                            // Returned as the page, so the outer deferral over the spaces
                            // dictionary displays it.
                            return container;
                        }
                        else return UI.VStack().S()
                                    .AlignItemsCenter()
                                    .JustifyContent(ItemJustify.Center)
                                    .Children(
                                        UI.Spinner().Large(),
                                        UI.TextBlock(t("Removing all indexed data from this app, this might take a few minutes..."))
                                            .Secondary()
                                            .PT(8)
                                    );
                    }
                    // Reached only when appUID is not in the spaces dictionary; it replaces the
                    // current history entry with the root route.
                    Router.Navigate("#/", true);
                    return UI.Empty();
                }
            ).S();
        }

        /// <summary>
        /// Renders a saved search as a page: a title linking to itself, config buttons from the
        /// user's access level, and the saved-search results.
        /// </summary>
        internal static IComponent OpenSavedSearchSpace(UID.UID128 spaceUID)
        {
            // A null UID sends the user to the spaces list and shows a toast.
            if (UID.UID128.IsNull(spaceUID))
            {
                Router.Navigate("#/spaces");
                UI.Toast().Information(t("Space not found"));
            }

            return UI.Defer(async () =>
            {
                try
                {
                    // A missing space throws NotFoundException, and the catch below renders the
                    // not-found content instead.
                    var space = await API.Spaces.GetSavedSearchSpace(spaceUID);

                    // handle Content
                    var content = RenderSavedSearch(spaceUID, space);

                    // handle UI
                    var title = UI.HubTitle(space.DisplayName, () => Router.Navigate("#/spaces/" + $"saved-search?uid={spaceUID}"));
                    // The sequence is materialized here. Its iterator throws for an access level
                    // other than Read or Write, and because iterators run lazily, that exception
                    // surfaces at this call.
                    var menuArea = CreateConfigSavedSearchSpaceShortcut(space).ToArray();

                    return SectionStackExtensions.Section(
                        UI.HubStack(t("Spaces"), "#/spaces", "#/", [title], [.. menuArea]),
                        content,
                        true,
                        false);

                }
                catch (REQ.NotFoundException)
                {
                    return NotFound.GetContent();
                }
            }).S();
        }


        /// <summary>
        /// Renders a user-defined space. A space holding folders, message channels or repositories
        /// gets a folder navigator with breadcrumbs; any other space gets a plain search over its
        /// content. rootFolderUID and folderUID together select the folder to open.
        /// </summary>
        internal static IComponent OpenSpace(UID.UID128 spaceUID, UID.UID128 rootFolderUID = null, UID.UID128 folderUID = null)
        {
            if (UID.UID128.IsNull(spaceUID))
            {
                Router.Navigate("#/spaces");
                UI.Toast().Information(t("Space not found"));
            }

            // Breadcrumbs show only when both a root folder and a current folder are given; the
            // flag is captured and later updated by the selection callback.
            var hasBreadCrumbs = !UID.UID128.IsNull(folderUID) && !UID.UID128.IsNull(rootFolderUID);

            return UI.Defer(async () =>
            {
                // The space metadata and its content list are fetched one after the other, before
                // anything is rendered.
                var space = await API.Spaces.Get(spaceUID);
                var spaceContents = await API.Spaces.ListSpaceContent(spaceUID);

                // When the space has folders, add the breadcrumbs
                var title = UI.HubTitle(space.DisplayName, () => Router.Navigate("#/spaces/" + $"space?uid={spaceUID}"));

                // handle Content

                if (spaceContents.Any(c => c.Type == "_Folder" || c.Type == "_MessageChannel" || c.Type == "_Repository"))
                {
                    // First, render the breadcrumbs
                    var observableNode = new SettableObservable<Node>(null);
                    // Declared before it is assigned so the selection callback can refresh the
                    // container it belongs to.
                    IDefer deferContainer = null;
                    // Rebuilds the navigator and header, and runs again on each Refresh with the
                    // latest captured folder UIDs.
                    deferContainer = UI.Defer(async () =>
                    {
                        (var folderSearchArea, var folderNavigator) =
                            await _FolderRenderer.SpaceWithFoldersSearchArea(spaceUID,
                                folderUID,
                                rootFolderUID,
                                [.. spaceContents.Where(c => c.Type == "_Folder" || c.Type == "_MessageChannel" || c.Type == "_Repository").Select(f => f.UID)],
                                selectedFolderUIDs =>
                                {
                                    // The old value decides whether to refresh. The header
                                    // includes the folder search area only when breadcrumbs are
                                    // on, so only the first switch from off to on needs a rebuild.
                                    // For example, opening a folder from the top view refreshes,
                                    // while moving deeper afterwards only pushes the route and
                                    // updates the node.
                                    var thereAreBreadcrumbs = hasBreadCrumbs;
                                    hasBreadCrumbs = selectedFolderUIDs.Any();
                                    folderUID = selectedFolderUIDs.Last();
                                    // The first entry of the selected path is the root and the
                                    // last is the current folder; both go into the route.
                                    rootFolderUID = selectedFolderUIDs.First();
                                    Router.Push(DefaultRoutes.Spaces.ForUserSpace(spaceUID, rootFolderUID, folderUID));
                                    // Only refresh when root folders changed
                                    if (!thereAreBreadcrumbs) deferContainer?.Refresh();
                                    // Updates the reveal shortcut once the node arrives.
                                    API.Nodes.GetAsync(folderUID).ContinueWith(n => observableNode.Value = n.Result).FireAndForget();
                                },
() =>
                                {
                                    // The empty placeholder includes the space's config buttons so
                                    // the user can add content from there.
                                    return UI.VStack().S()
                                        .AlignItemsCenter()
                                        .JustifyContent(ItemJustify.Center)
                                        .Children(
                                            UI.TextBlock(t("Space has no Content."))
                                                .Secondary()
                                                .PB(16),
                                            CreateConfigSpaceShortcut(space, spaceContents));
                                }
);

                        // The header gets the folder search area only while breadcrumbs are on;
                        // otherwise it shows just the title.
                        var menuArea = hasBreadCrumbs ? new IComponent[] { title, folderSearchArea } : new IComponent[] { title };
                        // The config buttons are reversed, so for a writable space Delete comes
                        // first and Edit last, all after the reveal shortcut.
                        return SectionStackExtensions.Section(
                            UI.HubStack(t("Spaces"), "#/spaces", "#/", menuArea, [SpaceView.CreateLocalFolderRevealShortcut(observableNode), .. CreateConfigSpaceShortcut(space, spaceContents).Reverse()]),
                            folderNavigator.S(),
                            true,
                            false);
                    }).S();

                    return deferContainer;
                }
                else
                {
                    // A space without folder-like content skips the navigator and shows the
                    // searchable space directly.
                    return SectionStackExtensions.Section(
                        UI.HubStack(t("Spaces"), "#/spaces", "#/", [title], [.. CreateConfigSpaceShortcut(space, spaceContents).Reverse()]),
                         RenderSpace(spaceUID, space, spaceContents),
                        true,
                        false);
                }
            }).S();
        }

        /// <summary>
        /// Uses the same content logic as OpenSpace but returns only the body, with no hub header
        /// and no config buttons, so it can be embedded elsewhere. A null space UID yields an empty
        /// component.
        /// </summary>
        internal static IComponent CreateSpaceContent(UID.UID128 spaceUID, UID.UID128 rootFolderUID = null, UID.UID128 folderUID = null)
        {
            if (UID.UID128.IsNull(spaceUID))
            {
                return UI.Empty();
            }

            // Captured and updated by the selection callback, as in OpenSpace.
            var hasBreadCrumbs = !UID.UID128.IsNull(folderUID) && !UID.UID128.IsNull(rootFolderUID);

            return UI.Defer(async () =>
            {
                var space = await API.Spaces.Get(spaceUID);
                var spaceContents = await API.Spaces.ListSpaceContent(spaceUID);

                // When the space has folders, add the breadcrumbs
                var title = UI.HubTitle(space.DisplayName, () => Router.Navigate("#/spaces/" + $"space?uid={spaceUID}"));

                // handle Content

                if (spaceContents.Any(c => c.Type == "_Folder" || c.Type == "_MessageChannel" || c.Type == "_Repository"))
                {
                    // First, render the breadcrumbs
                    var observableNode = new SettableObservable<Node>(null);
                    IDefer deferContainer = null;
                    // Only the navigator is returned from this deferral, so the breadcrumb rule
                    // affects just when the body is rebuilt.
                    deferContainer = UI.Defer(async () =>
                    {
                        (var folderSearchArea, var folderNavigator) =
                            await _FolderRenderer.SpaceWithFoldersSearchArea(spaceUID,
                                folderUID,
                                rootFolderUID,
                                [.. spaceContents.Where(c => c.Type == "_Folder" || c.Type == "_MessageChannel" || c.Type == "_Repository").Select(f => f.UID)],
                                selectedFolderUIDs =>
                                {
                                    // Refreshes only when breadcrumbs were off before; later
                                    // selections change just the route and the node.
                                    var thereAreBreadcrumbs = hasBreadCrumbs;
                                    hasBreadCrumbs = selectedFolderUIDs.Any();
                                    folderUID = selectedFolderUIDs.Last();
                                    rootFolderUID = selectedFolderUIDs.First();
                                    Router.Push(DefaultRoutes.Spaces.ForUserSpace(spaceUID, rootFolderUID, folderUID));
                                    // Only refresh when root folders changed
                                    if (!thereAreBreadcrumbs) deferContainer?.Refresh();
                                    API.Nodes.GetAsync(folderUID).ContinueWith(n => observableNode.Value = n.Result).FireAndForget();
                                },
() =>
                                {
                                    // Unlike the full page, this empty placeholder shows only a
                                    // message and no config buttons.
                                    return UI.VStack().S()
                                        .AlignItemsCenter()
                                        .JustifyContent(ItemJustify.Center)
                                        .Children(
                                            UI.TextBlock(t("Space has no Content."))
                                                .Secondary()
                                                .PB(16));

                                }
);
                        return folderNavigator;
                    }).S();

                    return deferContainer;
                }
                else
                {
                    // A space without folder-like content renders through RenderSpace, which
                    // honours any custom space view.
                    return RenderSpace(spaceUID, space, spaceContents);
                }
            }).S();
        }

        /// <summary>
        /// Renders an email archive's folders. taskNodeUID identifies the archive's task, and
        /// localFolderUID is its root folder and the default for folderUID.
        /// </summary>
        internal static IComponent OpenEmailArchiveSpace(UID.UID128 taskNodeUID, UID.UID128 localFolderUID, UID.UID128 folderUID = null)
        {
            IDefer container = null;

            // Milliseconds of placeholder retries so far. The placeholder captures it, so the
            // count lasts for the life of this page across refreshes.
            int refreshesSum = 0;

            container = UI.Defer(
                SpacesView.Spaces,
                async spacesDict =>
                {
                    // If the task is not among the loaded spaces, the user is sent to the root
                    // route.
                    if (!spacesDict.ContainsKey(taskNodeUID)) Router.Navigate("#/");

                    // This mutates the captured parameter; selections overwrite it so refreshes
                    // stay on the chosen folder.
                    folderUID ??= localFolderUID;
                    (var content, var folderNavigator) = await _FolderRenderer.FolderSearchArea(
                        folderUID,
                        localFolderUID,
                        selectedFolderUIDs =>
                        {
                            var selectedFolder = selectedFolderUIDs.Last();
                            folderUID = selectedFolder;
                            // Pushes the route for the same archive with the newly selected
                            // folder.
                            Router.Push(DefaultRoutes.Spaces.ForEmailArchiveSpace(taskNodeUID, localFolderUID, selectedFolderUIDs.Last()));
                        },
() =>
                    {
                        // The placeholder polls. While the accumulated delay is at most the cap,
                        // it schedules a refresh two seconds later and shows a spinner; past the
                        // cap it leaves for the root route. The timer uses the browser's
                        // setTimeout.
                        if (refreshesSum > MAX_REFRESHES_LOCAL_FOLDER_TIMEOUT) Router.Navigate("#/", true);
                        else H5.Core.dom.window.setTimeout(
                            _ =>
                                {
                                    refreshesSum += BUSY_REFRESH_LOCAL_FOLDER_TIMEOUT;
                                    container?.Refresh();
                                },
            BUSY_REFRESH_LOCAL_FOLDER_TIMEOUT);
                        return UI.VStack().S()
                            .AlignItemsCenter()
                            .JustifyContent(ItemJustify.Center)
                            .Children(
                                UI.TextBlock(t("One more moment..."))
                                    .Secondary()
                                    .PB(16),
                                UI.Spinner());
                    }
);

                    // The sync button tracks this archive's task. It refreshes the container after
                    // the refresh request returns, and again when the task reports done.
                    var DataConnectorShortcut = SpaceView.CreateEmailArchiveSyncShortcut([taskNodeUID], () => container?.Refresh());
                    var configShortcut = SpaceView.CreateConfigEmailArchiveShortcut();

                    return SectionStackExtensions.Section(
                        UI.HubStack(t("Mail"), "#/inboxes", "#/", [content], [DataConnectorShortcut, configShortcut]),
                        folderNavigator.S(),
                        true,
                        false
                    );
                }
).S();

            // Toast messages for this task are shown while the container is alive, since the
            // subscription is tied to the container. A message that fails to show is logged to the
            // console with its raw text.
            API.Websocket.Subscribe(container, SocketMsgType.Toast, taskNodeUID, msg =>
            {
                try
                {
                    App.DefaultRouting.TryToastAToastString(msg);
                }
                catch (Exception)
                {
                    H5.Core.dom.console.error(t("failed to deserialize message status: ") + msg);
                }
            });

            return container;
        }

        /// <summary>
        /// Renders the local computer folders. folderUID defaults to localFolderUID, and the folder
        /// tasks found in the spaces dictionary drive both the sync status and the sync button.
        /// </summary>
        internal static IComponent OpenLocalFolderSpace(UID.UID128 localFolderUID, UID.UID128 folderUID = null)
        {
            IDefer container = null;

            container = UI.Defer(
                SpacesView.Spaces,
                async spacesDict =>
                {
                    folderUID ??= localFolderUID;
                    // The node is fetched before rendering so it can seed the reveal shortcut.
                    var node = await API.Nodes.GetAsync(folderUID);
                    var observableNode = new SettableObservable<Node>(node);
                    // Task UIDs of the FolderInfo entries among the spaces; the array is empty
                    // when no folders have been added.
                    var folderTasks = spacesDict.Values.Where(s => s is FolderInfo).OfType<FolderInfo>().Select(f => f.TaskUID).ToArray();
                    (var content, var folderNavigator) = await _FolderRenderer.FolderSearchArea(
                        folderUID,
                        localFolderUID,
                        selectedFolderUIDs =>
                        {
                            var selectedFolder = selectedFolderUIDs.Last();
                            folderUID = selectedFolderUIDs.Last();
                            Router.Push(DefaultRoutes.Spaces.ForLocalFolderSpace(localFolderUID, selectedFolder));
                            API.Nodes.GetAsync(selectedFolder).ContinueWith(n => observableNode.Value = n.Result).FireAndForget();
                        },
() =>
                    {
                        // With no folder tasks, the placeholder offers a button that opens the
                        // folder modal instead of a status widget.
                        if (!folderTasks.Any()) return UI.VStack().S()
                            .AlignItemsCenter()
                            .JustifyContent(ItemJustify.Center)
                            .Children(
                                UI.TextBlock(t("No folders added yet"))
                                    .Secondary()
                                    .PB(16),
                                UI.Button().SetText(t("Add Folder")).Primary().OnClick(() => new SyncFolderModal().Show()));

                        // A single embedded status widget tracks all the folder tasks together,
                        // with its tooltip placed to the left.
                        var initialScrape = new DataTaskStatus(
                            folderTasks,
                            DataTaskStatus.DataTaskStatusUILocation.Embedded,
                            8,
                            true,
                            true,
                            TooltipPlacement.Left);
                        initialScrape.OnUpdate(
                            status =>
                            {
                                // Same rule as the app page: a missing, idle or finished status
                                // refreshes the whole container.
                                if (!(status is not null && status.Progress != 0) || status.Progress == 1)
                                    container?.Refresh();
                            }
                        );
                        return UI.VStack().S()
                            .AlignItemsCenter()
                            .JustifyContent(ItemJustify.Center)
                            .Children(
                                UI.TextBlock(t("Syncing..."))
                                    .Secondary()
                                    .PB(16),
                                initialScrape.W(200));

                    }
);

                    // Open file explorer if tat app scraped local-folder
                    var invokeFileExplorer = SpaceView.CreateLocalFolderRevealShortcut(observableNode);
                    // After a sync, the navigator is refreshed in place when it is itself
                    // deferred, which keeps the header; otherwise the whole container re-renders.
                    var DataConnectorShortcut = SpaceView.CreateLocalFolderSyncShortcut(folderTasks, () =>
                    {
                        if (folderNavigator is Tesserae.IDefer defer)
                        {
                            defer.Refresh();
                        }
                        else
                        {
                            container?.Refresh();
                        }
                    });

                    var configShortcut = SpaceView.CreateConfigLocalFolderShortcut();

                    // The hub link points to a fixed folder route and not to localFolderUID.
                    return SectionStackExtensions.Section(
                                UI.HubStack(t("Computer"), "#/spaces/folder?uid=4jf9cbfctmgAi9cxrVk2Te", "#/", [content], [invokeFileExplorer, DataConnectorShortcut, configShortcut]),
                                folderNavigator.S(),
                                true,
                                false
                        );
                }
    ).S();

            return container;
        }
        #endregion

        #region Content Rendering
        /// <summary>
        /// Uses the app-wide custom space view when one is set. Any exception it throws is
        /// swallowed and the default view is built instead.
        /// </summary>
        private static IComponent RenderSpace(UID.UID128 spaceUID, Schema.UserDefinedSpaceMetadata space, ReadOnlyArray<SpaceContent> content)
        {
            if (App.Settings.CustomSpaceView != null)
            {
                try
                {
                    return App.Settings.CustomSpaceView(spaceUID, space, content);
                }
                catch { }
            }
            return SpaceView.CreateSpaceView(spaceUID, space, content);
        }

        /// <summary>
        /// Public builder for the default space view: a search area scoped to the space, with
        /// upload and chat controls when they are enabled. customizeSearchArea runs after all the
        /// default configuration, so it can override any of it.
        /// </summary>
        public static IComponent CreateSpaceView(UID.UID128 spaceUID, Schema.UserDefinedSpaceMetadata space, ReadOnlyArray<SpaceContent> content, Action<SearchArea> customizeSearchArea = null)
        {
            var sa = UI.SearchArea();
            sa.SearchBox(sb =>
                    {
                        sb.Placeholder(t("Search in this space"));
                        // The upload button appears only outside the desktop app and when uploads
                        // are not disabled; after an upload it runs the current search again so
                        // the new items show up.
                        if (!App.IsDesktopApp && !App.InterfaceSettings.DisableUploads)
                        {
                            sb.AppendToSearchBox(UI.SearchBoxButton(UIcons.fi_rr_plus).OnClick(() => new UploadModal().ShowForSpace(spaceUID, space, () => { sa.TriggerSearch(); })));
                        }
                        if (App.InterfaceSettings.HasChatAI)
                        {
                            // The chat button starts a chat bound to the space node and opens it.
                            // A null chat leaves the user on the page, and the button spins until
                            // the call returns.
                            var queryChatAIButton = ChatAIView.GetAIBubbleForEmbedding(null);
                            queryChatAIButton.OnClickSpinWhile(async () =>
                            {
                                var chat = await API.ChatAI.NewChatWithNode(nodeUID: spaceUID);
                                if (chat is not null) Router.Navigate(DefaultRoutes.ChatAI.OpenChat(chat.UID));
                            });
                            sb.AppendToSearchBox(queryChatAIButton);
                        }
                    })
                .Renderer(r =>
                {
                    if (!App.IsDesktopApp && !App.InterfaceSettings.DisableUploads)
                    {
                        // Same conditions as the upload button: dropped files open the upload
                        // modal with those files already added.
                        r.WithUploadDropArea(fileDropItems =>
                        {
                            var uploadModal = new UploadModal();
                            uploadModal.ShowForSpace(spaceUID, space, () => { sa.TriggerSearch(); });
                            uploadModal.AddFileDropItems(fileDropItems);
                        });
                    }
                    // Results come from the space's own search endpoint, with selection enabled;
                    // the no-results view depends on whether a query was typed.
                    r.WithSelection().WithNoResultsMessage(sr => GetNoResultsMessageSpaceView(sr, space, content)).WithEndpoint(API.Search.SpacesSearchEndpoint(spaceUID));

                })
            .WithFacets();

            customizeSearchArea?.Invoke(sa);
            // The search area is wrapped in a vertical stack that stretches to fill its parent.
            return UI.Stack(Stack.Orientation.Vertical)
                .MT(-2)
                .S()
                .Children(
                    sa.S()
                )
                ;
        }

        /// <summary>
        /// Same fallback rule as RenderSpace, applied to saved searches.
        /// </summary>
        private static IComponent RenderSavedSearch(UID.UID128 spaceUID, Schema.SavedSearchSpaceMetadata space)
        {
            if (App.Settings.CustomSavedSearchView != null)
            {
                try
                {
                    return App.Settings.CustomSavedSearchView(spaceUID, space);
                }
                catch { }
            }
            return SpaceView.CreateSavedSearchView(spaceUID, space);
        }

        /// <summary>
        /// Builds the saved-search results view. The stored JSON request is deserialized twice: one
        /// copy stays as the baseline for detecting changes, and the clone is the working request
        /// that later searches merge from. A blank stored request yields a text message instead.
        /// </summary>
        public static IComponent CreateSavedSearchView(UID.UID128 spaceUID, Schema.SavedSearchSpaceMetadata space, Action<SearchArea> customizeSearchArea = null)
        {
            var content = UI.Stack(Stack.Orientation.Vertical).MT(-2).S();

            if (string.IsNullOrWhiteSpace(space.SavedSearchRequest))
                return UI.TextBlock(t("Search request not defined"));

            var origSavedSearchRequest = JsonConvert.DeserializeObject<SearchRequest>(space.SavedSearchRequest);
            var currentSavedSearchRequest = JsonConvert.DeserializeObject<SearchRequest>(space.SavedSearchRequest).Clone();

            // Without a recorded last-seen date the current time is used, so only results
            // timestamped after rendering would be flagged NEW.
            var lastSeenDate = space.LastSeenDate ?? DateTimeOffset.UtcNow;

            var sa = UI.SearchArea()
                .SearchBox(sb =>
                    {
                        sb.ConfigureSaveSearchButton(async latestSearchRequest =>
                            {
                                // Saving writes only when the request differs from the stored
                                // baseline; otherwise a toast says nothing changed.
                                if (!origSavedSearchRequest.Equals(latestSearchRequest))
                                {
                                    await SavedSearchModal.UpdateSavedSearchRequest(spaceUID, () => Tesserae.UI.Toast().Success(t("Saved!")), true, JsonConvert.SerializeObject(latestSearchRequest));
                                }
                                else
                                {
                                    Tesserae.UI.Toast().Information(t("Search hasn't changed"));
                                }

                            },
                            saveBtn =>
                            {
                                // Write access shows the save button with a tooltip, Read access
                                // hides it, and any other value throws when the button is
                                // configured.
                                switch (space.Access)
                                {
                                    case UserAccess.Write:
                                        saveBtn.Tooltip(t("Update saved search"), placement: TooltipPlacement.Left); break;
                                    case UserAccess.Read: saveBtn.Collapse(); break;
                                    default: throw new ArgumentOutOfRangeException();
                                }
                            })
                        .ConfigureClearSearchButton((updatedQueryText) =>
                            {
                                // Reset loads a fresh copy of the stored request, not the working
                                // clone, then searches again.
                                sb.SetRequest(JsonConvert.DeserializeObject<SearchRequest>(space.SavedSearchRequest), false);
                                sb.TriggerSearch();
                            },
                            (clearBtn) =>
                            {
                                clearBtn.SetIcon("fi fi-rr-rotate-right search-box-transparent-icon search-box-font-icon", "", false).W(36).H(36).Tooltip(t("Reset"), placement: TooltipPlacement.Left);
                            })
                        .ConfigureCustomSaveButtonUpdate((saveBtn, latestSearchRequest) =>
                            {
                                // The save button shows only for a non-null request that differs
                                // from the baseline.
                                if (latestSearchRequest != null && !origSavedSearchRequest.Equals(latestSearchRequest))
                                {
                                    saveBtn.Show();
                                }
                                else
                                {
                                    saveBtn.Collapse();
                                }
                            })
                        .ConfigureCustomClearButtonUpdate(
                                (clearBtn, updatedQueryText) =>
                                {
                                    // The reset button shows only when the typed query text
                                    // differs from the saved query text.
                                    if (origSavedSearchRequest.Query.Value == updatedQueryText)
                                    {
                                        clearBtn.Collapse();
                                    }
                                    else
                                    {
                                        clearBtn.Show();
                                    }

                                })
                        .Placeholder(t("Search in this Space"))
                        .SetRequest(currentSavedSearchRequest, false);
                    })
                .OnSearch(sr =>
                {
                    // Each search merges the working saved request into the outgoing request
                    // before it is sent.
                    sr.MergeFromSaved(currentSavedSearchRequest);
                })
                .Renderer(r =>
                {
                    r
                    .WithCustomizedRenderer((sh, rh) =>
                        {
                            // Results newer than the last-seen date get a NEW flag, and the
                            // flagged rendering replaces the default one.
                            if (sh.Node.Timestamp > lastSeenDate)
                            {
                                NodeFlags.AppendCustomFlag(t("NEW"), rh, null);
                            }
                            return new ReplacedResult(rh);
                        }, true)
                    .WithNoResultsMessage(sr => GetNoResultsMessageSpaceView(sr, space));
                })
                .WithFacets();

            // The Recent sort is set on the working request before the first search runs with it.
            currentSavedSearchRequest.WithSortMode(SortModeEnum.Recent);

            customizeSearchArea?.Invoke(sa);

            // Runs the initial search from the working request, after any customization has been
            // applied.
            sa.SearchForFromSavedSearch(currentSavedSearchRequest);

            content.Children(
                sa.S()
            );

            // Marking as read waits until the view is mounted, then fires after three seconds.
            // Removing the view earlier cancels the timer, so leaving after two seconds sends
            // nothing.
            content.WhenMounted(() =>
            {
                var markAsSeenTimeout = H5.Core.dom.window.setTimeout(args =>
                {
                    API.Spaces.MarkSavedSearchSpaceAsRead(spaceUID).FireAndForget();
                }, MARK_AS_READ_TIMEOUT_SECONDS * 1000);

                content.WhenRemoved(() =>
                {
                    H5.Core.dom.window.clearTimeout(markAsSeenTimeout);
                });
            });

            return content;
        }

        /// <summary>
        /// No-results view for saved searches: a hint when the query is blank, otherwise a message
        /// and a button that runs the same request across everything.
        /// </summary>
        internal static IComponent GetNoResultsMessageSpaceView(SearchRequest sr, SavedSearchSpaceMetadata space)
        {
            // The blank check covers null, empty and whitespace-only query text.
            if (string.IsNullOrWhiteSpace(sr.Query.Value))
            {
                return UI.VStack().S()
                    .AlignItemsCenter()
                    .JustifyContent(ItemJustify.Center)
                    .Children(
                        UI.VStack().WS()
                            .AlignItemsCenter()
                            .Children(
                                UI.TextBlock(t("Save something on your search so we can show here...")).Secondary().PB(16)
                            )
                    );
            }
            else
            {
                return UI.VStack().WS().PT(16).PB(16).AlignItemsCenter()
                    .Children(

                        UI.Image("./assets/img/icons/no-results.svg")
                            .MaxWidth(150.px())
                            .Width(50.percent())
                        ,

                        UI.TextBlock(t("Oops!... No more results to show...")).Medium().SemiBold().PT(8),

                        UI.If(!App.IsDesktopApp,
                            UI.TextBlock(t("Please try another search, or remove any filters...")).Tiny().Secondary().PT(16)),

                        UI.Button(t("🧐  Search everywhere"))
                            .Primary()
                            .PT(24)
                            .OnClick(() =>
                            {
                                // Opens global search with the same request, so the user's filters
                                // carry over.
                                Router.Navigate(DefaultRoutes.SearchFor(sr), false);
                            })
                    );
            }
        }

        /// <summary>
        /// Same layout as the saved-search overload, except that a blank query shows a hint about
        /// adding items to the space.
        /// </summary>
        public static IComponent GetNoResultsMessageSpaceView(SearchRequest sr, UserDefinedSpaceMetadata space, ReadOnlyArray<SpaceContent> content)
        {
            if (string.IsNullOrWhiteSpace(sr.Query.Value))
            {
                return UI.VStack().S()
                    .AlignItemsCenter()
                    .JustifyContent(ItemJustify.Center)
                    .Children(
                        UI.VStack().WS()
                            .AlignItemsCenter()
                            .Children(
                                UI.TextBlock(t("Add anything to this space and it will appear here...")).Secondary().PB(16)
                            )
                    );
            }
            else
            {
                return UI.VStack().WS().PT(16).PB(16).AlignItemsCenter()
                    .Children(

                        UI.Image("./assets/img/icons/no-results.svg")
                            .MaxWidth(150.px())
                            .Width(50.percent())
                        ,

                        UI.TextBlock(t("Oops!... No more results to show...")).Medium().SemiBold().PT(8),

                        UI.If(!App.IsDesktopApp,
                            UI.TextBlock(t("Please try another search, or remove any filters...")).Tiny().Secondary().PT(16)),

                        UI.Button(t("🧐  Search everywhere"))
                            .Primary()
                            .PT(24)
                            .OnClick(() =>
                            {
                                Router.Navigate(DefaultRoutes.SearchFor(sr), false);
                            })
                    );
            }
        }
        #endregion

        #region Space Commands
        /// <summary>
        /// Yields config buttons by access level. Write gives Edit, then Share (not on desktop) and
        /// Delete. Read gives only Leave Space (not on desktop) and then stops. Any other value
        /// throws once the sequence is enumerated, because iterator bodies run lazily.
        /// </summary>
        private static IEnumerable<IComponent> CreateConfigSpaceShortcut(Schema.UserDefinedSpaceMetadata userDefinedSpace, ReadOnlyArray<SpaceContent> content)
        {
            switch (userDefinedSpace.Access)
            {
                case Schema.UserAccess.Write: yield return SpaceCommandIcon(UIcons.fi_rr_edit, null, t("Edit"), () => SpaceEditorModal.EditSpaceModal(userDefinedSpace, content)); break;
                case Schema.UserAccess.Read:
                    // Leaving removes the user's own access. A blank result closes open tooltips,
                    // and any other string is shown as a toast.
                    if (!App.IsDesktopApp) yield return SpaceCommandIcon(UIcons.fi_rr_duplicate, null, t("Leave Space"), async () =>
                    {
                        var result = await API.Share.RemoveOwnAccess(userDefinedSpace.TaskUID);
                        if (string.IsNullOrWhiteSpace(result))
                        {
                            Tippy.HideAll();
                        }
                        else
                        {
                            Tesserae.UI.Toast().Information(result);
                        }
                    });

                    // Read users never reach the Share and Delete buttons below.
                    yield break;
                default: throw new ArgumentOutOfRangeException();
            }

            // The label reads Edit Share for a space that is already shared.
            if (!App.IsDesktopApp) yield return SpaceCommandIcon(UIcons.fi_rr_link_alt, null, userDefinedSpace.IsSharedSpace ? t("Edit Share") : t("Share"), () => SpacesView.ShowShareSpaceModal(userDefinedSpace.TaskUID, userDefinedSpace.DisplayName, userDefinedSpace.Icon).FireAndForget());
            // The delete icon is drawn in the theme's danger colour.
            yield return SpaceCommandIcon(Tesserae.UI.Icon(UIcons.br_trash, size: TextSize.small, color: "var(--tss-danger-background-color)"), null, t("Delete"), () => SpacesView.TriggerDeleteSpace(userDefinedSpace));
        }

        /// <summary>
        /// Same rules as the user-defined space version, but Edit opens the saved-search modal.
        /// </summary>
        private static IEnumerable<IComponent> CreateConfigSavedSearchSpaceShortcut(Schema.SavedSearchSpaceMetadata space)
        {
            switch (space.Access)
            {
                case Schema.UserAccess.Write: yield return SpaceCommandIcon(UIcons.fi_rr_edit, null, t("Edit"), () => SavedSearchModal.ShowUpdateSavedSearchModal(space, () => { }, true)); break;
                case Schema.UserAccess.Read:
                    if (!App.IsDesktopApp) yield return SpaceCommandIcon(UIcons.fi_rr_duplicate, null, t("Leave Space"), async () =>
                    {
                        var result = await API.Share.RemoveOwnAccess(space.TaskUID);
                        if (string.IsNullOrWhiteSpace(result))
                        {
                            Tippy.HideAll();
                        }
                        else
                        {
                            Tesserae.UI.Toast().Information(result);
                        }
                    });

                    yield break;
                default: throw new ArgumentOutOfRangeException();
            }

            if (!App.IsDesktopApp) yield return SpaceCommandIcon(UIcons.fi_rr_link_alt, null, space.IsSharedSpace ? t("Edit Share") : t("Share"), () => SpacesView.ShowShareSpaceModal(space.TaskUID, space.DisplayName, space.Icon).FireAndForget());
            yield return SpaceCommandIcon(Tesserae.UI.Icon(UIcons.br_trash, size: TextSize.small, color: "var(--tss-danger-background-color)"), null, t("Delete"), () => SpacesView.TriggerDeleteSpace(space));
        }

        /// <summary>
        /// Refresh button for email archives. It asks the server to refresh the archive sources and
        /// calls the callback. It then listens for task-done messages tied to the button, and calls
        /// the callback again when a message names any of these tasks.
        /// </summary>
        private static IComponent CreateEmailArchiveSyncShortcut(
            UID.UID128[] taskUIDs,
            Action afterClickAction)
        {
            return SpaceCommandRefreshIcon(taskUIDs, async b =>
            {
                await API.DataSources.RefreshPSTSources();
                afterClickAction?.Invoke();

                // add listener for data task completion
                _ = API.Websocket.Subscribe(b, SocketMsgType.DataSourceTaskDone, msg =>
                {
                    // The message body is parsed as a UID and matched against the task list.
                    if (taskUIDs.Contains(new UID.UID128(msg)))
                    {
                        afterClickAction?.Invoke();
                    }
                }
);
            }, DataTaskStatusUILocation.RefreshButton);
        }

        /// <summary>
        /// Same pattern as the email archive button, but it forces a folder sync.
        /// </summary>
        private static IComponent CreateLocalFolderSyncShortcut(
            UID.UID128[] taskUIDs,
            Action afterClickAction)
        {
            return SpaceCommandRefreshIcon(taskUIDs, async b =>
            {
                await API.Scheduling.ForceFolderSync();
                afterClickAction?.Invoke();

                // add listener for data task completion
                _ = API.Websocket.Subscribe(b, SocketMsgType.DataSourceTaskDone, msg =>
                {
                    if (taskUIDs.Contains(new UID.UID128(msg)))
                    {
                        afterClickAction?.Invoke();
                    }
                }
);
            }, DataTaskStatusUILocation.RefreshButton);
        }

        /// <summary>
        /// Header button that opens the current node outside the app; it re-renders whenever the
        /// observable node changes. A null node, a node without a source, or one with no usable
        /// target yields an empty component.
        /// </summary>
        private static IComponent CreateLocalFolderRevealShortcut(SettableObservable<Node> obsNode)
        {
            return UI.Defer(
                obsNode,
                node =>
                {
                    if (node is not null && node.TryGetSource(out var source))
                    {
                        Action clickAction = null;
                        // Computer folders open through the file API, and only when they have a
                        // path on disk; any other node opens its Url in a new window.
                        if (source == "Computer" && node.Type == "_Folder")
                        {
                            if (!string.IsNullOrWhiteSpace(node.GetString("FullPathOnDisk")))
                            {
                                clickAction = () => API.Files.TryOpenFile(node.UID).FireAndForget();
                            }
                        }
                        else if (node.UnsafeTryGetAs("Url", out string url) && !string.IsNullOrWhiteSpace(url))
                        {
                            clickAction = () => ElectronBridge.OpenNewWindow(url, true);
                        }


                        if (clickAction is not null)
                        {
                            // The tooltip text is derived from the node's source name.
                            var openInText = Mosaik.Components.Header.GetOpenInText(source);
                            // Resolves to the string-icon, Func<Task> overload; the lambda returns
                            // a completed task, so the click spinner stops at once.
                            return SpaceCommandIcon("fa-external-link-alt fal", null, openInText, () =>
                            {
                                clickAction();
                                return Task.CompletedTask;
                            }).AsTask();
                        }
                    }
                    return UI.Empty().AsTask();
                });
        }

        /// <summary>
        /// Runs the connector task at once and calls the callback after the run request returns;
        /// progress shows through the refresh spinner.
        /// </summary>
        private static IComponent CreateSyncShortcut(UserDataConnectorTask userDataConnectorTask,
            Action afterClickAction)
        {
            return SpaceCommandRefreshIcon([userDataConnectorTask.TaskUID], async b =>
            {
                await API.DataSources.RunImmediately(userDataConnectorTask.TaskUID);
                afterClickAction?.Invoke();
            });
        }

        private static IComponent CreateConfigAppShortcut(UserDataConnectorTask userDataConnectorTask)
        {
            // The Manage button opens the app editor for this task.
            return SpaceCommandIcon(UIcons.fi_rr_settings_sliders, null, t("Manage"), () => { AppEditModal.ShowAppSpaceEditorModal(userDataConnectorTask); });
        }

        private static IComponent CreateConfigEmailArchiveShortcut()
        {
            // The Manage button opens the archive configuration modal.
            return SpaceCommandIcon(UIcons.fi_rr_settings_sliders, null, t("Manage"), () => new Components.ConfigOutlookPSTArchivesModal().Show());
        }

        private static IComponent CreateConfigLocalFolderShortcut()
        {
            // The Manage button opens the folder sync modal, the same one used by the Add Folder
            // placeholder.
            return SpaceCommandIcon(UIcons.fi_rr_settings_sliders, null, t("Manage"), () => new Components.SyncFolderModal().Show());
        }
        #endregion

        #region Space Commands (Shortcuts)
        /// <summary>
        /// The public overloads turn a UIcons value or a CSS class string into an icon and pick the
        /// click style: Action for a plain click, Func&lt;Task&gt; for a button that spins until
        /// the task completes.
        /// </summary>
        public static IComponent SpaceCommandIcon(UIcons icon, string text, string tooltip, Action onClick)
        {
            var iconComp = UI.Icon(icon, size: TextSize.small);
            return SpaceCommandIcon(iconComp, text, tooltip, onClick);
        }

        public static IComponent SpaceCommandIcon(UIcons icon, string text, string tooltip, Func<Task> onClickAsync)
        {
            var iconComp = UI.Icon(icon, size: TextSize.small);
            return SpaceCommandIcon(iconComp, text, tooltip, onClickAsync);
        }

        public static IComponent SpaceCommandIcon(string icon, string text, string tooltip, Action onClick)
        {
            var iconComp = UI.Icon(icon);
            return SpaceCommandIcon(iconComp, text, tooltip, onClick);
        }

        public static IComponent SpaceCommandIcon(string icon, string text, string tooltip, Func<Task> onClickAsync)
        {
            var iconComp = UI.Icon(icon);
            return SpaceCommandIcon(iconComp, text, tooltip, onClickAsync);
        }

        /// <summary>
        /// Async variant. Blank text gives an icon-only button, otherwise the icon and a semibold
        /// label sit side by side; a tooltip is added only when its text is not blank.
        /// </summary>
        private static IComponent SpaceCommandIcon(Tesserae.Icon icon, string text, string tooltip, Func<Task> onClickAsync)
        {
            Button btn;
            if (string.IsNullOrWhiteSpace(text))
            {
                btn = UI
                    .Button("")
                    .ReplaceContent(icon)
                    .Class("space-command-icon-only")
                    .NoMinSize()
                    .OnClickSpinWhile(onClickAsync);
            }
            else
            {
                var textComp = UI.TextBlock(text).SemiBold().PL(4);
                btn = UI
                    .Button("")
                    .ReplaceContent(UI.HStack().AlignItemsCenter().Children(
                        icon,
                        textComp
                    ))
                    .Class("space-command")
                    .NoMinSize()
                    .OnClickSpinWhile(onClickAsync);
            }



            if (!string.IsNullOrWhiteSpace(tooltip))
            {
                return btn.Tooltip(tooltip);
            }

            return btn;
        }

        /// <summary>
        /// Plain-click variant that returns Button, with the same layout and tooltip rule as the
        /// async variant.
        /// </summary>
        private static Button SpaceCommandIcon(Tesserae.Icon icon, string text, string tooltip, Action onClick)
        {
            Button btn;
            if (string.IsNullOrWhiteSpace(text))
            {
                btn = UI
                    .Button("")
                    .ReplaceContent(icon)
                    .Class("space-command-icon-only")
                    .NoMinSize()
                    .OnClick(onClick);
            }
            else
            {
                var textComp = UI.TextBlock(text).SemiBold().PL(4);
                btn = UI
                    .Button("")
                    .ReplaceContent(UI.HStack().AlignItemsCenter().Children(
                        icon,
                        textComp
                    ))
                    .Class("space-command")
                    .NoMinSize()
                    .OnClick(onClick);
            }



            if (!string.IsNullOrWhiteSpace(tooltip))
            {
                return btn.Tooltip(tooltip);
            }

            return btn;
        }

        /// <summary>
        /// Refresh button whose icon sits inside a status spinner for the given tasks. A click
        /// returns at once, and the work runs as a discarded task. That task first marks the tasks
        /// as started, then awaits onClick with the button itself, so handlers can tie
        /// subscriptions to it.
        /// </summary>
        public static Button SpaceCommandRefreshIcon(UID.UID128[] taskUIDs,
            Func<Button, Task> onClick,
            DataTaskStatusUILocation uiLocation = DataTaskStatusUILocation.RefreshButton)
        {
            var icon = UI.Icon(UIcons.fi_br_refresh, size: TextSize.small);
            var component = new DataTaskStatusRefreshSpinner(icon, taskUIDs, uiLocation);
            var btn = UI
                .Button("");
            UI
                .Class(btn.ReplaceContent(component), "space-command-icon-only")
                .NoMinSize()
                .OnClick(() =>
                {
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            AddStartedScheduledTaskFromFrontendClick(taskUIDs);
                            await onClick(btn);
                        }
                        catch (Exception e)
                        {
                            // On failure the tasks are marked as errored in the status display and
                            // the exception is logged.
                            DataTaskStatusError(taskUIDs);
                            H5.Core.dom.console.error(e);
                        }

                    });
                });
            return btn;
        }

        /// <summary>
        /// Variant that shows an image instead of an icon, fixed at 24 pixels square and scaled to
        /// fit; it uses the same text and tooltip rules.
        /// </summary>
        public static Button SpaceCommand(string image, string text, string tooltip, Action onClick)
        {
            Button btn;
            if (string.IsNullOrWhiteSpace(text))
            {
                btn = UI
                    .Button("")
                    .ReplaceContent(UI.Image(image).Contain().W(24.px()).H(24.px()))
                    .Class("space-command-icon-only")
                    .NoMinSize()
                    .OnClick(onClick);
            }
            else
            {
                var textComp = UI.TextBlock(text).SemiBold().PL(4);
                btn = UI
                    .Button("")
                    .ReplaceContent(UI.HStack().AlignItemsCenter().Children(
                        UI.Image(image).Contain().W(24.px()).H(24.px()),
                        textComp
                    ))
                    .Class("space-command")
                    .NoMinSize()
                    .OnClick(onClick);
            }



            if (!string.IsNullOrWhiteSpace(tooltip))
            {
                return btn.Tooltip(tooltip);
            }

            return btn;
        }
        #endregion
    }
}
