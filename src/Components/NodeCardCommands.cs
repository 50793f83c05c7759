/*
 * Builds the small icon buttons shown on a node card: a spaces button, a comments button, a share
 * button, a graph button and any extras the caller passes in. The spaces button opens a popover
 * with up to three spaces the node can be added to and up to three it can be removed from, plus a
 * "More..." entry that opens a searchable modal. If the popover would have no rows, the modal
 * opens directly. A successful add or remove puts the space UID at the front of a list kept in
 * user storage under "card-commands-last-added-space", and the popover sorts its add rows by that
 * list. The comments button changes its icon depending on whether comments exist, and re-checks
 * after the comments panel calls back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TNT;
using H5;
using H5.Core;
using Tesserae;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;
using Mosaik.Views;
using Mosaik.FrontEnd.Desktop;

namespace Mosaik.Components
{
    /// <summary>
    /// Logic to add card commands like "view on graph", "spaces", "comments" etc
    /// </summary>
    public static class NodeCardCommands
    {
        /// <summary>
        /// One row of the searchable list in the "Add to Space" modal. It holds a toggle button and
        /// the space name, and it keeps the node's membership in the captured inCollection flag so
        /// that later clicks switch direction.
        /// </summary>
        private class SearchableSpaceCollection : ISearchableItem
        {
            private readonly IComponent _container;
            private readonly string _name;

            public SearchableSpaceCollection(UID128 spaceUID, string name, UID128 nodeUID, bool inCollection)
            {
                _name = name;
                var button = UI.Button()
                    .SetTextAlign(TextAlign.Center)
                    .Width(50.px());

                _container = UI.HStack()
                    .WS()
                    .Children(
                        button,
                        UI.TextBlock(name)
                            .AlignCenter()
                            .TextCenter()
                            .MaxWidth(180.px())
                            .Ellipsis()
                        )
                    .OverflowHidden();

                // The flag is flipped as soon as the add or remove request has started, without
                // waiting for its result, because AddToSpace and RemoveFromCollection return at
                // once. The spinner therefore stops almost immediately.
                button.OnClickSpinWhile(async () =>
                {
                    if (inCollection)
                    {
                        RemoveFromCollection(nodeUID, spaceUID, name);
                        inCollection = false;
                    }
                    else
                    {
                        AddToSpace(nodeUID, spaceUID, name);
                        inCollection = true;
                    }

                    // The icon and tooltip are redrawn from a 100 ms timer rather than inside the
                    // handler, so the button shows the new state a moment after the click.
                    dom.window.setTimeout(_ => Update(), 100);
                });

                // A node in the space gets a red cross with a "Remove" tooltip. A node not in the
                // space gets a green plus with an "Add" tooltip.
                void Update()
                {
                    if (inCollection)
                        button.SetIcon(UIcons.Cross, "var(--tss-danger-background-color)")
                            .Tooltip(T.t("Remove from this Space"));
                    else
                        button.SetIcon(UIcons.Plus, "var(--tss-success-background-color)")
                            .Tooltip(T.t("Add to this Space"));
                }

                // Draws the starting state from the membership passed to the constructor.
                Update();
            }

            /// <summary>
            /// Matching is a case-insensitive substring test, so an empty search term matches every
            /// row.
            /// </summary>
            public bool IsMatch(string searchTerm) => _name.ToLower().Contains(searchTerm.ToLower());

            public IComponent Render() => _container;
        }

        /// <summary>
        /// Limits how many add rows and how many remove rows the popover shows. AddToSpace also
        /// uses it to limit the length of the recent-spaces list.
        /// </summary>
        private const int spacesCount = 3;

        /// <summary>
        /// Nodes of these types get neither the spaces command nor the comments command, but they
        /// can still get the share and graph commands.
        /// </summary>
        private static HashSet<string> _collectionsIgnoreNodeTypes = new HashSet<string>
        {
            "_User",
            "_AccessGroup",
            "_Contact",
            "_Collection",
            "_EmailAddress",
            "_CalendarEvent"
        };

        /// <summary>
        /// Shortcut that passes the node's type and UID to the overload below.
        /// </summary>
        public static IComponent[] For(Node node, params IComponent[] extra)
            => For(node.Type, node.UID, extra);

        /// <summary>
        /// Commands are added in a fixed order: spaces, comments, share, graph, then the caller's
        /// extras. Comments and share also need the app not to be the desktop app and their
        /// interface setting to be on. The graph command depends only on EnableGraph.
        /// </summary>
        public static IComponent[] For(string nodeType, UID128 uid, params IComponent[] extra)
        {
            var commands = new List<IComponent>();

            if (!_collectionsIgnoreNodeTypes.Contains(nodeType))
            {
                commands.Add(GetSpacesCommand(uid));
            }

            if (!App.IsDesktopApp && App.InterfaceSettings.EnableComments && !_collectionsIgnoreNodeTypes.Contains(nodeType))
            {
                commands.Add(GetCommentsCommand(uid));
            }

            if (!App.IsDesktopApp && App.InterfaceSettings.EnableSharing)
            {
                commands.Add(GetShareCommand(uid));
            }

            if (App.InterfaceSettings.EnableGraph)
            {
                commands.Add(GetExploreCommand(uid));
            }

            commands.AddRange(extra);

            return commands.ToArray();
        }

        public static Button GetSpacesCommand(UID128 uid)
        {
            var button = UI.Button()
                .SetIcon("fal fa-folder-plus")
                .Compact()
                .MinHeight(24.px())
                .Tooltip(T.t("Spaces"), placement: TooltipPlacement.Bottom);

            // The onHide callback sets the "Spaces" tooltip again after the popover closes or
            // after the modal is opened instead.
            button.OnClick(() => ShowSpacesMenu(button, uid, TooltipPlacement.Bottom, () => 
                button.Tooltip(T.t("Spaces"), placement: TooltipPlacement.Bottom)));

            return button;
        }
 
        /// <summary>
        /// Loads the node's current spaces and the user's spaces on a background task, then builds
        /// the popover. The button is only used to anchor the popover.
        /// </summary>
        internal static void ShowSpacesMenu(Button button, UID128 uid, TooltipPlacement placement, Action onHide)
        {
            Task.Run(async () =>
                {
                    var parentSpaces = await Spaces.GetParentSpaces(uid);
                    var inSpacesUIDs = parentSpaces.SpacesMetadata.Select(s => s.TaskUID).ToArray();
                    var userDefinedSpaceMetadatas = SpacesView.GetCurrentUserSpaces();

                    // Stays null until Tippy.ShowFor assigns it. The row handlers read it only
                    // when clicked, which can happen only after the popover is shown.
                    Action hide = null;

                    // If no recent list is stored yet, an empty array is used, so every space gets
                    // the fallback rank below.
                    if (!UserStorage.TryGet<UID128[]>(key: "card-commands-last-added-space", out var lastInteractedSpace))
                        lastInteractedSpace = new UID128[0];

                    var popover = UI.VStack();
                    bool addedSomething = false;

                    Action OnClick(Action onClick) => () =>
                    {
                        onClick();
                        hide();
                        onHide();
                    };

                    // Only spaces that don't already contain the node are offered. They are ranked
                    // by their position in the recent list, and spaces not in the list get rank 4.
                    // For example, with recent list [B, A] and candidates A, B, C, D, the ranks
                    // are B 0, A 1, C 4, D 4. OrderBy is stable, so the first three are B, A, C.
                    foreach (var userDefinedSpaceMetadata in userDefinedSpaceMetadatas
                        .Where(s => !inSpacesUIDs.Contains(s.TaskUID))
                        .OrderBy(s =>
                        {
                            var index = Array.IndexOf(lastInteractedSpace, s.TaskUID);

                            return index < 0 ? 4 : index;
                        })
                        .Take(spacesCount))
                    {
                        // Clicking anywhere on the row adds the node to that space and then closes
                        // the popover and runs onHide. A missing or blank icon falls back to a
                        // highlighter icon.
                        popover.Add(
                            UI.Button()
                                .WS()
                                .ReplaceContent(
                                    UI.HStack()
                                        .WS()
                                        .OverflowHidden()
                                        .MinWidth(240.px())
                                        .MaxWidth(300.px())
                                        .JustifyContent(ItemJustify.Start)
                                        .NoWrap()
                                        .Children(
                                            UI.Button(userDefinedSpaceMetadata.DisplayName)
                                                .Grow()
                                                .W(100)
                                                .Ellipsis()
                                                .SetTextAlign(TextAlign.Left)
                                                .SetIcon(
                                                    string.IsNullOrWhiteSpace(userDefinedSpaceMetadata.Icon)
                                                        ? "fal fa-highlighter"
                                                        : userDefinedSpaceMetadata.Icon)
                                                .LessPadding(),
                                            UI.Button()
                                                .SetIcon(UIcons.Plus, "var(--tss-success-background-color)")
                                                .Tooltip(T.t($"Add to {userDefinedSpaceMetadata.DisplayName} Space"))
                                                .LessPadding()
                                            )
                                )
                                .OnClick(OnClick(() => AddToSpace(uid, userDefinedSpaceMetadata.TaskUID, userDefinedSpaceMetadata.DisplayName))));

                        // Records that the popover has at least one row, so it is shown instead of
                        // the modal.
                        addedSomething = true;
                    }

                    // remove from collection part

                    foreach (var spaceMetadata in parentSpaces.SpacesMetadata
                        .OrderBy(spaceMetadata => spaceMetadata.DisplayName.ToLower())
                        .Take(spacesCount))
                    {
                        // Remove rows list the spaces that already hold the node, sorted by
                        // lower-cased name and limited to three. Clicking a row removes the node
                        // from that space and closes the popover.
                        popover.Add(
                            UI.Button()
                                .WS()
                                .ReplaceContent(
                                    UI.HStack()
                                        .WS()
                                        .OverflowHidden()
                                        .MinWidth(240.px())
                                        .MaxWidth(300.px())
                                        .JustifyContent(ItemJustify.Start)
                                        .NoWrap()
                                        .Children(
                                            UI.Button(spaceMetadata.DisplayName)
                                                .Grow()
                                                .W(100)
                                                .Ellipsis()
                                                .SetTextAlign(TextAlign.Left)
                                                .SetIcon(
                                                    string.IsNullOrWhiteSpace(spaceMetadata.Icon)
                                                        ? "fal fa-list-alt"
                                                        : spaceMetadata.Icon)
                                                .LessPadding(),
                                            UI.Button()
                                                .SetIcon(UIcons.Cross, "var(--tss-danger-background-color)")
                                                .Tooltip(T.t($"Remove from {spaceMetadata.DisplayName} Space"))
                                                .LessPadding()
                                            )
                                )
                                .OnClick(OnClick(() =>
                                    RemoveFromCollection(uid, spaceMetadata.TaskUID, spaceMetadata.DisplayName))));

                        addedSomething = true;
                    }

                    // "More..." compares the unfiltered count of user spaces, not only the add
                    // rows shown. For example, with four user spaces of which the node is in two,
                    // only two add rows appear, but 4 > 3 still adds "More...".
                    if (userDefinedSpaceMetadatas.Count > spacesCount || parentSpaces.SpacesMetadata.Length > spacesCount)
                    {
                        popover.Add(
                            UI.Button()
                                .WS()
                                .ReplaceContent(
                                    UI.HStack()
                                        .WS()
                                        .MinWidth(240.px())
                                        .MaxWidth(300.px())
                                        .JustifyContent(ItemJustify.Center)
                                        .NoWrap()
                                        .Children(UI.Button(T.t("More...")).LessPadding()))
                                .OnClick(OnClick(() => ShowAddToSpacesModal(uid).FireAndForget())));

                        addedSomething = true;
                    }

                    // With no rows at all, the tooltip is restored and the full modal opens in
                    // place of an empty popover.
                    if (addedSomething)
                        Tippy.ShowFor(button, popover, out hide, placement: placement);
                    else
                    {
                        onHide();

                        ShowAddToSpacesModal(uid).FireAndForget();
                    }
                })
                .FireAndForget();
        }
        
        /// <summary>
        /// Starts the add request and handles its result in a continuation. On success the space
        /// UID goes to the front of the recent list, which is then cut to three entries. For
        /// example, [A, B, C] plus D becomes [D, A, B]. Existing entries are not removed first, so
        /// adding A to [A, B] gives [A, A, B]. IndexOf then finds the front copy.
        /// </summary>
        private static void AddToSpace(UID128 nodeUID, UID128 spaceUID, string name)
        {
            Spaces.AddToCollection(spaceUID, nodeUID)
                  .ContinueWith(tr =>
                    {
                        if (tr.IsFaulted)
                            UI.Toast().Error(T.t($"Failed to add to Space {name}"));
                        else
                        {
                            if (!UserStorage.TryGet<UID128[]>(key: "card-commands-last-added-space",
                                    out var lastInteractedSpace))
                                lastInteractedSpace = new UID128[0];

                            UserStorage.Set(key: "card-commands-last-added-space",
                                lastInteractedSpace.Prepend(spaceUID).Take(spacesCount).ToArray());

                            UI.Toast().Success(T.t($"Added to Space {name}"));
                        }
                    })
                    .FireAndForget();
        }

        /// <summary>
        /// On success the space UID also goes to the front of the recent list. No Take is applied
        /// here, so removals can make the stored list longer than three entries.
        /// </summary>
        private static void RemoveFromCollection(UID128 nodeUID, UID128 spaceUID, string name)
        {
            Spaces.RemoveFromCollection(spaceUID, nodeUID)
                  .ContinueWith(tr =>
                    {
                        if (tr.IsFaulted)
                            UI.Toast().Error(T.t($"Failed to remove from Space {name}"));
                        else
                        {
                            if (!UserStorage.TryGet<UID128[]>(key: "card-commands-last-added-space", out var lastInteractedSpace))
                                lastInteractedSpace = new UID128[0];

                            UserStorage.Set(key: "card-commands-last-added-space",
                                lastInteractedSpace.Prepend(spaceUID).ToArray());

                            UI.Toast().Success(T.t($"Removed from Space {name}"));
                        }
                    })
                    .FireAndForget();
        }

        /// <summary>
        /// Opens a modal listing every user space as a toggle row. Each row's starting state comes
        /// from the node's parent spaces.
        /// </summary>
        private static async Task ShowAddToSpacesModal(UID128 nodeUID)
        {
            ObservableList<SearchableSpaceCollection> collections = new ObservableList<SearchableSpaceCollection>();

            async Task LoadCollectionsAsync()
            {
                // Loads the spaces view data again first, so a space created in the modal shows up
                // when the list is rebuilt.
                await SpacesView.LoadDataAsync();
                var to = SpacesView.GetCurrentUserSpaces();
                var from = await Spaces.GetParentSpaces(nodeUID);

                // The list is cleared before it is filled, so reloading after a new space is
                // created replaces the rows instead of adding duplicates.
                collections.Clear();

                foreach (var userDefinedSpaceMetadata in to)
                {
                    collections.Add(new SearchableSpaceCollection(
                        userDefinedSpaceMetadata.TaskUID,
                        userDefinedSpaceMetadata.DisplayName,
                        nodeUID,
                        from.SpacesMetadata.Any(sm => sm.TaskUID.Equals(userDefinedSpaceMetadata.TaskUID))));
                }
            }

            // Used when the user has no spaces yet: the new space is registered in
            // SpacesView.Spaces and the node is added to it straight away.
            async Task OnSpaceAdded(UserDefinedSpaceMetadata addedSpace)
            {
                SpacesView.Spaces.Add(addedSpace.TaskUID, addedSpace);

                AddToSpace(nodeUID, addedSpace.TaskUID, addedSpace.DisplayName);
            }

            // Used from the modal's "New Space" button: the space is registered and the list is
            // rebuilt, but the node is not added. The user adds it with the new row's button.
            async Task OnSpaceCreated(UserDefinedSpaceMetadata addedSpace)
            {
                SpacesView.Spaces.Add(addedSpace.TaskUID, addedSpace);

                await LoadCollectionsAsync();
            }

            await LoadCollectionsAsync();

            // With no spaces to list, only the new-space editor is shown. Creating a space there
            // also adds the node to it.
            if (collections.Count == 0)
                // No existing spaces, just show the "New space" modal
                SpaceEditorModal.NewSpaceModal(OnSpaceAdded);
            else
            {

                // The searchable list filters rows with SearchableSpaceCollection.IsMatch.
                var list = UI.SearchableList(collections)
                    .S();

                // Each row's toggle sends its request as soon as it is clicked, so "Done" only
                // closes the modal, and light dismiss closes it the same way.
                UI.Modal(
                        UI.TextBlock(T.t("Add to Space"))
                            .SemiBold()
                            .PT(8)
                            .PB(8))
                    .Var(out var modal)
                    .Content(list)
                    .Width(500.px())
                    .Height(500.px())
                    .LightDismiss()
                    .SetFooterCommands(
                        UI.Button("New Space")
                            .SetIcon(UIcons.Plus)
                            .OnClick(() =>
                            {
                                SpaceEditorModal.NewSpaceModal(OnSpaceCreated);
                            }),
                        UI.Raw().Grow(1),
                        UI.Button("Done")
                            .Primary()
                            .OnClick(() => modal.Hide())
                    )
                    .Show();
            }
        }

        /// <summary>
        /// Builds a node link from the current location: everything before the first '#' is kept,
        /// then "#/node/" and the UID are added and the result is copied to the clipboard. For
        /// example, a location ending in "#/search" becomes the same base plus "#/node/" and the
        /// UID.
        /// </summary>
        public static Button GetShareCommand(UID128 uid)
            => UI.Button()
                .SetIcon(UIcons.ShareAlt)
                .Compact()
                .MinHeight(24.px())
                .Tooltip(T.t("Share"), placement: TooltipPlacement.Bottom)
                .OnClick(() => ElectronBridge.CopyToClipboard(dom.window.location.href.Split(new[] { '#' }, 2, StringSplitOptions.RemoveEmptyEntries).First() + "#/node/" + (string)uid));

        /// <summary>
        /// Opens the graph route with this node's UID passed as the uids query value.
        /// </summary>
        public static Button GetExploreCommand(UID128 uid)
            => UI.Button()
                .Tooltip(T.t("View on graph"), placement: TooltipPlacement.Bottom)
                .SetIcon(UIcons.Network)
                .Compact()
                .MinHeight(24.px())
                .OnClick(() => Router.Navigate($"#/graph?uids={uid}"));

        /// <summary>
        /// In Electron the href is opened through ElectronBridge.OpenNewWindow. Otherwise the
        /// button is wrapped in a link that opens a new browser tab.
        /// </summary>
        public static IComponent CreateLink(UIcons icon, string title, string href)
        {
            if (ElectronBridge.IsRunningOnElectron())
                return
                    UI.Button()
                        .Tooltip(title, placement: TooltipPlacement.Bottom)
                        .SetIcon(icon)
                        .Compact()
                        .MinHeight(24.px())
                        .OnClick(() => ElectronBridge.OpenNewWindow(href));
            else
                return
                    UI.Link(href,
                            UI.Button()
                                .Tooltip(title, placement: TooltipPlacement.Bottom)
                                .SetIcon(icon)
                                .Compact()
                                .MinHeight(24.px()))
                        .OpenInNewTab();
        }

        /// <summary>
        /// Same as the overload above, but the icon is given as a string.
        /// </summary>
        public static IComponent CreateLink(string icon, string title, string href)
        {
            if (ElectronBridge.IsRunningOnElectron())
                return
                    UI.Button()
                        .Tooltip(title, placement: TooltipPlacement.Bottom)
                        .SetIcon(icon)
                        .Compact()
                        .MinHeight(24.px())
                        .OnClick(() => ElectronBridge.OpenNewWindow(href));
            else
                return
                    UI.Link(href,
                            UI.Button()
                                .Tooltip(title, placement: TooltipPlacement.Bottom)
                                .SetIcon(icon)
                                .Compact()
                                .MinHeight(24.px()))
                        .OpenInNewTab();
        }

        /// <summary>
        /// Passes the mouse event through to the caller's handler and drops the component argument.
        /// </summary>
        public static IComponent CreateButton(UIcons icon, string title, Action<dom.MouseEvent> onClick)
            => UI.Button()
                .Tooltip(title, placement: TooltipPlacement.Bottom)
                .SetIcon(icon)
                .Compact()
                .MinHeight(24.px())
                .OnClick((_, ev) => onClick(ev));

        /// <summary>
        /// Builds the feedback button. Its icon and link styling show whether the node has
        /// comments.
        /// </summary>
        internal static IComponent GetCommentsCommand(UID128 uid)
        {
            var button = UI.Button()
                .Tooltip(T.t("Feedback"), placement: TooltipPlacement.Bottom)
                .SetIcon(UIcons.Comment)
                .Compact()
                .MinHeight(24.px());

            // When comments exist the button gets the Comment icon and link styling. Otherwise it
            // gets the CommentAlt icon and no link styling.
            void SetColor(bool hasComments)
            {
                if (hasComments)
                {
                    button.SetIcon(UIcons.Comment);
                    button.IsLink = true;
                }
                else
                {
                    button.SetIcon(UIcons.CommentAlt);
                    button.IsLink = false;
                }
            }

            // Comments.AreThereCommentsFor receives SetColor as a callback, so the icon is updated
            // when that check reports its result.
            Comments.AreThereCommentsFor(uid, SetColor);

            // The spinner runs while OpenPanelFor runs. The callback passed to it checks comments
            // again and then refreshes the node's flags on the card.
            button.OnClickSpinWhile(() => CommentsRenderer.OpenPanelFor(uid, () =>
            {
                Comments.AreThereCommentsFor(uid, SetColor);

                // Walks up from the button's element to the nearest ancestor with the
                // node-flags-marker class and adds the node's flags there. The search stops at the
                // first match and does nothing if there is no such ancestor.
                var e = button.Render();
                var parent = e.parentElement;

                while (parent != null)
                {
                    if (parent.classList.contains("node-flags-marker"))
                    {
                        NodeFlags.AppendAnyFlags(uid, parent);

                        break;
                    }
                    else
                        parent = parent.parentElement;
                }
            }));

            return button;
        }
    }
}
