/*
 * Keeps one static dictionary of space metadata, keyed by task UID, and builds two kinds of UI
 * from it: a card grid of spaces or apps on a hub page, and items in the app sidebar, including a
 * section of pinned favourites. LoadDataAsync fetches the spaces metadata and the pinned nodes in
 * parallel. Only when the fetched set differs from the dictionary does it replace the dictionary
 * and refresh the running and reauthorization state of tasks. The hub view and the sidebar each
 * observe the dictionary while mounted and rebuild their items from scratch on every change; the
 * hub view waits one second before rebuilding. Websocket status messages either reload everything
 * or patch a single entry. The section flags that LoadToSidebar records decide which entries the
 * hub view leaves out because the sidebar already lists them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using Mosaik.Components;
using Mosaik.Components.Nodes;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Helpers.JS;
using Mosaik.Schema;
using Tesserae;
using static H5.Core.dom;
using HTMLElement = H5.Core.dom.HTMLElement;
using DragEvent = H5.Core.dom.DragEvent;
using TNT;

namespace Mosaik.Views;
using Tesserae;
using UI = Mosaik.UI;

/// <summary>
/// Instances differ only in _forApps and their own layout. The space dictionary, the sidebar flags,
/// the debounce timer and the pinned-sidebar state are static and shared by every instance and by
/// the sidebar code.
/// </summary>
public class SpacesView : IComponent
{
    /// <summary>
    /// Holds every known space and data connector entry, keyed by TaskUID.
    /// UpdateExistingDataSourcesAndSpacesIfChanged replaces its contents wholesale and UpdateSpace
    /// patches single entries. Both the hub view and the sidebar observe it.
    /// </summary>
    public static ObservableDictionary<UID.UID128, ISpaceMetadata> Spaces = new();
    /// <summary>
    /// Handle of the pending setTimeout used by DebounceRenderView. The field is static, so all
    /// SpacesView instances share one handle.
    /// </summary>
    private static double debounceSpacesChange = 0;
    /// <summary>
    /// Serializes the Update calls of the pinned sidebar, so one refresh's Clear and Add steps
    /// cannot interleave with another's.
    /// </summary>
    private static SingleSemaphoreSlim _onlyOneUpdateAtATime = new();
    /// <summary>
    /// These three flags are set by LoadToSidebar from whether a computer, inbox or apps section
    /// exists. RenderView reads them to skip folders, email archives and, on the Spaces page, data
    /// connectors that the sidebar already shows.
    /// </summary>
    private static bool _hasComputerNav;
    private static bool _hasInboxNav;
    private static bool _hasAppsNav;
    private readonly IComponent _container;

    /// <summary>
    /// True for the Apps hub. There, only data connector tasks are listed and the title button
    /// opens the connect page instead of the new-space modal.
    /// </summary>
    private readonly bool _forApps;

    /// <summary>
    /// A wrapping, vertically scrolling row. RenderView clears it and fills it again on every
    /// change.
    /// </summary>
    private readonly Stack _spacesStack;

    public HTMLElement Render() => _container.Render();

    /// <summary>
    /// Builds the hub layout right away but starts loading only when the container is mounted.
    /// </summary>
    public SpacesView(bool forApps = false)
    {
        _forApps = forApps;
        _spacesStack =
            UI.HStack()
                .Wrap()
                .WS()
                .MaxHeight(100.percent())
                .ScrollY();
        _container = UI.HubStack(
                _forApps ? T.t("Apps") : T.t("Spaces"),
                _forApps ? DefaultRoutes.Spaces.Apps : DefaultRoutes.Spaces.Root,
                DefaultRoutes.Root,
                title: CreateTitleCommand()
            ).S()
            .Section(_spacesStack, true);

        // Loading, and the subscription to Spaces that follows it, begin once the container is in
        // the DOM. The load is fire-and-forget, so its errors never reach the code that created
        // the view.
        _container.Render().WhenMounted(
            () =>
            {
                LoadDataAndCreateSpacesStackAsync().FireAndForget();
            }
        );
    }

    /// <summary>
    /// Rebuilds the card grid from scratch for the given snapshot. Each entry is matched by its
    /// runtime type, filtered by _forApps and the sidebar flags, and turned into a card. If nothing
    /// counted as data, an onboarding panel is shown instead. Within this file it is reached only
    /// through DebounceRenderView.
    /// </summary>
    private void RenderView(IReadOnlyDictionary<UID.UID128, ISpaceMetadata> spaceDict)
    {
        var data = spaceDict.Values;
        // Clearing first makes every render a full replacement, so removed spaces disappear
        // without any diff tracking.
        _spacesStack.Clear();

        // Set once an entry is recorded as data, including folders and archives whose card was
        // skipped as a duplicate. It decides whether the empty-state panel appears.
        var yesHasSomeData = false;

        // Folders and email archives seen so far. They allow only one card per RootFolderUID:
        // several tasks with the same root produce a single card.
        var fsItems = new List<FolderInfo>();
        var emailSpacesItems = new List<EmailArchiveSpaceMetadata>();
        foreach (var spaceMetadata in data)
        {
            switch (spaceMetadata)
            {
                case FolderInfo fsTask:
                {
                    // Local folders are left out when the sidebar has a computer section, and
                    // always on the Apps page.
                    if (_hasComputerNav)
                    {
                        break;
                    }

                    if (_forApps)
                    {
                        break;
                    }

                    // If two FolderInfo entries share a RootFolderUID, only the first gets a card,
                    // but both are recorded and both count as data.
                    if (!fsItems.Any(e => e.RootFolderUID.Equals(fsTask.RootFolderUID)))
                    {
                        // A custom Icon becomes the Font Awesome class "fas fa-" plus the icon
                        // name. Without one, a folder image is chosen by platform: one for macOS
                        // and another for every other OS. The route receives the root folder UID
                        // twice.
                        _spacesStack.Add(SpaceButton(
                            string.IsNullOrEmpty(fsTask.Icon)
                                ? ElectronBridge.OS == OS.MacOS
                                    ? "./assets/img/icons/desktop-folders/folder-macos.svg"
                                    : "./assets/img/icons/desktop-folders/folder-windows.svg"
                                : "fas fa-" + fsTask.Icon,
                            fsTask.Source,
                            () => Router.Navigate(DefaultRoutes.Spaces.ForLocalFolderSpace(fsTask.RootFolderUID, fsTask.RootFolderUID))
                        ));
                    }

                    fsItems.Add(fsTask);
                    yesHasSomeData = true;
                    break;
                }
                case EmailArchiveSpaceMetadata task:
                {
                    if (_hasInboxNav)
                    {
                        break;
                    }

                    if (_forApps)
                    {
                        break;
                    }

                    // The same one-card-per-root rule as for folders applies. The card's image and
                    // label come from the display data for the task's Source, not from the task
                    // itself.
                    if (!emailSpacesItems.Any(e => e.RootFolderUID.Equals(task.RootFolderUID)))
                    {
                        var sourceDisplay = Sources.GetSourceDisplay(task.Source);
                        _spacesStack.Add(SpaceButton(
                            sourceDisplay.Image,
                            sourceDisplay.DisplayName,
                            () => Router.Navigate(DefaultRoutes.Spaces.ForEmailArchiveSpace(task.TaskUID, task.RootFolderUID, null))));
                    }

                    emailSpacesItems.Add(task);
                    yesHasSomeData = true;
                    break;
                }
                case UserDataConnectorTask task:
                {
                    // With an apps section in the sidebar, data connector tasks are hidden on the
                    // Spaces page but still listed on the Apps page. Without an apps section they
                    // appear on both.
                    if (_hasAppsNav && !_forApps)
                    {
                        break;
                    }

                    // Only tasks whose type name is a user data task and which are not flagged
                    // NoSpace get a card. A snapshot holding only other connector tasks therefore
                    // still shows the empty panel.
                    if (UserDataConnectorTaskComponent.IsUserDataTask(task.TaskTypeName) && !task.NoSpace)
                    {
                        var componentRenderer = new UserDataConnectorTaskComponent(task);
                        _spacesStack.Add(componentRenderer.SwitchToSpace());
                        yesHasSomeData = true;
                    }

                    break;
                }
                case SavedSearchSpaceMetadata fTask:
                {
                    if (_forApps)
                    {
                        break;
                    }

                    // The menu commands depend on the user's access. SavedSearchCommands throws
                    // for any access value other than Own and Accessible.
                    var cmds = SavedSearchCommands(fTask);
                    SidebarBadge badge = null;
                    // A positive new-item count takes priority over the shared marker. For
                    // example, NewItemsCount 1234 gives the badge text "+1,234" under an English
                    // culture, because of the n0 format.
                    if (fTask.NewItemsCount > 0)
                    {
                        badge = new SidebarBadge("+" + fTask.NewItemsCount.ToString("n0"))
                            .SemiTransparent().Tooltip(T.t($"There are {fTask.NewItemsCount.ToString("n0")} new things in this space since you view it last."));
                    }
                    else if (fTask.IsSharedSpace)
                    {
                        badge = new SidebarBadge(null, UIcons.Users)
                            .SemiTransparent().Tooltip("Shared space");
                    }
                    // A saved search without an Image gets an icon card built from FaIcon; one
                    // with an Image gets an image card. Both cards navigate to the saved search
                    // route and carry the same badge and menu.
                    _spacesStack.Add(
                        string.IsNullOrWhiteSpace(fTask.Image)
                            ? SpaceButtonIcon(
                                fTask.FaIcon,
                                fTask.DisplayName,
                                () => Router.Navigate(DefaultRoutes.Spaces.ForSavedSearchSpace(fTask.TaskUID)),
                                badge: badge,
                                menuItems: cmds
                            )
                            : SpaceButton(
                                fTask.Image,
                                fTask.DisplayName,
                                () => Router.Navigate(DefaultRoutes.Spaces.ForSavedSearchSpace(fTask.TaskUID)),
                                badge: badge,
                                menuItems: cmds
                            )
                    );
                    yesHasSomeData = true;
                    break;
                }

                case UserDefinedSpaceMetadata task:
                {
                    if (_forApps)
                    {
                        break;
                    }

                    // User spaces have no new-item count here, so the shared marker is the only
                    // badge they can show.
                    var cmds = UserSpaceCommands(task);
                    SidebarBadge badge = null;
                    if (task.IsSharedSpace)
                    {
                        badge = new SidebarBadge(null, UIcons.Users)
                            .SemiTransparent().Tooltip("Shared space");
                    }
                    _spacesStack.Add(
                        string.IsNullOrWhiteSpace(task.Image)
                            ? SpaceButtonIcon(
                                task.FaIcon,
                                task.DisplayName,
                                () => Router.Navigate(DefaultRoutes.Spaces.ForUserSpace(task.TaskUID)),
                                badge: badge,
                                menuItems: cmds
                            )
                            : SpaceButton(
                                task.Image,
                                task.DisplayName,
                                () => Router.Navigate(DefaultRoutes.Spaces.ForUserSpace(task.TaskUID)),
                                badge: badge,
                                menuItems: cmds
                            )
                    );
                    yesHasSomeData = true;
                    break;
                }

                // Any other metadata type gets a plain placeholder card, but it does not count as
                // data for the empty-state check.
                default:
                    _spacesStack.Add(UI.TextBlock("MISSING"));
                    break;
            }
        }

        // When nothing counted as data, the onboarding panel with its create button fills the row,
        // and the stack switches to centred alignment.
        if (!yesHasSomeData)
        {
            IComponent emptyInboxes = UI.EmptyBenefits(
                T.t("Organize your data in spaces"),
                "./assets/img/icons/spaces.svg",
                T.t("Quicky drag and drop results to add to a space"),
                T.t("Pull everything together from any app"),
                T.t("Save searches and find out about new results"),
                T.t("Customize your spaces as you want"),
                UI.Button(T.t("Create my first space")).Primary().Class("btn-get-started")
                    .OnClick(() => SpaceEditorModal.NewSpaceModal())
            );

            _spacesStack.Add(emptyInboxes);
            _spacesStack.JustifyContent(ItemJustify.Center).AlignItemsCenter().S();
        }
    }

    /// <summary>
    /// Returns a new list built from the current values, so later changes to Spaces do not alter
    /// it.
    /// </summary>
    public static IReadOnlyList<UserDefinedSpaceMetadata> GetCurrentUserSpaces()
    {
        return Spaces.Value.Values.OfType<UserDefinedSpaceMetadata>().ToList();
    }

    /// <summary>
    /// Loads first, then subscribes once the stack is mounted and unsubscribes when the stack is
    /// removed. Both calls pass the same instance method, so StopObserving receives a delegate
    /// equal to the one that was registered.
    /// </summary>
    private async Task LoadDataAndCreateSpacesStackAsync()
    {
        await LoadDataAsync();

        _spacesStack.Render().WhenMounted(
            () =>
            {
                Spaces.Observe(DebounceRenderView);

                _spacesStack.Render().WhenRemoved(
                    () =>
                    {
                        Spaces.StopObserving(DebounceRenderView);
                    }
                );
            }
        );
    }

    /// <summary>
    /// Fetches the spaces metadata and the pinned nodes in parallel and completes when both
    /// continuations have run. The running and reauthorization bookkeeping is redone only when the
    /// set of spaces changed, so a poll that finds no change does no UI work.
    /// </summary>
    public static async Task LoadDataAsync()
    {
        await Task.WhenAll(
            API.Spaces.GetSpacesMetadata().ContinueWith(t1 =>
                {
                    // The continuation runs after the fetch has finished, so reading Result does
                    // not block. A faulted fetch surfaces as an exception at this point.
                    var data = t1.Result;
                    // we only need to rewrite HTML if any data was updated
                    var wasUpdated = UpdateExistingDataSourcesAndSpacesIfChanged(data);

                    if (wasUpdated)
                    {
                        // A task counts as running when both times are set and the last finish is
                        // earlier than the last start. For example, a task that started at 10:05
                        // after finishing at 10:00 is running; if either time is missing, it is
                        // not.
                        static bool DataTaskRunning(UserDataConnectorTask task)
                        {
                            return task is { LastFinishTime: not null, LastStartTime: not null } &&
                                   task.LastFinishTime.Value < task.LastStartTime.Value;
                        }

                        foreach (var task in data.DataConnectorTasks)
                        {
                            var running = DataTaskRunning(task);
                            if (running)
                            {
                                DataTaskStatus.AddRunningScheduledTask(task.TaskUID);
                            }
                            else
                            {
                                DataTaskStatus.RemoveRunningScheduledTask(task.TaskUID);
                            }

                            // we don't want to remember it once auth is good again
                            switch (task.AuthState)
                            {
                                // Locked, Ok and NoAuthRequired remove the task from the
                                // reauthorization nudge queue, and Unknown adds it. Any other
                                // state leaves the queue as it is.
                                case AuthState.Locked:
                                case AuthState.Ok:
                                case AuthState.NoAuthRequired:
                                    DataTaskStatus.RemoveToReauthorizeNudgeQueue(task.TaskUID);
                                    break;
                                case AuthState.Unknown:
                                    DataTaskStatus.AddToReauthorizeNudgeQueue(task);
                                    break;
                            }
                        }

                        // Folder sync tasks and email archive tasks use the same start/finish
                        // rule. Only their running state is tracked; no reauthorization
                        // bookkeeping is done for them here.
                        static bool FolderSyncTaskRunning(FolderInfo task)
                        {
                            return task is { LastFinishTime: not null, LastStartTime: not null } &&
                                   task.LastFinishTime.Value < task.LastStartTime.Value;
                        }

                        foreach (var task in data.LocalFolderSpacesTasks)
                        {
                            var running = FolderSyncTaskRunning(task);
                            if (running)
                            {
                                DataTaskStatus.AddRunningScheduledTask(task.TaskUID);
                            }
                            else
                            {
                                DataTaskStatus.RemoveRunningScheduledTask(task.TaskUID);
                            }
                        }

                        static bool EmailSyncTaskRunning(EmailArchiveSpaceMetadata task)
                        {
                            return task is { LastFinishTime: not null, LastStartTime: not null } &&
                                   task.LastFinishTime.Value < task.LastStartTime.Value;
                        }

                        foreach (var task in data.EmailArchiveSpacesTasks)
                        {
                            var running = EmailSyncTaskRunning(task);
                            if (running)
                            {
                                DataTaskStatus.AddRunningScheduledTask(task.TaskUID);
                            }
                            else
                            {
                                DataTaskStatus.RemoveRunningScheduledTask(task.TaskUID);
                            }
                        }

                        // cleanup forgotten states and progress
                        DataTaskStatus.EvictProgressUnusedSpaces(data.DataConnectorTasks
                            .Select(t => t.TaskUID)
                            .ToArray()
                        );
                    }
                }
            ),
            API.Nodes.GetPinned().ContinueWith(t2 =>
                {
                    // The pinned sidebar may not exist yet. If LoadPinnedSidebar has already
                    // installed its updater, the nodes go straight to it; otherwise they are kept
                    // in InitialPinnedData until that method runs.
                    if (MaybeUpdatePinned is not null)
                    {
                        MaybeUpdatePinned(t2.Result);
                    }
                    else
                    {
                        InitialPinnedData = t2.Result;
                    }
                }
            )
        );
    }

    /// <summary>
    /// Installed by LoadPinnedSidebar and null until then. Each call schedules one Update of the
    /// pinned section.
    /// </summary>
    private static Action<ReadOnlyArray<Node>>? MaybeUpdatePinned;
    /// <summary>
    /// Pinned nodes fetched before the pinned sidebar existed. LoadPinnedSidebar uses them on its
    /// first setup and then sets this back to null.
    /// </summary>
    private static ReadOnlyArray<Node>? InitialPinnedData;
    /// <summary>
    /// Fills pinnedNav in four blocks: folders ordered by FolderName, organizations by Name,
    /// contacts by Email, then the remaining nodes grouped by type. Each item registers a selection
    /// check with the refresh tracker and offers a star command that unpins the node and then
    /// reloads all data.
    /// </summary>
    internal static void LoadPinnedSidebar(SidebarNav pinnedNav, App.Sidebar.RefreshTracker sidebarPinnedRefreshSelectionItems)
    {
        async Task Update(ReadOnlyArray<Node>? pinnedNodes)
        {
            // Waiting here means a second refresh starts only after the first has finished
            // clearing and adding items.
            await _onlyOneUpdateAtATime.WaitAsync();
            try
            {
                // The nav and the tracker are cleared together, so the selection checks always
                // match the items actually shown.
                pinnedNav.Clear();
                sidebarPinnedRefreshSelectionItems.Reset();

                // A null or empty list leaves the pinned section empty.
                if (pinnedNodes is not null && pinnedNodes.Length > 0)
                {
                    foreach (var node in pinnedNodes.Where(node => node.Type == "_Folder").OrderBy(kv => kv.GetString("FolderName")))
                    {
                        var folderRenderInfo = _FolderRenderer.GetFolderRenderInfo(node);
                        // A folder without render info throws into the catch below. It is logged,
                        // the items already added stay, and no later pinned nodes are rendered in
                        // this pass.
                        if (folderRenderInfo is null)
                        {
                            throw new InvalidOperationException("missing rendering for folder");
                        }

                        // Unpinning reloads all data afterwards, and the new pinned list returns
                        // to this section through MaybeUpdatePinned.
                        var items = new[]
                        {
                            new SidebarCommand(UIcons.ArrowSquareUpRight)
                                .Tooltip(T.t("Open externally"))
                                .OnClick(() =>
                                    {
                                        // A folder with a Url opens it in a new window. Any other
                                        // folder is passed to the API to open as a local folder by
                                        // its UID.
                                        var url = node.GetString("Url");
                                        if (!string.IsNullOrEmpty(url))
                                        {
                                            ElectronBridge.OpenNewWindow(url, true);
                                            return;
                                        }

                                        API.Files.TryOpenLocalFolder(node.UID);
                                    }
                                ),
                            new SidebarCommand("fi-sr-star")
                                .Tooltip(T.t("Remove from favorites"))
                                .OnClick(() =>
                                        API.Nodes.UnpinNode(node.UID).ContinueWith(_ => LoadDataAsync()).FireAndForget()
                                )
                        };


                        SidebarButton folderItem;
                        // The render type selects the icon form: an image with a parsed theme, a
                        // plain icon, or an emoji. Every button id is "SPACE_FOLDER_" plus the
                        // UID, and an unknown type throws into the catch block.
                        switch (folderRenderInfo.FolderRenderInfoType)
                        {
                            case _FolderRenderer.FolderRenderInfoType.Image:
                            {
                                var (imageSrc, theme) = ImageRenderHelpers.ParseImgUrl(folderRenderInfo.Image);
                                folderItem = new SidebarButton("SPACE_FOLDER_" + (string)folderRenderInfo.UID, new ImageIcon(imageSrc, theme), folderRenderInfo.DisplayName, items);
                                break;
                            }
                            case _FolderRenderer.FolderRenderInfoType.Icon:
                            {
                                folderItem = new SidebarButton("SPACE_FOLDER_" + (string)folderRenderInfo.UID, folderRenderInfo.Icon, folderRenderInfo.DisplayName, items);
                                break;
                            }
                            case _FolderRenderer.FolderRenderInfoType.EmojiAsUnicode:
                            {
                                folderItem = new SidebarButton("SPACE_FOLDER_" + (string)folderRenderInfo.UID, new EmojiImageIcon(folderRenderInfo.EmojiAsUnicode), folderRenderInfo.DisplayName, items);
                                break;
                            }
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        folderItem.OnClick(() => Router.Navigate(DefaultRoutes.Spaces.ForLocalFolderSpace(node.UID, node.UID)));
                        // Selection is a plain substring test of the node UID against the URL
                        // hash.
                        sidebarPinnedRefreshSelectionItems.Add(() => folderItem.IsSelected = window.location.hash.Contains((string)node.UID));
                        pinnedNav.Add(folderItem);
                    }

                    foreach (var node in pinnedNodes.Where(node => node.Type == "_Organization").OrderBy(kv => kv.GetString("Name")))
                    {
                        var name = node.GetString("Name");
                        var domain = node.GetString("Domain");

                        var items = new[]
                        {
                            new SidebarCommand("fi-sr-star")
                                .Tooltip(T.t("Remove from favorites"))
                                .OnClick(() =>
                                        API.Nodes.UnpinNode(node.UID).ContinueWith(_ => LoadDataAsync()).FireAndForget()
                                )
                        };

                        var spaceItem = new SidebarButton(
                                "SPACE_ORG_" + (string)node.UID,
                                new ImageIcon(API.Metadata.GetCompanyLogoUrl(domain)),
                                node.GetString("Name"),
                                items
                            )
                            .OnClick(() => Router.Navigate(DefaultRoutes.Node(node.UID)));

                        // The button starts with the stored Name and is relabelled once the
                        // company name lookup finishes. The lookup receives a minimal node built
                        // from only UID, Domain and Name.
                        Task.Run(async () =>
                            spaceItem.SetText(await _OrganizationRenderer.GetCompanyNameAsync(new { UID = node.UID, Domain = domain, Name = name }.As<Node>()))
                        ).FireAndForget();


                        sidebarPinnedRefreshSelectionItems.Add(() => spaceItem.IsSelected = window.location.hash.Contains((string)node.UID));
                        pinnedNav.Add(spaceItem);
                    }

                    foreach (var node in pinnedNodes.Where(node => node.Type == "_Contact").OrderBy(kv => kv.GetString("Email")))
                    {
                        var name = Helpers.Labels.Get(node, _ContactRenderer.LabelFieldStatic);

                        // Starts with the generic no-photo image and then switches the source to
                        // the user's photo URL.
                        var photo = new ImageIcon(REQ.New(new[] { "users", "user", "no-photo" }).GetURL());
                        photo.SetImageSrc(_UserRenderer.GetUserPhotoUrl(node.UID));

                        var items = new[]
                        {
                            new SidebarCommand("fi-sr-star")
                                .Tooltip(T.t("Remove from favorites"))
                                .OnClick(() =>
                                        API.Nodes.UnpinNode(node.UID).ContinueWith(_ => LoadDataAsync()).FireAndForget()
                                )
                        };

                        var contactItem = new SidebarButton(
                                "SPACE_CONTACT_" + (string)node.UID,
                                photo,
                                name,
                                items
                            )
                            .OnClick(() => Router.Navigate(DefaultRoutes.Node(node.UID)));

                        sidebarPinnedRefreshSelectionItems.Add(() => contactItem.IsSelected = window.location.hash.Contains((string)node.UID));
                        pinnedNav.Add(contactItem);
                    }

                    // Covers every node that is not a folder, organization or contact. They are
                    // grouped by node type and the groups are ordered by the type's display name;
                    // inside a group, GroupBy keeps the order of pinnedNodes.
                    var otherNodes = pinnedNodes.Where(node => node.Type is not ("_Folder" or "_Organization" or "_Contact")).GroupBy(kv => kv.Type).OrderBy(g => NodeRenderer.GetDisplayName(g.Key));
                    foreach (var group in otherNodes)
                    {
                        var style = NodeRenderer.GetStyle(group.Key);
                        var styleWithCustomIcon = style as INodeCustomStyle;
                        foreach (var node in group)
                        {
                            string icon;
                            string text;
                            // Styles that implement INodeCustomStyle compute the icon and label
                            // for each node. Other styles use the type's fixed icon and its
                            // configured label field.
                            if (styleWithCustomIcon is not null)
                            {
                                icon = styleWithCustomIcon.GetIcon(node);
                                text = styleWithCustomIcon.GetLabel(node);
                            }
                            else
                            {
                                icon = style.Icon;
                                text = Helpers.Labels.Get(node, style.LabelField);
                            }

                            var items = new[]
                            {
                                new SidebarCommand("fi-sr-star")
                                    .Tooltip(T.t("Remove from favorites"))
                                    .OnClick(() =>
                                        API.Nodes.UnpinNode(node.UID).ContinueWith(_ => LoadDataAsync()).FireAndForget()
                                    )
                            };
                            var nodeItem = new SidebarButton(
                                    "SPACE_NODE_" + (string)node.UID,
                                    FontAwesome.AppendStyle(icon),
                                    text,
                                    items
                                )
                                .OnClick(() => SearchBoxComponent.OpenNodeOnRightPlace(node));

                            if (!string.IsNullOrEmpty(text))
                            {
                                nodeItem.Tooltip(text);
                            }

                            // Right-clicking opens the same command search as a pinned search
                            // result. It is built from a SearchHit marked Pinned, and its open
                            // action is the same one used for a click.
                            nodeItem.OnContextMenu((b, e) =>
                            {
                                var searchHit = new SearchHit()
                                {
                                    Node = node,
                                    Pinned = true
                                };

                                CommandManager.ShowCommandsSearch(
                                    RenderedSearchResult.GetCommands(searchHit, () => SearchBoxComponent.OpenNodeOnRightPlace(node), UI.TextBlock(text)).ToArray(),
                                    null,
                                    ContextMenuSource.Mouse,
                                    e
                                );
                            });

                            sidebarPinnedRefreshSelectionItems.Add(() => nodeItem.IsSelected = window.location.hash.Contains((string)node.UID));
                            pinnedNav.Add(nodeItem);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged to the console, so a failed refresh can leave the section
                // partly filled.
                H5.Core.dom.console.log(e.ToString());
            }
            finally
            {
                // Released in finally, so an update that throws does not block all later updates.
                _onlyOneUpdateAtATime.Release();
            }
        }

        // Order matters here. isFirstLoad must be read before MaybeUpdatePinned is assigned, and
        // the cached data is cleared last so it is used at most once.
        pinnedNav.Clear();
        var isFirstLoad = MaybeUpdatePinned is null;
        // Each delivery runs Update on its own task, which then queues behind the semaphore.
        MaybeUpdatePinned = (data) => Task.Run(async () => await Update(data)).FireAndForget();
        // On first setup, pinned data already fetched by LoadDataAsync is reused. On a later
        // setup, or when nothing was cached, the pinned nodes are fetched again.
        if (isFirstLoad && InitialPinnedData is not null)
        {
            MaybeUpdatePinned(InitialPinnedData);
        }
        else
        {
            API.Nodes.GetPinned().ContinueWith(t2 => MaybeUpdatePinned(t2.Result)).FireAndForget();
        }
        InitialPinnedData = null;
    }

    /// <summary>
    /// Makes App.RefreshUISettings run only once, on the first change to the spaces set after
    /// startup.
    /// </summary>
    private static bool _isFirstSpacesLoad = true;

    /// <summary>
    /// Merges the five lists in SpacesMetadata into one dictionary keyed by TaskUID and replaces
    /// Spaces only if the result differs; the return value says whether it did. Null lists and null
    /// entries are skipped, and a TaskUID that appears twice makes Dictionary.Add throw
    /// ArgumentException.
    /// </summary>
    private static bool UpdateExistingDataSourcesAndSpacesIfChanged(SpacesMetadata data)
    {
        var wasChanged = false;
        // Keys must be unique across all five lists, because every list is added into this one
        // dictionary.
        var updateDict = new Dictionary<UID.UID128, ISpaceMetadata>();
        if (data.DataConnectorTasks is { } userDataConnectorTasks)
        {
            foreach (var task in userDataConnectorTasks)
            {
                if (task is { })
                    updateDict.Add(task.TaskUID, task);
            }
        }

        if (data.UserDefinedSpacesTasks is { } userDefinedSpaceTasks)
        {
            foreach (var task in userDefinedSpaceTasks)
            {
                if (task is { })
                    updateDict.Add(task.TaskUID, task);
            }
        }

        if (data.SavedSearchSpaces is not null)
        {
            foreach (var fTask in data.SavedSearchSpaces)
            {
                if (fTask is not null)
                    updateDict.Add(fTask.TaskUID, fTask);
            }
        }

        if (data.LocalFolderSpacesTasks is not null)
        {
            foreach (var fTask in data.LocalFolderSpacesTasks)
            {
                if (fTask is not null)
                    updateDict.Add(fTask.TaskUID, fTask);
            }
        }

        if (data.EmailArchiveSpacesTasks is not null)
        {
            foreach (var fTask in data.EmailArchiveSpacesTasks)
            {
                if (fTask is not null)
                    updateDict.Add(fTask.TaskUID, fTask);
            }
        }

        // The set counts as changed when the counts differ, or when any current key is missing
        // from the update, has a different TaskHash, or (for data connector tasks) has a different
        // or missing LastFinishTime. For example, the same hash with LastFinishTime moved from
        // 10:00 to 10:05 is a change, so task status is refreshed.
        if (Spaces.Count != updateDict.Count || !Spaces.All(kv =>
        {
            if (!updateDict.TryGetValue(kv.Key, out var updateTask))
            {
                return false;
            }

            if (updateTask.TaskHash != kv.Value.TaskHash)
            {
                return false;
            }

            if (kv.Value is UserDataConnectorTask oldUserDataConnectorTask &&
                updateTask is UserDataConnectorTask updateUserDataConnectorTask)
            {
                // Both LastFinishTime values must be present and equal for the entry to count as
                // unchanged. If either is null, every load reports the set as changed.
                return oldUserDataConnectorTask.LastFinishTime.HasValue &&
                       updateUserDataConnectorTask.LastFinishTime.HasValue &&
                       oldUserDataConnectorTask.LastFinishTime.Value == updateUserDataConnectorTask.LastFinishTime
                           .Value;
            }

            return true;
        }))
        {
            // Runs only for the first detected change; the flag is cleared right after the refresh
            // is started.
            if (_isFirstSpacesLoad)
            {
                App.RefreshUISettings(false, true, false).FireAndForget();
                _isFirstSpacesLoad = false;
            }

            // Clear followed by AddRange replaces the whole contents instead of patching entries
            // one by one.
            Spaces.Clear();
            Spaces.AddRange(updateDict);
            wasChanged = true;
        }

        return wasChanged;
    }

    /// <summary>
    /// Builds the plus button next to the hub title. On the Apps hub it navigates to the connect
    /// page, replacing the current history entry. Otherwise it opens the new-space modal and hides
    /// any open tooltips.
    /// </summary>
    private IComponent CreateTitleCommand()
    {
        if (_forApps)
        {
            return UI.Button("")
                .SetIcon(UIcons.Plus)
                .Tooltip(T.t("Connect an app"))
                .NoBorder()
                .NoBackground()
                .NoMinSize()
                .Class("space-command-icon-only")
                .OnClick(() =>
                {
                    Router.Navigate(DefaultRoutes.Spaces.AppsConnect, replace: true);
                });
        }

        return UI.Button("")
            .SetIcon(UIcons.Plus)
            .Tooltip(T.t("Create a space"))
            .NoBorder()
            .NoBackground()
            .NoMinSize()
            .Class("space-command-icon-only")
            .OnClick(() =>
            {
                SpaceEditorModal.NewSpaceModal();
                Tippy.HideAll();
            });
    }

    /// <summary>
    /// When onClick is given, the button shows a spinner while the task runs and reports exceptions
    /// in an error toast, and onClickAction is ignored. Otherwise onClickAction runs on click.
    /// </summary>
    public static Button SpaceButtonEmoji(string emoji, string text, Action onClickAction, Func<Task> onClick = null)
    {
        // The small base width with Grow(1) lets the label shrink and show an ellipsis instead of
        // widening the card.
        var span = UI.TextBlock(text).Ellipsis().SemiBold().W(10).Grow(1).PL(8).PR(4).TextLeft();
        var btn = UI.Button("")
            .ReplaceContent(
                UI.HStack().WS().AlignItemsCenter().Children(
                    UI.TextBlock(emoji).Large().Class("space-card-emoji"),
                    span
                )
            )
            .Class("space-card")
            .TextLeft();
        // The same choice between onClick and onClickAction appears in all three card builders:
        // the async delegate takes priority whenever it is non-null.
        if (onClick != null)
        {
            btn.OnClickSpinWhile(onClick,
                busyLabel: null,
                onError: (b, e) =>
                    UI.Toast().Error(e.Message)
            );
        }
        else
        {
            btn.OnClick(onClickAction);
        }

        return btn;
    }

    /// <summary>
    /// Builds a card with a font icon. A tooltip is added only when the label is cut off once
    /// mounted. A badge and a menu-dots command are placed on the right when given.
    /// </summary>
    public static Button SpaceButtonIcon(string icon, string text, Action onClickAction, Func<Task> onClick = null, SidebarBadge badge = null, ISidebarItem[] menuItems = null)
    {
        var span = UI.TextBlock(text).Ellipsis().SemiBold().W(10).Grow(1).PL(8).PR(4).TextLeft();
        var stack = UI.HStack().WS().AlignItemsCenter().Children(
            UI.Icon(icon).XLarge().Class("space-card-img"),
            span
        );
        var btn = UI.Button("")
            .Class("space-card")
            .TextLeft();

        var lbl = span.Render();
        lbl.WhenMounted(() =>
        {
            // Truncation test: a visible width smaller than the content width, for example 120 px
            // shown out of 180 px of text, means the ellipsis is active, so the full text goes
            // into a tooltip.
            if (lbl.offsetWidth < lbl.scrollWidth)
            {
                btn.Tooltip(text);
            }
        });

        // The right-hand group is built only when there is something to show. An empty menuItems
        // array counts as having no menu.
        if (badge != null || (menuItems != null && menuItems.Any()))
        {
            var st = UI.HStack().AlignItemsCenter();
            if (badge != null)
                st.Add(badge);
            if (menuItems != null && menuItems.Any())
            {
                // Right-clicking anywhere on the card raises the dots command's click, so the
                // context menu and the dots button show the same items.
                var sbc = new SidebarCommand(UIcons.MenuDots).HookToParentContextMenu().Tooltip(T.t("More")).OnClickMenu(() => menuItems);
                st.Add(sbc);
                btn.OnContextMenu((_, e) => sbc.RaiseOnClick(e));
            }

            stack.Add(st);
        }

        btn.ReplaceContent(stack);
        if (onClick != null)
        {
            btn.OnClickSpinWhile(onClick,
                busyLabel: null,
                onError: (b, e) =>
                    UI.Toast().Error(e.Message)
            );
        }
        else
        {
            btn.OnClick(onClickAction);
        }

        return btn;
    }

    /// <summary>
    /// The image-based counterpart of SpaceButtonIcon. It adds an optional background colour behind
    /// the image and otherwise uses the same tooltip, badge, menu and click rules.
    /// </summary>
    public static Button SpaceButton(string image, string text, Action onClickAction, Func<Task> onClick = null, string imageBackgroundColor = null, SidebarBadge badge = null, ISidebarItem[] menuItems = null)
    {
        var img = UI.Image(image).Contain().Class("space-card-img");
        if (!string.IsNullOrWhiteSpace(imageBackgroundColor))
        {
            img.Background(imageBackgroundColor);
        }

        var span = UI.TextBlock(text).Ellipsis().SemiBold().W(10).Grow(1).PL(8).PR(4).TextLeft();
        var stack = UI.HStack().WS().AlignItemsCenter().Children(
            img,
            span
        );
        // The label is rendered here so that the mount callback below has an element to measure.
        var lbl = span.Render();
        var btn = UI.Button("")
            .Class("space-card")
            .TextLeft();

        lbl.WhenMounted(() =>
        {
            if (lbl.offsetWidth < lbl.scrollWidth)
            {
                btn.Tooltip(text);
            }
        });

        if (badge != null || (menuItems != null && menuItems.Any()))
        {
            var st = UI.HStack().AlignItemsCenter();
            if (badge != null)
                st.Add(badge);
            if (menuItems != null && menuItems.Any())
            {
                var sbc = new SidebarCommand(UIcons.MenuDots).HookToParentContextMenu().Tooltip(T.t("More")).OnClickMenu(() => menuItems);
                st.Add(sbc);
                btn.OnContextMenu((_, e) => sbc.RaiseOnClick(e));
            }

            stack.Add(st);
        }

        btn.ReplaceContent(stack);

        if (onClick != null)
        {
            btn.OnClickSpinWhile(() => onClick(),
                busyLabel: null,
                onError: (b, e) =>
                    UI.Toast().Error(e.Message)
            );
        }
        else
        {
            btn.OnClick(() => onClickAction());
        }

        return btn;
    }

    /// <summary>
    /// Owners get Edit, Share and Delete. Share appears only outside the desktop app and reads Edit
    /// Share once the space is shared. Users with Accessible access get only Leave Space, and
    /// nothing on the desktop app. Any other access value throws ArgumentOutOfRangeException.
    /// </summary>
    private static ISidebarItem[] SavedSearchCommands(SavedSearchSpaceMetadata savedSearchSpaceMetadata)
    {
        var commands = new List<ISidebarItem>();
        switch (savedSearchSpaceMetadata.Access)
        {
            case UserAccess.Own:
                {
                    commands.Add(new SidebarButton(icon: UIcons.Pencil, text: T.t("Edit"))
                        .OnClick(() =>
                        {
                            ShowEditSpaceModal(savedSearchSpaceMetadata).FireAndForget();
                            Tippy.HideAll();
                        }));
                    if (!App.IsDesktopApp)
                    {
                        commands.Add(new SidebarButton(icon: UIcons.Share, text: savedSearchSpaceMetadata.IsSharedSpace ? T.t("Edit Share") : T.t("Share"))
                            .OnClick(() =>
                            {
                                ShowShareSpaceModal(savedSearchSpaceMetadata.TaskUID, savedSearchSpaceMetadata.DisplayName, savedSearchSpaceMetadata.Icon).FireAndForget();
                                Tippy.HideAll();
                            }));
                    }
                    commands.Add(new SidebarButton(icon: UIcons.Trash, text: T.t("Delete"))
                        .Danger()
                        .OnClick(() =>
                        {
                            TriggerDeleteSpace(savedSearchSpaceMetadata);
                            Tippy.HideAll();
                        }));
                    break;
                }

            case UserAccess.Accessible:
                {
                    if (!App.IsDesktopApp)
                    {
                        commands.Add(new SidebarButton(icon: UIcons.SignOutAlt, text: T.t("Leave Space"))
                            .OnClick(() =>
                            {
                                Task.Run(async () =>
                                {
                                    // An empty reply means the user has left and open tooltips are
                                    // closed. Any text returned is shown as an information toast
                                    // instead.
                                    var onlyRemovedMine = await API.Share.RemoveOwnAccess(savedSearchSpaceMetadata.TaskUID);
                                    if (string.IsNullOrWhiteSpace(onlyRemovedMine))
                                    {
                                        Tippy.HideAll();
                                    }
                                    else
                                    {
                                        UI.Toast().Information(onlyRemovedMine);
                                    }
                                }).FireAndForget();
                            }));
                    }

                    break;
                }

            default:
                throw new ArgumentOutOfRangeException();
        }

        return commands.ToArray();
    }

    /// <summary>
    /// Same commands and access rules as SavedSearchCommands, but edit, share and delete act on a
    /// user-defined space.
    /// </summary>
    private static ISidebarItem[] UserSpaceCommands(UserDefinedSpaceMetadata userDefinedSpace)
    {
        var commands = new List<ISidebarItem>();
        switch (userDefinedSpace.Access)
        {
            case UserAccess.Own:
                {
                    commands.Add(new SidebarButton(icon: UIcons.Pencil, text: T.t("Edit"))
                        .OnClick(() =>
                        {
                            ShowEditSpaceModal(userDefinedSpace).FireAndForget();
                            Tippy.HideAll();
                        }));
                    if (!App.IsDesktopApp)
                    {
                        commands.Add(new SidebarButton(icon: UIcons.Share, text: userDefinedSpace.IsSharedSpace ? T.t("Edit Share") : T.t("Share"))
                            .OnClick(() =>
                            {
                                ShowShareSpaceModal(userDefinedSpace.TaskUID, userDefinedSpace.DisplayName, userDefinedSpace.Icon).FireAndForget();
                                Tippy.HideAll();
                            }));
                    }
                    commands.Add(new SidebarButton(icon: UIcons.Trash, text: T.t("Delete"))
                        .Danger()
                        .OnClick(() =>
                        {
                            TriggerDeleteSpace(userDefinedSpace);
                            Tippy.HideAll();
                        }));
                    break;
                }

            case UserAccess.Accessible:
                {
                    if (!App.IsDesktopApp)
                    {
                        commands.Add(new SidebarButton(icon: UIcons.SignOutAlt, text: T.t("Leave Space"))
                            .OnClick(() =>
                            {
                                Task.Run(async () =>
                                {
                                    var onlyRemovedMine = await API.Share.RemoveOwnAccess(userDefinedSpace.TaskUID);
                                    if (string.IsNullOrWhiteSpace(onlyRemovedMine))
                                    {
                                        Tippy.HideAll();
                                    }
                                    else
                                    {
                                        UI.Toast().Information(onlyRemovedMine);
                                    }
                                }).FireAndForget();
                            }));
                    }

                    break;
                }

            default:
                throw new ArgumentOutOfRangeException();
        }

        return commands.ToArray();
    }

    /// <summary>
    /// After OK, the delete request is sent without waiting for it. The view then navigates to the
    /// spaces root and shows the confirmation toast at once.
    /// </summary>
    internal static void TriggerDeleteSpace(SavedSearchSpaceMetadata space)
    {
        UI.Dialog(
            null,
            UI.TextBlock(T.t($"Delete the saved search '{space.DisplayName}'?\nNo results will be deleted."))
                .BreakSpaces()
        ).OkCancel(
            () =>
            {
                API.Spaces.DeleteSpace(space.TaskUID).FireAndForget();
                Router.Navigate(DefaultRoutes.Spaces.Root);
                UI.Toast().Information(T.t("Saved search deleted"));
            },
            null,
            okBtn => okBtn.Danger().SetText(T.t("Delete")));
    }

    /// <summary>
    /// Asks for confirmation, then deletes on a background task. If the server refuses with an
    /// error message starting with REMOVE_SPACE_FILES, a second dialog offers to delete the space
    /// together with its uploaded files.
    /// </summary>
    internal static void TriggerDeleteSpace(UserDefinedSpaceMetadata space)
    {
        var title = UI.TextBlock(T.t($"Delete space '{space.DisplayName}'?")).SemiBold();
        UI.Dialog(
            UI.TextBlock(T.t($"No space content content will be deleted.")).BreakSpaces(),
            title
        ).OkCancel(
            () => Task.Run(DeleteSpace).FireAndForget(),
            null,
            okBtn => okBtn.Danger().SetText(T.t("Delete")));
        // The method ends here; the local functions below are reached only from the dialog
        // callbacks.
        return;

        // Opens a search over the files of the space. Starting from the space UID, the query
        // follows _AccessGroup via _OwnedBy, then _FileEntry via _Owns, with int.MaxValue as the
        // take limit.
        void ShowSpaceContentModal()
        {
            UI.Modal(T.t($"Files uploaded to space '{space.DisplayName}'"))
                .W(80.vw())
                .H(80.vh())
                .Content(UI.SearchArea(true).OnSearch(sr => sr.WithTargetQuery(
                    API.Query.StartAt(new[] { space.TaskUID })
                        .Out("_AccessGroup", "_OwnedBy")
                        .Out("_FileEntry", "_Owns")
                        .Take(int.MaxValue))))
                .Show();
        }

        async Task DeleteSpace()
        {
            try
            {
                // After a successful delete, the view leaves the deleted space for the spaces
                // root.
                await API.Spaces.DeleteSpace(space.TaskUID);
                Router.Navigate(DefaultRoutes.Spaces.Root);
                UI.Toast().Information(T.t("Space deleted"));
            }
            catch (Exception e)
            {
                // Only the REMOVE_SPACE_FILES prefix leads to the second dialog; any other failure
                // becomes an error toast.
                if (e.Message.StartsWith("REMOVE_SPACE_FILES"))
                {
                    var confirm = await UI.Dialog(
                            UI.VStack()
                                .AlignItemsCenter()
                                .JustifyContent(ItemJustify.Center)
                                .Children(
                                    UI.HStack()
                                        .AlignItemsCenter()
                                        .Children(
                                            UI.Icon(UIcons.TriangleWarning, size: TextSize.Large, color: "orange"),
                                            UI.TextBlock("Files that were uploaded to this space are also delete if the space is deleted.").PL(8).Wrap()),
                                    UI.Button("").SetIcon(UIcons.Search).SetText(T.t("View uploaded Space Content")).OnClick(ShowSpaceContentModal)
                                ),
                            UI.TextBlock(T.t($"Delete space '{space.DisplayName}' and it's uploaded Files?")).SemiBold()
                        )
                        .OkCancelAsync(okBtn => okBtn.Danger()
                            .SetIcon(UIcons.Trash)
                            .SetText(T.t("Delete all Files"))
                        );

                    // Cancelling keeps the space. Only OkSubmit deletes the space with its
                    // uploaded files and then navigates to the root.
                    if (confirm == Dialog.Response.OkSubmit)
                    {
                        await API.Spaces.DeleteSpaceAndUploadedFiles(space.TaskUID);
                        Router.Navigate(DefaultRoutes.Spaces.Root);
                        UI.Toast().Success(T.t("Space and uploaded files deleted"));
                    }

                    return;
                }

                UI.Toast().Error(e.Message);
            }
        }
    }

    /// <summary>
    /// Each change cancels the pending render and schedules a new one 1000 ms later with the latest
    /// snapshot. Three changes 300 ms apart therefore give a single render about one second after
    /// the last change.
    /// </summary>
    private void DebounceRenderView(IReadOnlyDictionary<UID.UID128, ISpaceMetadata> spaceDict)
    {
        window.clearTimeout(debounceSpacesChange);
        debounceSpacesChange = window.setTimeout(_ => RenderView(spaceDict), 1000);
    }

    /// <summary>
    /// Completes synchronously: it hides tooltips and opens the saved-search editor directly.
    /// </summary>
    private static async Task ShowEditSpaceModal(SavedSearchSpaceMetadata space)
    {
        Tippy.HideAll();
        SavedSearchModal.ShowUpdateSavedSearchModal(space);
    }

    /// <summary>
    /// Loads the current content of the space before opening the editor, so the modal appears only
    /// after that request returns.
    /// </summary>
    private static async Task ShowEditSpaceModal(UserDefinedSpaceMetadata space)
    {
        Tippy.HideAll();
        var spaceContent = await API.Spaces.ListSpaceContent(space.TaskUID);
        SpaceEditorModal.EditSpaceModal(space, spaceContent);
    }

    /// <summary>
    /// Returns before the modal opens. The work runs on a fire-and-forget task that marks the space
    /// shared, lists its members and admins, and passes callbacks that map each modal action to the
    /// matching share API call.
    /// </summary>
    internal static async Task ShowShareSpaceModal(UID.UID128 spaceUID, string displayName, string? icon)
    {
        Tippy.HideAll();
        Task.Run(async () =>
        {
            // Opening the share dialog already calls MakeShared, before any user is added. The
            // last callback passed to the modal calls MakePrivate.
            await API.Share.MakeShared(spaceUID);
            var access = await API.Share.ListAccess(spaceUID);

            ShareModal.ShowShareModal(displayName, icon, access.Members, access.Admins,
                async users =>
                {
                    await API.Share.AddUserAccess(spaceUID, users.Select(u => u.Node.UID).ToArray());
                },
                async userUID =>
                {
                    await API.Share.RemoveAccess(spaceUID, userUID);
                },
                async userUID =>
                {
                    await API.Share.RemoveAdmin(spaceUID, userUID);
                },
                async userUID =>
                {
                    await API.Share.GrantAdmin(spaceUID, userUID);
                },
                async () =>
                {
                    await API.Share.MakePrivate(spaceUID);
                },
                new ShareModal.ShareSpaceModalString()
            );
        }).FireAndForget();
    }

    /// <summary>
    /// Shows a progress modal while the export downloads and hides it after the download call
    /// returns.
    /// </summary>
    private static async Task TriggerDownloadSpaceContent(UID.UID128 taskUID)
    {
        Tippy.HideAll();
        var pm = UI.ProgressModal().Title("Exporting content, please wait...").Show();
        await API.Spaces.DownloadSpace(taskUID);
        pm.Hide();
    }

    /// <summary>
    /// Puts a data connector's sidebar item in its preferred section and falls back when that
    /// section is null. Mail types go to inbox, then apps, then spaces. Calendars go to calendar,
    /// then apps, then spaces. RSS goes to rss, then spaces. All other types go to apps, then
    /// spaces. If every candidate is null, the item is not added.
    /// </summary>
    private static void AddToRightPlace(UserDataConnectorTask task, ScheduledTaskType taskType, SidebarButton sidebarItem, SidebarNav? appsNav, SidebarNav? rssNav, SidebarNav? inboxNav,
        SidebarNav? calendarNav, SidebarNav? spacesNav)
    {
        switch (taskType)
        {
            case ScheduledTaskType.EmailArchive:
            case ScheduledTaskType.EmailLiveMailbox:
            case ScheduledTaskType.GoogleWorkspaceEmailLiveMailbox:
            case ScheduledTaskType.Exchange365OnlineMailbox:
            case ScheduledTaskType.Exchange365LocalMailbox:
            case ScheduledTaskType.ExchangeOnline:
            {
                if (inboxNav != null)
                {
                    inboxNav.Add(sidebarItem);
                }
                else if (appsNav != null)
                {
                    appsNav.Add(sidebarItem);
                    // Whenever an item is placed under apps, the apps header is given a click
                    // handler that toggles it.
                    appsNav.OnClick(() => appsNav.Toggle());
                }
                else
                {
                    spacesNav?.Add(sidebarItem);
                }

                break;
            }
            case ScheduledTaskType.Calendar:
            case ScheduledTaskType.ExchangeAppointmentsOnline:
            {
                if (calendarNav != null)
                {
                    calendarNav.Add(sidebarItem);
                }
                else if (appsNav != null)
                {
                    appsNav.Add(sidebarItem);
                    appsNav.OnClick(() => appsNav.Toggle());
                }
                else
                {
                    spacesNav?.Add(sidebarItem);
                }

                break;
            }
            case ScheduledTaskType.RssTask:
            {
                if (rssNav != null)
                {
                    rssNav.Add(sidebarItem);
                }
                else
                {
                    spacesNav?.Add(sidebarItem);
                }

                break;
            }
            case ScheduledTaskType.ExchangeToRedmineProjectTask:
            case ScheduledTaskType.RedmineProjectToExchangeTask:
            {
                if (appsNav != null)
                {
                    appsNav.Add(sidebarItem);
                    appsNav.OnClick(() => appsNav.Toggle());
                }
                else
                {
                    spacesNav?.Add(sidebarItem);
                }

                break;
            }
            default:
            {
                if (appsNav != null)
                {
                    appsNav.Add(sidebarItem);
                    appsNav.OnClick(() => appsNav.Toggle());
                }
                else
                {
                    spacesNav?.Add(sidebarItem);
                }

                break;
            }
        }
    }

    /// <summary>
    /// Applies a single websocket update. The entry is written only when its TaskUID is new or its
    /// TaskHash differs, so an unchanged update leaves the dictionary untouched. Metadata types
    /// other than the four matched here fall through without effect.
    /// </summary>
    internal static void UpdateSpace(ISpaceMetadata spaceMetadata)
    {
        switch (spaceMetadata)
        {
            case UserDataConnectorTask task:
            {
                // only add space if not exists or has changed
                if (!Spaces.ContainsKey(task.TaskUID) || Spaces[task.TaskUID].TaskHash != task.TaskHash)
                {
                    Spaces[task.TaskUID] = task;
                }

                break;
            }
            case UserDefinedSpaceMetadata userDefinedSpace:
            {
                // only add space if not exists or has changed
                if (!Spaces.ContainsKey(userDefinedSpace.TaskUID) || Spaces[userDefinedSpace.TaskUID].TaskHash != userDefinedSpace.TaskHash)
                {
                    Spaces[userDefinedSpace.TaskUID] = userDefinedSpace;
                }

                break;
            }
            case FolderInfo folderInfo:
            {
                if (!Spaces.ContainsKey(folderInfo.TaskUID) || Spaces[folderInfo.TaskUID].TaskHash != folderInfo.TaskHash)
                {
                    Spaces[folderInfo.TaskUID] = folderInfo;
                }

                break;
            }
            case EmailArchiveSpaceMetadata emailArchiveSpace:
            {
                if (!Spaces.ContainsKey(emailArchiveSpace.TaskUID) || Spaces[emailArchiveSpace.TaskUID].TaskHash != emailArchiveSpace.TaskHash)
                {
                    Spaces[emailArchiveSpace.TaskUID] = emailArchiveSpace;
                }

                break;
            }
        }
    }

    /// <summary>
    /// Connects the sidebar sections to the Spaces dictionary. It records which sections exist for
    /// the hub view, rebuilds every section on each change while the sidebar is mounted, and
    /// subscribes to status messages on the websocket.
    /// </summary>
    internal static void LoadToSidebar(Sidebar sidebar, SidebarNav? computerNav, SidebarNav? inboxNav, SidebarNav? calendarNav, SidebarNav? appsNav, SidebarNav? spacesNav, SidebarNav? rssNav, App.Sidebar.RefreshTracker sidebarRefreshSelectionItems)
    {
        // Recorded before any rebuild, so the hub view can leave out entries these sections show.
        _hasComputerNav = computerNav != null;
        _hasInboxNav = inboxNav != null;
        _hasAppsNav = appsNav != null;

        // Performs a full rebuild. Every section and the selection tracker are cleared first, then
        // each entry is added to its section by type, and the selection is refreshed at the end.
        void JustOnceSpacesUpdateForSidebar(IReadOnlyDictionary<UID.UID128, ISpaceMetadata> spacesDict)
        {
            var data = spacesDict.Values;
            inboxNav?.Clear();
            calendarNav?.Clear();
            appsNav?.Clear();
            rssNav?.Clear();
            spacesNav?.Clear();
            computerNav?.Clear();

            sidebarRefreshSelectionItems.Reset();
            // The apps header's default click opens the connect page. AddToRightPlace also assigns
            // a toggle click whenever it places an item under apps.
            appsNav?.OnClick(() => Router.Navigate(DefaultRoutes.Spaces.AppsConnect));
            // The RSS section is shown only if some data connector has TaskTypeName RssTask;
            // otherwise it is collapsed.
            var hasRss = spacesDict.Values.Any(s => s is UserDataConnectorTask { TaskTypeName: "RssTask" });
            if (hasRss)
            {
                rssNav?.Show();
            }
            else
            {
                rssNav?.Collapse();
            }

            var fsItems = new List<FolderInfo>();
            var emailSpacesItems = new List<EmailArchiveSpaceMetadata>();
            foreach (var spaceMetadata in data)
            {
                switch (spaceMetadata)
                {
                    case FolderInfo fsTask:
                    {
                        // One item per RootFolderUID, as in the hub view; later folders with the
                        // same root are only recorded.
                        if (!fsItems.Any(e => e.RootFolderUID.Equals(fsTask.RootFolderUID)))
                        {
                            var commands = new[]
                            {
                                new SidebarCommand(UIcons.ArrowSquareUpRight)
                                    .Tooltip(T.t("Open externally"))
                                    .OnClick(() => API.Files.TryOpenLocalFolder(fsTask.RootFolderUID)),
                                new SidebarCommand(UIcons.MenuDots)
                                    .HookToParentContextMenu()
                                    .Tooltip(T.t("More"))
                                    .OnClickMenu(() => new ISidebarItem[]
                                    {
                                        new SidebarButton("SPACE_FOLDER_REFRESH_" + (string)fsTask.RootFolderUID,
                                                UIcons.Refresh, T.t("Check for updates"))
                                            .OnClick(() =>
                                            {
                                                // Check for updates forces a sync of the root
                                                // folder. Remove opens the sync folder modal instead
                                                // of deleting anything directly.
                                                API.Scheduling.ForceFolderSync(fsTask.RootFolderUID).FireAndForget();
                                                Tippy.HideAll();
                                            }),

                                        new SidebarButton("SPACE_FOLDER_REMOVE_" + (string)fsTask.RootFolderUID, UIcons.Trash,
                                                T.t("Remove"))
                                            .Danger()
                                            .OnClick(() =>
                                            {
                                                new SyncFolderModal().Show();
                                                Tippy.HideAll();
                                            })
                                    })
                            };
                            // The id joins the task UID, root UID, path and external link, so
                            // items that differ in any of these get distinct ids.
                            var id = "FOLDER_" + (string)fsTask.TaskUID + (string)fsTask.RootFolderUID + "_" + fsTask.FullPath + "_" + fsTask.ExternalLink;
                            SidebarButton folderItem;
                            if (!string.IsNullOrEmpty(fsTask.Icon))
                            {
                                folderItem = new SidebarButton(id, FontAwesome.AppendStyle(fsTask.Icon), fsTask.DisplayName, commands);
                            }
                            else
                            {
                                // Falls back to the generic Folder image when the folder type has
                                // no image entry.
                                var image = _FolderRenderer.FolderTypeImage.TryGetValue(fsTask.Type, out var typeImage)
                                    ? typeImage
                                    : _FolderRenderer.FolderTypeImage[FolderType.Folder];
                                folderItem = new SidebarButton(id, new ImageIcon(image), fsTask.DisplayName, commands);
                            }

                            folderItem.OnClick(() => Router.Navigate(DefaultRoutes.Spaces.ForLocalFolderSpace(fsTask.RootFolderUID, fsTask.RootFolderUID)));
                            sidebarRefreshSelectionItems.Add(() => folderItem.IsSelected = window.location.hash.Contains((string)fsTask.RootFolderUID));
                            computerNav?.Add(folderItem);
                        }

                        fsItems.Add(fsTask);
                        break;
                    }
                    case EmailArchiveSpaceMetadata task:
                    {
                        // One item per root folder. The id is EMAIL_ARCHIVE_SPACE_ plus the task
                        // UID, and the label and icon come from the display data for the task's
                        // Source.
                        if (!emailSpacesItems.Any(e => e.RootFolderUID.Equals(task.RootFolderUID)))
                        {
                            var commands = new[]
                            {
                                new SidebarCommand(UIcons.MenuDots)
                                    .HookToParentContextMenu()
                                    .Tooltip(T.t("More"))
                                    .OnClickMenu(() => new ISidebarItem[]
                                    {
                                        new SidebarButton(icon: UIcons.Refresh,
                                                text: T.t("Check for Updates"))
                                            .OnClick(() =>
                                            {
                                                Tippy.HideAll();
                                                // Starts an immediate run in the background and
                                                // shows the toast without waiting for the run to
                                                // finish.
                                                API.DataSources
                                                    .RunImmediately(task.TaskUID)
                                                    .FireAndForget();

                                                UI.Toast().Success(T.t("Checking for new data in the background"));
                                                if (window.location.href.Contains((string)task.TaskUID))
                                                {
                                                    // while searching, allow to reload the search
                                                    Router.Navigate(window.location.href, true);
                                                }
                                            }),
                                        new SidebarButton(icon: UIcons.Settings, text: T.t("Manage"))
                                            .OnClick(() =>
                                            {
                                                new ConfigOutlookPSTArchivesModal().Show();
                                                Tippy.HideAll();
                                            })
                                    })
                            };

                            var emailSid = Sources.GetSourceDisplay(task.Source);
                            var sidebarItem = ToSidebarItem("EMAIL_ARCHIVE_SPACE_" + (string)task.TaskUID, emailSid, DefaultRoutes.Spaces.ForEmailArchiveSpace(task.TaskUID, task.RootFolderUID, null), false, false, commands);
                            // Selected when the URL hash contains this task's UID.
                            sidebarRefreshSelectionItems.Add(() => sidebarItem.IsSelected = emailSpacesItems.Any(e => window.location.hash.Contains((string)task.TaskUID)));

                            inboxNav?.Add(sidebarItem);
                        }

                        emailSpacesItems.Add(task);
                        break;
                    }
                    // Only tasks with NoSpace false match here. Tasks with NoSpace true reach the
                    // default case and get no item.
                    case UserDataConnectorTask {NoSpace: false} task:
                    {
                        // An unrecognized TaskTypeName throws. That stops this rebuild before the
                        // remaining entries and RefreshSelected are processed.
                        ScheduledTaskType taskType =
                            UserDataConnectorTask.MaybeGetTaskType(task.TaskTypeName) ??
                            throw new ArgumentException("TaskTypeName", T.t("unknown task type"));

                        // The display data is looked up by the task's DisplayName, whereas email
                        // archives look it up by Source.
                        var sourceDisplay = Sources.GetSourceDisplay(task.DisplayName);
                        string url;
                        switch (taskType)
                        {
                            case ScheduledTaskType.Calendar:
                            case ScheduledTaskType.ExchangeAppointmentsOnline:
                                // Calendar types open the calendar route for the app; all other
                                // types open the spaces app route.
                                url = DefaultRoutes.Calendar.ForApp(task.TaskUID);
                                break;
                            case ScheduledTaskType.RssTask:
                                // An RSS feed uses its own Image only when the generic display
                                // image is the RSS icon, that is, when it ends with rss.svg.
                                if (!string.IsNullOrEmpty(task.Image) && sourceDisplay.Image.EndsWith("rss.svg"))
                                {
                                    sourceDisplay.Image = task.Image;
                                }

                                url = DefaultRoutes.Spaces.ForApp(task.TaskUID);
                                break;
                            default:
                                url = DefaultRoutes.Spaces.ForApp(task.TaskUID);
                                break;
                        }

                        // Locked auth marks the item as being removed: it shows a busy trash
                        // command and does not navigate. Unknown auth shows the reauthorization
                        // warning badge.
                        var sidebarItem = ToSidebarItem("DATA_CONNECTOR_" + (string)task.TaskUID, sourceDisplay, url, task.AuthState == AuthState.Locked, task.AuthState == AuthState.Unknown,
                            new[]
                            {
                                new SidebarCommand(UIcons.MenuDots)
                                    .HookToParentContextMenu()
                                    .Tooltip(T.t("More"))
                                    .OnClickMenu(() => new ISidebarItem[]
                                    {
                                        new SidebarButton(icon: UIcons.Refresh,
                                                text: T.t("Check for Updates"))
                                            .OnClick(() =>
                                            {
                                                Tippy.HideAll();
                                                API.DataSources.RunImmediately(task.TaskUID).FireAndForget();

                                                UI.Toast().Success(T.t("Checking for new data in the background"));
                                                if (window.location.href.Contains((string)task.TaskUID))
                                                {
                                                    // while searching, allow to reload the search
                                                    Router.Navigate(window.location.href, true);
                                                }
                                            }),
                                        new SidebarButton(icon: UIcons.Settings, text: T.t("Manage"))
                                            .OnClick(() =>
                                            {
                                                AppEditModal.ShowAppSpaceEditorModal(task);
                                                Tippy.HideAll();
                                            })
                                    })
                            });
                        // Matching on the hash prefix means sub-routes of the app also select the
                        // item.
                        sidebarRefreshSelectionItems.Add(() => sidebarItem.IsSelected = window.location.hash.StartsWith(url));

                        AddToRightPlace(task, taskType, sidebarItem, appsNav, rssNav, inboxNav, calendarNav, spacesNav);
                        break;
                    }
                    case SavedSearchSpaceMetadata fTask:
                    {
                        var url = DefaultRoutes.Spaces.ForSavedSearchSpace(fTask.TaskUID);
                        var commands = new SidebarCommand[]
                        {
                            new SidebarCommand(UIcons.MenuDots)
                                .HookToParentContextMenu()
                                .Tooltip(T.t("More"))
                                .OnClickMenu(() => SavedSearchCommands(fTask))
                        };
                        SidebarBadge badge = null;
                        if (fTask.NewItemsCount > 0)
                        {
                            badge = new SidebarBadge("+" + fTask.NewItemsCount.ToString("n0")).Background("var(--tss-sidebar-background-color)").Foreground("var(--tss-sidebar-foreground-color)");
                        }

                        // The shared marker is assigned after the count badge, so a shared saved
                        // search shows the users badge even when it has new items. The hub view
                        // gives priority the other way round.
                        if (fTask.IsSharedSpace)
                        {
                            badge = new SidebarBadge(null, UIcons.Users)
                                .SemiTransparent().Background("var(--tss-sidebar-background-color)").Foreground("var(--tss-sidebar-foreground-color)");
                        }

                        var sidebarItem = string.IsNullOrWhiteSpace(fTask.Image)
                            ? SidebarItem("SAVED_SEARCH_" + (string)fTask.TaskUID, new ConstantObservable<string>(fTask.DisplayName), fTask.FaIcon, url, badge, commands, keepRawName: true)
                            : SidebarItemImage("SAVED_SEARCH_" + (string)fTask.TaskUID, new ConstantObservable<string>(fTask.DisplayName), fTask.Image, url, badge, commands, keepRawName: true);
                        sidebarRefreshSelectionItems.Add(() => sidebarItem.IsSelected = window.location.hash.StartsWith(url));

                        // Dates in the year 2000 or earlier, such as a default value, are treated
                        // as unset, and the tooltip then shows only the name.
                        if (fTask.LastUpdateDate is { Year: > 2000 })
                        {
                            sidebarItem.Tooltip(
                                T.t(
                                    $"{fTask.DisplayName}\nLast updated {fTask.LastUpdateDate.Value.Humanize()}"));
                        }
                        else
                        {
                            sidebarItem.Tooltip(fTask.DisplayName);
                        }

                        // Only spaces that use an icon rather than an image, and that the user
                        // owns, get the emoji picker on the icon.
                        if (string.IsNullOrWhiteSpace(fTask.Image))
                        {
                            if (fTask.Access == UserAccess.Own)
                            {
                                sidebarItem.OnOpenIconClick((icon, ev) =>
                                {
                                    EmojiSelector.ShowAsTooltip(icon, selected =>
                                    {
                                        // The picker reads the saved search again before saving,
                                        // so only Icon changes relative to the current server
                                        // copy. The new icon is stored as "ec " followed by the
                                        // chosen value.
                                        Task.Run(async () =>
                                        {
                                            var savedSearchSpaceMetadata = await API.Spaces.GetSavedSearchSpace(fTask.TaskUID);
                                            savedSearchSpaceMetadata.Icon = $"ec {selected}";
                                            await API.Spaces.UpdateSavedSearchSpace(savedSearchSpaceMetadata.TaskUID, savedSearchSpaceMetadata);
                                        }).FireAndForget();
                                    });
                                });
                            }
                        }

                        spacesNav?.Add(sidebarItem);
                        break;
                    }

                    case UserDefinedSpaceMetadata task:
                    {
                        var url = DefaultRoutes.Spaces.ForUserSpace(task.TaskUID);
                        var id = "USER_SPACE_" + (string)task.TaskUID;
                        var commands = new SidebarCommand[]
                        {
                            new SidebarCommand(UIcons.MenuDots)
                                .HookToParentContextMenu()
                                .Tooltip(T.t("More"))
                                .OnClickMenu(() => UserSpaceCommands(task))
                        };
                        SidebarBadge badge = null;
                        if (task.IsSharedSpace)
                        {
                            badge = new SidebarBadge(null, UIcons.Users)
                                .SemiTransparent().Background("var(--tss-sidebar-background-color)").Foreground("var(--tss-sidebar-foreground-color)");
                        }
                        var sidebarItem = string.IsNullOrWhiteSpace(task.Image)
                            ? SidebarItem(id, new ConstantObservable<string>(task.DisplayName), task.FaIcon, url, badge, commands, keepRawName: true)
                            : SidebarItemImage(id, new ConstantObservable<string>(task.DisplayName), task.Image, url, badge, commands, keepRawName: true);
                        sidebarRefreshSelectionItems.Add(() => sidebarItem.IsSelected = window.location.hash.StartsWith(url));

                        // User spaces always use their full name as tooltip, while saved searches
                        // add the time of their last update.
                        sidebarItem.Tooltip(task.DisplayName);

                        if (string.IsNullOrWhiteSpace(task.Image))
                        {
                            if (task.Access == UserAccess.Own)
                            {
                                sidebarItem.OnOpenIconClick((icon, ev) =>
                                {
                                    EmojiSelector.ShowAsTooltip(icon, selected =>
                                    {
                                        Task.Run(async () =>
                                        {
                                            // Same read-again-then-save approach as for saved
                                            // searches, using the user space API.
                                            var userDefinedSpace = await API.Spaces.Get(task.TaskUID);
                                            userDefinedSpace.Icon = $"ec {selected}";
                                            await API.Spaces.UpdateSpace(userDefinedSpace.TaskUID, userDefinedSpace);
                                        }).FireAndForget();
                                    });
                                });
                            }
                        }

                        spacesNav?.Add(sidebarItem);

                        // Owned user spaces accept dropped search results. Each dropped node is
                        // added to the space's collection and unselected in the results list.
                        if (task.Access == UserAccess.Own)
                        {
                            sidebarItem.OnRendered(renderedComponent =>
                            {
                                MakeDropTarget(renderedComponent, nodes =>
                                {
                                    foreach (var node in nodes)
                                    {
                                        API.Spaces.AddToCollection(task.TaskUID, node.UID).FireAndForget();
                                        RenderedSearchResult.UnselectAny(node.UID);
                                    }
                                });
                            });
                        }

                        break;
                    }

                    default:
                        break;
                }
            }

            // Refreshes the selection once all items and their checks are registered.
            App.Sidebar.RefreshSelected();
        }

        // Observes Spaces only while the sidebar is mounted. On removal it stops observing and
        // registers itself again, so a later remount subscribes anew instead of leaving the
        // sidebar stale.
        void ObserveWhileMounted(IComponent element)
        {
            element.WhenMounted(() =>
            {
                Spaces.Observe(JustOnceSpacesUpdateForSidebar);
                element.WhenRemoved(() =>
                {
                    Spaces.StopObserving(JustOnceSpacesUpdateForSidebar);
                    ObserveWhileMounted(element);
                });
            });
        }

        // Observation starts when the sidebar is first mounted.
        ObserveWhileMounted(sidebar);

        // An empty status message refreshes UI settings and reloads all data. A message equal to a
        // fixed value is ignored. Anything else is parsed as a SpaceUpdate and applied through
        // UpdateSpace.
        API.Websocket.Subscribe(sidebar, SocketMsgType.StatusUpdate, msg =>
        {
            if (string.IsNullOrWhiteSpace(msg))
            {
                try
                {
                    App.RefreshUISettings(true, true, false).FireAndForget();
                    LoadDataAsync().FireAndForget();
                }
                catch (Exception e)
                {
                    H5.Core.dom.console.error($"failed to deserialize message status: {msg}");
                    H5.Core.dom.console.error(e);
                }

                return;
            }

            // A message equal to this fixed value is dropped before any parsing.
            if (msg == "cLipBoARdTaSk111111111")
            {
                return;
            }

            var spaceUpdate = SpaceUpdate.FromJson(msg);
            UpdateSpace(spaceUpdate.Content);
        });
    }

    /// <summary>
    /// Turns an element into a drop zone for dragged search results, using CSS classes and DOM drag
    /// handlers. Each handler first checks RenderedSearchResult.Dragging, so other drags are
    /// ignored.
    /// </summary>
    public static void MakeDropTarget(HTMLElement element, Action<Node[]> onDrop)
    {
        element.classList.add("space-drop-target");
        // Stopping the dragover and dragenter events lets the element accept a drop under the HTML
        // drag-and-drop model. The highlight class marks the target under the pointer.
        element.ondragover = (e) =>
        {
            if (RenderedSearchResult.Dragging != null)
            {
                e.StopEvent();
                element.classList.add("drag-is-over-space");
                e.As<DragEvent>().dataTransfer.dropEffect = "move";
            }
        };
        element.ondragenter = e =>
        {
            if (RenderedSearchResult.Dragging != null)
            {
                e.StopEvent();
            }
        };
        element.ondragleave = e =>
        {
            if (RenderedSearchResult.Dragging != null)
            {
                element.classList.remove("drag-is-over-space");
            }
        };
        element.ondrop = e =>
        {
            if (RenderedSearchResult.Dragging != null)
            {
                element.classList.add("drag-is-over-space-dropped");
                var doubleTrue = true; // avoid parent and child both receiving events

                // only if not child of self
                if (RenderedSearchResult.DraggingFrom?.Render() is { } draggingFrom)
                {
                    // A drop onto the drag source, one of its ancestors or one of its descendants
                    // is ignored, so a result dragged inside its own container is not added.
                    if (element == draggingFrom || element.contains(draggingFrom) || draggingFrom.contains(element))
                    {
                        doubleTrue = false;
                    }
                }

                if (doubleTrue)
                {
                    // The dragged nodes are passed to onDrop once, as one array.
                    var nodes = RenderedSearchResult.Dragging!;
                    onDrop(nodes);

                    // Extra behaviour on desktop, only on the inboxes or home routes:
                    // Ctrl-dragging a file entry whose source mentions Outlook, Gmail or Email
                    // also archives that email.
                    if (App.IsDesktopApp)
                    {
                        foreach (var node in nodes)
                        {
                            if (!window.location.href.Contains("#/inboxes") && !window.location.href.Contains("#/home"))
                            {
                                continue;
                            }

                            if (RenderedSearchResult.CtrlDragging && node.Type == "_FileEntry" && node.TryGetSource(out string source) && (source.Contains("Outlook") || source.Contains("Gmail") || source.Contains("Email")))
                            {
                                FileEntryRendererForEmail.ArchiveEmail(node).FireAndForget();
                            }
                        }
                    }
                }

                // Both drop classes are removed 500 ms after any drop during a search-result drag,
                // including a drop that was ignored.
                window.setTimeout(_ =>
                {
                    element.classList.remove("drag-is-over-space");
                    element.classList.remove("drag-is-over-space-dropped");
                }, 500);
            }
        };
    }

    /// <summary>
    /// Builds a data connector item. While currentlyRemovingUser is set, the default commands are
    /// replaced by a single busy trash marker, clicks do not navigate and the commands stay
    /// visible. reauthRequired adds an orange warning badge. A non-blank Icon is preferred over the
    /// Image, and the name passes through Sources.FormatDisplayName.
    /// </summary>
    private static SidebarButton ToSidebarItem(string identifier, SourceDisplayData sourceDisplayData, string url, bool currentlyRemovingUser, bool reauthRequired, SidebarCommand[] defaultCommands)
    {
        var authBusyCommands = currentlyRemovingUser
            ? new[]
            {
                new SidebarCommand(UIcons.Trash).Danger().Tooltip("Removing app data, this might take a few minutes...")
            }
            : defaultCommands;

        SidebarBadge badge;
        if (reauthRequired)
        {
            badge = new SidebarBadge(null, UIcons.TriangleWarning, TextSize.Medium)
                .Style(s => s.color = "orange");
        }
        else
        {
            badge = null;
        }

        SidebarButton sidebarItem;
        if (!string.IsNullOrWhiteSpace(sourceDisplayData.Icon))
        {
            sidebarItem = new SidebarButton (
                identifier,
                icon: sourceDisplayData.Icon,
                badge: badge,
                text: Sources.FormatDisplayName(sourceDisplayData.DisplayName),
                items: authBusyCommands
            );
        }
        else
        {
            sidebarItem = new SidebarButton (
                identifier,
                icon: new ImageIcon(sourceDisplayData.Image),
                badge: badge,
                text: Sources.FormatDisplayName(sourceDisplayData.DisplayName),
                items: authBusyCommands
            );
        }

        if (!currentlyRemovingUser)
        {
            sidebarItem.OnClick(() => Router.Navigate(url));
        }
        else
        {
            sidebarItem.CommandsAlwaysVisible();
        }

        return sidebarItem;
    }

    /// <summary>
    /// Builds a sidebar button that navigates on click and whose label follows nameObs. The first
    /// value is split now, and later values update both text and tooltip through
    /// ObserveFutureChanges.
    /// </summary>
    internal static SidebarButton SidebarItem(string identifier, IObservable<string> nameObs, string icon, string url, SidebarBadge badge, SidebarCommand[] commands, bool keepRawName = false)
    {
        SplitSpaceName(nameObs.Value, keepRawName, out var name, out var tooltip);
        var sbbtn = new SidebarButton(
                identifier,
                icon: icon,
                text: name,
                badge: badge,
                items: commands
            )
            .OnClick(() => Router.Navigate(url))
            .Tooltip(tooltip);

        nameObs.ObserveFutureChanges(v =>
        {
            SplitSpaceName(v, keepRawName, out var name, out var tooltip);
            sbbtn.SetText(name).Tooltip(tooltip);
        });
        return sbbtn;
    }

    /// <summary>
    /// Emoji overload with the same labelling and navigation as the string-icon version.
    /// </summary>
    internal static SidebarButton SidebarItem(string identifier, IObservable<string> nameObs, Tesserae.Emoji emoji, string url, SidebarBadge badge, SidebarCommand[] commands, bool keepRawName = false)
    {
        SplitSpaceName(nameObs.Value, keepRawName, out var name, out var tooltip);
        var sbbtn = new SidebarButton(
                identifier,
                icon: emoji,
                text: name,
                badge: badge,
                items: commands
            )
            .OnClick(() => Router.Navigate(url))
            .Tooltip(tooltip);

        nameObs.ObserveFutureChanges(v =>
        {
            SplitSpaceName(v, keepRawName, out var name, out var tooltip);
            sbbtn.SetText(name).Tooltip(tooltip);
        });
        return sbbtn;
    }

    /// <summary>
    /// Image overload that wraps the image in an ImageIcon; badge may be null here.
    /// </summary>
    internal static SidebarButton SidebarItemImage(string identifier, IObservable<string> nameObs, string image, string url, SidebarBadge? badge, SidebarCommand[] commands, bool keepRawName = false)
    {
        SplitSpaceName(nameObs.Value, keepRawName, out var name, out var tooltip);
        var sbbtn = new SidebarButton(
                identifier,
                icon: new ImageIcon(image),
                text: name,
                badge: badge,
                items: commands
            )
            .OnClick(() => Router.Navigate(url))
            .Tooltip(tooltip);

        nameObs.ObserveFutureChanges(v =>
        {
            SplitSpaceName(v, keepRawName, out var name, out var tooltip);
            sbbtn.SetText(name).Tooltip(tooltip);
        });
        return sbbtn;
    }

    /**
     * To display as subitems in sidebar, normal text otherwise
     */
    private static void SplitSpaceName(string input, bool keepRawName, out string name, out string? tooltip)
    {
        // With keepRawName set, the whole input is the name and no tooltip is produced.
        if (keepRawName)
        {
            name = input;
            tooltip = null;
        }
        else
        {
            tooltip = null;
            var modified = input;
            // Otherwise a '(' after the first character splits the input. For "Inbox (Work)", pos
            // is 6. The tooltip is the text from index 7 up to the last character, "Work". The
            // name is the text before index 5, "Inbox", which drops the space before '('. Input
            // with no '(' is kept whole.
            var pos = modified.IndexOf('(');
            if (pos > 0)
            {
                tooltip = modified[(pos + 1)..^1];
                modified = modified[0..(pos - 1)];
            }

            name = modified;
        }
    }

    /// <summary>
    /// Returns the data connector tasks whose type name maps to Calendar or
    /// ExchangeAppointmentsOnline. Unknown type names give null, match no case and are excluded.
    /// </summary>
    public static UserDataConnectorTask[] GetCalendarTasks()
    {
        return Spaces.Where(s =>
        {
            if (s.Value is UserDataConnectorTask task)
            {
                var taskType = UserDataConnectorTask.MaybeGetTaskType(task.TaskTypeName);
                switch (taskType)
                {
                    case ScheduledTaskType.Calendar:
                    case ScheduledTaskType.ExchangeAppointmentsOnline:
                        return true;
                }
            }

            return false;
        }).Select(t => (UserDataConnectorTask)t.Value).ToArray();
    }

    /// <summary>
    /// Builds a compact label. An Image takes priority; otherwise FaIcon is used when Icon is
    /// non-blank; otherwise there is no visual. The name follows with left padding.
    /// </summary>
    public static IComponent TinySpaceLabel(UserDefinedSpaceMetadata spaceMetadata)
    {
        IComponent image;
        if (!string.IsNullOrWhiteSpace(spaceMetadata.Image))
        {
            image = UI.Image(spaceMetadata.Image).Contain();
        }
        else if (!string.IsNullOrWhiteSpace(spaceMetadata.Icon))
        {
            image = UI.Icon(spaceMetadata.FaIcon);
        }
        else
        {
            image = UI.Empty();
        }

        var span = UI.TextBlock(spaceMetadata.DisplayName).SemiBold();
        var stack = UI.HStack().AlignItemsCenter().Children(
            image,
            span.PL(8)
        );


        return stack;
    }
}
