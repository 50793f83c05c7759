/*
 * Renders folder-like nodes as cards: a compact header that can carry an open action, a preview
 * with breadcrumbs above a folder navigator, and a full view that opens the enclosing local folder
 * space. FolderSearchArea and SpaceWithFoldersSearchArea hold the selected path in one
 * SettableObservable of FolderRenderDetails. Two Defer components re-render from it, one drawing
 * breadcrumbs and the other a search area for the last folder in the path. Picking a folder card
 * appends to the path, and clicking a breadcrumb cuts the path back; either change re-renders both
 * parts and reports the UID path to an optional callback. GetFolderRenderInfo turns a node into a
 * name, a folder type and one visual, trying node metadata first and the static lookup tables
 * after.
 */
using Newtonsoft.Json;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using static Mosaik.UI;
using System;
using System.Collections.Generic;
using Mosaik.FrontEnd.Components;
using Element = H5.Core.dom.Element;
using Folder = Mosaik.Schema.Folder;
using Files = Mosaik.API.Files;
using Mosaik.FrontEnd.Desktop;
using static Mosaik.Helpers.REQ;
using Mosaik.FrontEnd;

namespace Mosaik.Components.Nodes
{
    /// <summary>
    /// Node renderer and style for nodes of type "_Folder"; its static helpers also build folder
    /// visuals and folder-navigation search areas for other node types.
    /// </summary>
    public sealed class _FolderRenderer : INodeRenderer, INodeStyle
    {
        /// <summary>
        /// Says which of Image, Icon or EmojiAsUnicode on FolderRenderDetails holds the visual to
        /// draw.
        /// </summary>
        internal enum FolderRenderInfoType { Image, Icon, EmojiAsUnicode }

        /// <summary>
        /// One folder entry in a navigation path: UID, display name and type fixed at creation,
        /// plus one visual chosen through the static factories because the constructor is private.
        /// </summary>
        internal class FolderRenderDetails
        {
            public UID.UID128 UID { get; }
            public string DisplayName { get; }
            public FolderType? FolderType { get; }
            /// <summary>
            /// The kind and the three visual strings have public setters, so the chosen visual can
            /// be changed after creation; UID, DisplayName and FolderType cannot.
            /// </summary>
            public FolderRenderInfoType FolderRenderInfoType { get; set; }
            public string Image { get; set; }
            public string Icon { get; set; }
            public string EmojiAsUnicode { get; set; }

            public static FolderRenderDetails ForImage(UID.UID128 uid, string displayName, FolderType? folderType, string image)
            {
                // Null, empty and whitespace-only values all throw ArgumentNullException, so every
                // ForImage result carries a non-blank image string.
                if (string.IsNullOrWhiteSpace(image)) throw new ArgumentNullException(nameof(image));
                return new FolderRenderDetails(uid, displayName, folderType, FolderRenderInfoType.Image, image, null, null);
            }

            public static FolderRenderDetails ForIcon(UID.UID128 uid, string displayName, FolderType? folderType, string icon)
            {
                if (string.IsNullOrWhiteSpace(icon)) throw new ArgumentNullException(nameof(icon));
                return new FolderRenderDetails(uid, displayName, folderType, FolderRenderInfoType.Icon, null, icon, null);
            }

            public static FolderRenderDetails ForEmojiAsUnicode(UID.UID128 uid, string displayName, FolderType? folderType, string emojiAsUnicode)
            {
                if (string.IsNullOrWhiteSpace(emojiAsUnicode)) throw new ArgumentNullException(nameof(emojiAsUnicode));
                return new FolderRenderDetails(uid, displayName, folderType, FolderRenderInfoType.EmojiAsUnicode, null, null, emojiAsUnicode);
            }

            public static FolderRenderDetails FromFolder(Folder folder)
            {
                // Marks the kind as Image but leaves all three visuals null; the path code in this
                // class reads only UID and DisplayName from these entries.
                return new FolderRenderDetails(folder.UID, folder.DisplayName, folder.FolderType, FolderRenderInfoType.Image, null, null, null);
            }

            private FolderRenderDetails(UID.UID128 uid, string displayName, FolderType? folderType, FolderRenderInfoType folderRenderInfoType, string image, string icon, string emojiAsUnicode)
            {
                UID = uid;
                DisplayName = displayName;
                FolderType = folderType;
                FolderRenderInfoType = folderRenderInfoType;
                Image = image;
                Icon = icon;
                EmojiAsUnicode = emojiAsUnicode;
            }
        }



        /// <summary>
        /// This string must match the "_Folder" case in GetFolderRenderInfo, which handles this
        /// renderer's own nodes.
        /// </summary>
        public string NodeType => "_Folder";
        public string DisplayName => T.t("Folder");
        /// <summary>
        /// GetFolderRenderInfo reads the display name from this same field for "_Folder" nodes.
        /// </summary>
        public string LabelField => "FolderName";
        public string Color => "#EAC648";
        public string Icon => "folder";


        /// <summary>
        /// The header gets a click action only when GetOpenFolderActionIfAny returns one; otherwise
        /// it gets null.
        /// </summary>
        public CardContent CompactView(Node node) => CardContent(
            Header(this, node, getActionICan: GetOpenFolderActionIfAny(node))
        );


        /// <summary>
        /// Returns an action only inside the desktop app, and the checks run in order. ZIP archives
        /// come first, so a ZIP folder with source "Computer" still gets no action. Next, nodes
        /// whose source is "Computer" open as local folders. Last, any other node with a non-empty
        /// "Url" opens in a new window. All other cases return null.
        /// </summary>
        private Action GetOpenFolderActionIfAny(Node node)
        {
            if (App.IsDesktopApp)
            {
                // TryParseFolderType returns false when the metadata is missing or unparsable, so
                // such nodes go on to the source and Url checks.
                if (TryParseFolderType(node, out var folderType) && folderType == FolderType.ZIPArchive)
                {

                }
                else if (node.TryGetSource(out string tp) && tp == "Computer")
                {
                    // Opens the folder by its node UID; the lambda reads node only when the header
                    // is clicked.
                    return () => Files.TryOpenLocalFolder(node.UID);
                }
                else if (node.GetString("Url") is string url && !string.IsNullOrEmpty(url))
                {
                    return () => ElectronBridge.OpenNewWindow(url);
                }
            }
            return null;
        }


        /// <summary>
        /// Scales the breadcrumb and navigator preview to 80% of the viewport in each direction.
        /// </summary>
        public async Task<CardContent> PreviewAsync(Node node, Parameters parameters)
        {

            var preview = await CreatePreview(node);
            return preview.PreviewHeight(80.vh()).PreviewWidth(80.vw());

        }


        /// <summary>
        /// Loads the folder's path and opens a local folder space rooted at its first entry,
        /// focused on this node. The path code here keeps the leaf last, so First() is the root
        /// end; an empty path would make First() throw.
        /// </summary>
        public async Task<IComponent> ViewAsync(Node node, Parameters parameters)
        {
            var tree = await Folder.GetFolderPath(node.UID);
            return Mosaik.Views.SpaceView.OpenLocalFolderSpace(tree.First().UID, node.UID);

        }


        /// <summary>
        /// Bounds the path at FolderSelector.RootFolder; the breadcrumbs go into the card header
        /// and the navigator becomes the card body.
        /// </summary>
        private async Task<CardContent> CreatePreview(Node node)
        {

            var (breadcrumbs, folderNavigator) = await FolderSearchArea(node.UID, FolderSelector.RootFolder);

            return CardContent(
                Header(this, node, breadcrumbs),
                folderNavigator
            );
        }

        /// <summary>
        /// Builds linked breadcrumbs and a folder navigator that share one path observable.
        /// Selections and breadcrumb clicks rewrite the path, both parts re-render, and
        /// onSelectedFolderPath gets the UIDs from root to leaf.
        /// </summary>
        internal static async Task<(IComponent breadcrumbs, IComponent folderNavigator)> FolderSearchArea(UID.UID128 initialFolderUID, UID.UID128 toRootFolderUID, Action<ReadOnlyArray<UID.UID128>> onSelectedFolderPath = null, Func<IComponent> folderNotFound = null)
        {
            // A NotFoundException from the path lookup yields an empty breadcrumb component and
            // either folderNotFound() or a centered "Folder not Found" card.
            try
            {

                // This ArgumentNullException is not a NotFoundException, so it escapes the catch
                // below and reaches the caller.
                if (initialFolderUID is null) throw new ArgumentNullException(nameof(initialFolderUID));
                // Created as null and filled before either Defer is built, so the render lambdas
                // always get a path.
                var folderPath = new SettableObservable<ReadOnlyArray<FolderRenderDetails>>(null);
                // The path runs from toRootFolderUID down to the initial folder, and Last() below
                // is treated as the current folder.
                var pathReversed = (await Folder.GetFolderPath(initialFolderUID, toRootFolderUID)); //Initial folder path
                folderPath.Value = pathReversed.Select(FolderRenderDetails.FromFolder).ToArray();
                // Each path change re-renders a search area for the deepest folder. Debounce(50)
                // merges changes that come in quick succession into one render.
                var foldersDefer = Defer(folderPath, async (currentlySelectedFolderPath) => RenderSearchArea(currentlySelectedFolderPath.Last().UID, async (selectedFolder) =>
                {
                    // Extends the path this render was built from. Example: path [Root, Docs],
                    // user opens Work, path becomes [Root, Docs, Work], and the Defer re-renders
                    // searching inside Work.
                    folderPath.Value = currentlySelectedFolderPath.Append(selectedFolder).ToArray();
                    onSelectedFolderPath?.Invoke(folderPath.Value.Select(f => f.UID).ToArray()); //Notify changes
                })).Debounce(50);



                // Breadcrumb clicks replace the whole path with a shorter prefix rather than
                // appending to it.
                var breadcrumbsDefer = Defer(folderPath, async (currentFolderPath) => RenderBreadcrumbs(currentFolderPath, (newSelectedFoldersUIDPath) =>
                {
                    folderPath.Value = newSelectedFoldersUIDPath; //New Folders path
                    onSelectedFolderPath?.Invoke(newSelectedFoldersUIDPath.Select(f => f.UID).ToArray()); //Notify changes
                })).WS().PR(18);


                return (breadcrumbsDefer, foldersDefer);
            }
            catch (NotFoundException)
            {
                //Folder Not Found
                return (Empty(), folderNotFound is null ? CenteredCardWithBackground(TextBlock(T.t("Folder not Found"))) : folderNotFound());
            }

        }

        /// <summary>
        /// Same as FolderSearchArea, but the path may start empty. An empty path shows a search
        /// across the space's root folders; choosing one starts the path, and from then on the
        /// plain folder search is used.
        /// </summary>
        internal static async Task<(IComponent breadcrumbs, IComponent folderNavigator)> SpaceWithFoldersSearchArea(UID.UID128 spaceUID, UID.UID128 initialFolderUID, UID.UID128 initialRootFolderUID, UID.UID128[] rootFolderUIDs, Action<ReadOnlyArray<UID.UID128>> onSelectedFolderPath = null, Func<IComponent> folderNotFound = null)
        {
            try
            {
                // Holds the shared path that both Defers below read and the selection callbacks
                // replace.
                var folderPath = new SettableObservable<ReadOnlyArray<FolderRenderDetails>>(null);
                ReadOnlyArray<FolderRenderDetails> currentlySelectedFolderPath;
                // Both UIDs must be set for a starting path; if either is null the navigator opens
                // at the space level instead of throwing.
                if (!UID.UID128.IsNull(initialFolderUID) && !UID.UID128.IsNull(initialRootFolderUID))
                {
                    var pathReversed = (await Folder.GetFolderPath(initialFolderUID, initialRootFolderUID)); //Initial folder path
                    currentlySelectedFolderPath = pathReversed.Select(FolderRenderDetails.FromFolder).ToArray();
                }
                else
                {
                    // An empty path selects RenderSpaceSearchArea below. Breadcrumbs always pass a
                    // prefix of at least one entry, so only this start state can be empty.
                    currentlySelectedFolderPath = new ReadOnlyArray<FolderRenderDetails>(new FolderRenderDetails[] { });
                }

                folderPath.Value = currentlySelectedFolderPath;

                // Chooses the renderer per path: a space-wide search over rootFolderUIDs when the
                // path is empty, otherwise a search inside the last folder.
                var foldersDefer = Defer(folderPath, async (currentlySelectedFolderPath) => !currentlySelectedFolderPath.Any() ?
                RenderSpaceSearchArea(spaceUID, rootFolderUIDs, async (selectedFolder) =>
                {
                    // With an empty path, the chosen root folder becomes the single entry, e.g. []
                    // then selecting Projects gives [Projects].
                    folderPath.Value = currentlySelectedFolderPath.Append(selectedFolder).ToArray();
                    onSelectedFolderPath?.Invoke(folderPath.Value.Select(f => f.UID).ToArray()); //Notify changes
                }) : RenderSearchArea(currentlySelectedFolderPath.Last().UID, async (selectedFolder) =>
                {
                    folderPath.Value = currentlySelectedFolderPath.Append(selectedFolder).ToArray();
                    onSelectedFolderPath?.Invoke(folderPath.Value.Select(f => f.UID).ToArray()); //Notify changes
                })).Debounce(50);

                // Same breadcrumb wiring as in FolderSearchArea, sharing this method's observable.
                var breadcrumbsDefer = Defer(folderPath, async (currentFolderPath) => RenderBreadcrumbs(currentFolderPath, (newSelectedFoldersUIDPath) =>
                {
                    folderPath.Value = newSelectedFoldersUIDPath; //New Folders path
                    onSelectedFolderPath?.Invoke(newSelectedFoldersUIDPath.Select(f => f.UID).ToArray()); //Notify changes
                })).WS().PR(18);

                return (breadcrumbsDefer, foldersDefer);
            }
            catch (NotFoundException)
            {
                //Folder Not Found
                return (Empty(), folderNotFound is null ? CenteredCardWithBackground(TextBlock(T.t("Folder not Found"))) : folderNotFound());
            }

        }


        /// <summary>
        /// Adds one upper-cased crumb per path entry, skipping RootFolder and ComputerFolder. A
        /// click passes the prefix up to that entry, hidden entries included. Example: [Root, Docs,
        /// Work] shows DOCS and WORK, and clicking DOCS (index 1) yields [Root, Docs].
        /// </summary>
        private static IComponent RenderBreadcrumbs(ReadOnlyArray<FolderRenderDetails> folderPath, Action<ReadOnlyArray<FolderRenderDetails>> setCurrentFolder)
        {
            var breadcrumbs = TextBreadcrumbs().SemiBold().MaxWidth(100.percent()).Foreground("var(--tss-secondary-foreground-color)").XSmall();
            foreach (var (f, index) in folderPath.Select((f, i) => (f, i)))
            {
                if (!f.UID.Equals(FolderSelector.RootFolder) && f.UID != FolderSelector.ComputerFolder)
                {
                    // The index comes from the tuple projection, so each click handler keeps its
                    // own prefix length.
                    breadcrumbs.Add(TextBreadcrumb(f.DisplayName.ToUpper()).OnClick((tb, e) => setCurrentFolder(folderPath.Take(index + 1).ToArray())));
                }
            }
            return breadcrumbs;
        }


        /// <summary>
        /// The icon and tooltip are picked from recursive.Value when the button is built. The click
        /// only flips the observable; the button itself is not rebuilt here.
        /// </summary>
        public static Button SubfolderToggleButton(SettableObservable<bool> recursive)
        {
            var SubfolderToggleButton = Button("").W(36).H(36).SetIcon("search-box-transparent-icon search-box-font-icon " + (recursive.Value ? UIcons.subfolder_search : UIcons.block_search), "", false).Tooltip(recursive.Value ? T.t("Include subfolders in the search") : T.t("Only search in the selected folder")).OnClick(() => recursive.Value = !recursive.Value);
            return SubfolderToggleButton;
        }



        /// <summary>
        /// Always returns true. When the metadata is missing, blank or unparsable, folderType falls
        /// back to LocalFolderSupported so the node still shows as a local folder.
        /// </summary>
        public static bool TryGetFolderType(Node node, out FolderType folderType)
        {
            if (node.UnsafeTryGetAs<FolderRenderMetadata>("Metadata", out var metadata) && metadata.FolderType != null && !string.IsNullOrWhiteSpace(metadata.FolderType) && Enum.TryParse(metadata.FolderType, out FolderType renderMetadataFolderType))
            {
                folderType = renderMetadataFolderType;
                return true;
            }
            //If we couldn't parse the type, we assume it's a local folder (at least we try to show it):
            folderType = FolderType.LocalFolderSupported;
            return true;
        }


        /// <summary>
        /// Chooses a name, type and visual per node type. Every case returns directly except
        /// "_Folder" with metadata and no FolderImageUrl. That case falls through to a fixed order:
        /// metadata emoji, metadata image, type image table, type icon table, type emoji table, and
        /// finally the OS default folder image.
        /// </summary>
        internal static FolderRenderDetails GetFolderRenderInfo(Node node)
        {
            string displayName;
            FolderType folderTypeParsed;
            FolderRenderMetadata metadata;
            // Kept for the LocalFolderSupported image swap below; it stays null when the node has
            // no source.
            var accountType = node.TryGetSource(out var source) ? source : null;
            switch (node.Type)
            {
                case "_Folder":
                    displayName = node.GetString("FolderName");
                    // For "_Folder" nodes with metadata, a custom FolderImageUrl wins over
                    // everything; without one, the break leads to the checks after the switch.
                    if (node.UnsafeTryGetAs<FolderRenderMetadata>("Metadata", out metadata))
                    {
                        TryGetFolderType(node, out folderTypeParsed);

                        //Folder types with custom image or emoji 
                        if (!string.IsNullOrWhiteSpace(metadata.FolderImageUrl))
                        {
                            var image = metadata.FolderImageUrl;
                            return FolderRenderDetails.ForImage(node.UID, displayName, folderTypeParsed, image);
                        }
                    }
                    else
                    {
                        TryGetFolderType(node, out folderTypeParsed);
                        // Nodes without metadata get the platform folder image at once: macOS
                        // style on macOS, Windows style elsewhere.
                        return FolderRenderDetails.ForImage(node.UID, displayName, folderTypeParsed, ElectronBridge.OS == OS.MacOS ? "./assets/img/icons/desktop-folders/folder-macos.svg" : "./assets/img/icons/desktop-folders/folder-windows.svg");
                    }
                    break;
                case _MessageChannelRenderer.NodeTypeStatic:
                    displayName = node.GetString("Name");
                    // The first character marks the chat kind, and Substring(2) drops that marker
                    // plus the next character. Example: "# general" becomes "general" with
                    // PublicChat. Names with no known marker keep their full text and count as
                    // PublicChat.
                    switch (displayName.Substring(0, 1))
                    {
                        case "#":
                            displayName = displayName.Substring(2);
                            folderTypeParsed = FolderType.PublicChat;
                            break;
                        case "🔒":
                            displayName = displayName.Substring(2);
                            folderTypeParsed = FolderType.PrivateChat;
                            break;
                        case "@":
                            folderTypeParsed = FolderType.DirectMessageChat;
                            displayName = displayName.Substring(2);
                            break;
                        case "!":
                            folderTypeParsed = FolderType.AlertChannel;
                            displayName = displayName.Substring(2);
                            break;
                        default:
                            folderTypeParsed = FolderType.PublicChat;
                            break;
                    }
                    // The icon comes from FolderPathsSelector.GetIcon for the chat type chosen
                    // above.
                    return FolderRenderDetails.ForIcon(node.UID, displayName, folderTypeParsed, FolderPathsSelector.GetIcon(folderTypeParsed));
                case _RepositoryRenderer.NodeTypeStatic:
                    displayName = node.GetString("Name");
                    TryGetFolderType(node, out folderTypeParsed);
                    return FolderRenderDetails.ForIcon(node.UID, displayName, folderTypeParsed, "fas fa-book");
                case _IssueProjectRenderer.NodeTypeStatic:
                    // Issue projects always count as Tag. They show their profile image when set
                    // and otherwise the project renderer's icon with the "fas fa-" prefix.
                    displayName = Helpers.Labels.Get(node, _IssueProjectRenderer._labelFieldStatic);
                    folderTypeParsed = FolderType.Tag;
                    if(!string.IsNullOrWhiteSpace(node.GetString("ProfileImageUrl")))
                    {
                        return FolderRenderDetails.ForImage(node.UID, displayName, folderTypeParsed, node.GetString("ProfileImageUrl"));
                    }
                    else
                    {
                        return FolderRenderDetails.ForIcon(node.UID, displayName, folderTypeParsed, "fas fa-" + _IssueProjectRenderer.Icon);
                    }
                default:
                    // Falls back to "Name" when "FolderName" is blank, so other node types still
                    // get a label.
                    displayName = node.GetString("FolderName");
                    if (string.IsNullOrWhiteSpace(displayName)) displayName = node.GetString("Name");
                    TryGetFolderType(node, out folderTypeParsed);
                    return FolderRenderDetails.ForImage(node.UID, displayName, folderTypeParsed, ElectronBridge.OS == OS.MacOS ? "./assets/img/icons/desktop-folders/folder-macos.svg" : "./assets/img/icons/desktop-folders/folder-windows.svg");
            }


            //If we are not in one of the cases that return, let's assume it's a folder:
            if (metadata.FolderEmoji is object && !string.IsNullOrWhiteSpace(metadata.FolderEmoji))
            {
                var emoji = metadata.FolderEmoji;
                return FolderRenderDetails.ForEmojiAsUnicode(node.UID, displayName, folderTypeParsed, emoji);
            }
            if (metadata.Image is object && !string.IsNullOrWhiteSpace(metadata.Image))
            {
                var image = metadata.Image;
                return FolderRenderDetails.ForImage(node.UID, displayName, folderTypeParsed, image);
            }
            // Types missing from FolderTypeImage fall through to the icon table and then the emoji
            // table.
            if (FolderTypeImage.TryGetValue(folderTypeParsed, out var imageFromFolderType))
            {
                // LocalFolderSupported is also the fallback for unparsable types. When the source
                // is not the computer account, such folders show the ProFeatures image instead of
                // the OS folder.
                if (folderTypeParsed == FolderType.LocalFolderSupported && accountType != _ComputerAccount.SourceStatic)
                {
                    imageFromFolderType = FolderTypeImage[FolderType.ProFeatures];
                }

                return FolderRenderDetails.ForImage(node.UID, displayName, folderTypeParsed, imageFromFolderType);
            }
            if (FolderTypeIcon.TryGetValue(folderTypeParsed, out var icon))
            {
                return FolderRenderDetails.ForIcon(node.UID, displayName, folderTypeParsed, icon);
            }
            if (FolderTypeEmojiAsUnicode.TryGetValue(folderTypeParsed, out var emojiAsUnicode))
            {
                return FolderRenderDetails.ForEmojiAsUnicode(node.UID, displayName, folderTypeParsed, emojiAsUnicode);
            }
            //Else, return the default folder image
            TryGetFolderType(node, out folderTypeParsed);
            return FolderRenderDetails.ForImage(node.UID, displayName, folderTypeParsed, ElectronBridge.OS == OS.MacOS ? "./assets/img/icons/desktop-folders/folder-macos.svg" : "./assets/img/icons/desktop-folders/folder-windows.svg");
        }
        /// <summary>
        /// A type-to-image lookup built once at type initialization, so ElectronBridge.OS is read a
        /// single time for the local-folder entries. The collection initializer uses Add, so a
        /// duplicate key would throw during initialization.
        /// </summary>
        public static Dictionary<FolderType, string> FolderTypeImage = new Dictionary<FolderType, string>()
        {
            { FolderType.GoogleDrive, "./assets/img/icons/logos/google-drive.svg" }, //Google drive
            { FolderType.Dropbox, "./assets/img/icons/logos/dropbox.svg" }, //Dropbox
            { FolderType.OneDrive, "./assets/img/icons/logos/onedrive.svg" }, //OneDrive
            { FolderType.Box, "./assets/img/icons/logos/box.svg" }, //Box
            { FolderType.SharepointDocument, "./assets/img/icons/logos/sharepoint.svg" }, //Sharepoint
            { FolderType.SlackChannel, "./assets/img/icons/logos/slack.svg" }, //Slack
            { FolderType.GmailInbox, "./assets/img/icons/logos/gmail.svg" }, //Gmail
            { FolderType.ConfluenceSpace, "./assets/img/icons/logos/confluence.svg" }, //Confluence
            { FolderType.JiraProject, "./assets/img/icons/logos/jira.svg" }, //Jira
            { FolderType.OutlookMailInbox, "./assets/img/icons/logos/outlook.svg" }, //Outlook
            { FolderType.OutlookCalendar, "./assets/img/icons/logos/outlook.svg" }, //Outlook
            { FolderType.OutlookContacts, "./assets/img/icons/email.svg" }, //Outlook
            { FolderType.MicrosoftTeamsChannel, "./assets/img/icons/logos/microsoft-teams.svg" }, //Microsoft Teams
            { FolderType.GitHubRepository, "./assets/img/icons/logos/github.svg" }, //GitHub
            { FolderType.AWS, "./assets/img/icons/logos/aws.svg" }, //AWS
            { FolderType.Azure, "./assets/img/icons/logos/microsoft.svg" }, //Azure
            { FolderType.FTP, "./assets/img/icons/ftp.svg" }, //FTP
            { FolderType.Website, "./assets/img/icons/website.svg" }, //Website
            { FolderType.XKCD, "./assets/img/icons/logos/xkcd.svg" }, //XKCD
            { FolderType.Zendesk, "./assets/img/icons/logos/zendesk.svg" }, //Zendesk
            { FolderType.Zapier, "./assets/img/icons/logos/zapier.svg" }, //Zapier
            { FolderType.BookmarkCollection, "./assets/img/icons/folder-bookmark.svg" }, //Bookmark collection
            { FolderType.BrowserHistory, "./assets/img/icons/folder-history.svg" }, //Browser History

            { FolderType.LocalDrive, "./assets/img/icons/logos/hard-drive.svg" },
            { FolderType.LocalFolderNetwork, "./assets/img/icons/network-folder.svg" },
            { FolderType.LocalFolderRemovable, "./assets/img/icons/removable-folder.svg" },
            { FolderType.LocalFolderSupported, ElectronBridge.OS == OS.MacOS ? "./assets/img/icons/desktop-folders/folder-macos.svg" : "./assets/img/icons/desktop-folders/folder-windows.svg" },
            { FolderType.LocalCloudStorage, "./assets/img/icons/folder-team.svg" },
            { FolderType.LocalFolderUnSupported, ElectronBridge.OS == OS.MacOS ? "./assets/img/icons/desktop-folders/folder-macos.svg" : "./assets/img/icons/desktop-folders/folder-windows.svg" },
            { FolderType.ZIPArchive, "./assets/img/icons/archives.svg" }, //ZIP archive.
            
            { FolderType.RegularFolder, "./assets/img/icons/folder.svg" }, //Regular folder

            { FolderType.GmailInboxPrimary, "./assets/img/icons/mail-inbox.svg" }, //Gmail INBOX-priority:primary
            { FolderType.GmailOutbox, "./assets/img/icons/mail-outbox.svg" },
            { FolderType.GmailSent, "./assets/img/icons/mail-sent.svg" }, //Gmail SENT
            { FolderType.GmailImportant, "./assets/img/icons/mail-important.svg" }, //Gmail THREADS_CONTAINER-label:IMPORTANT
            { FolderType.GmailImportantAutomatically, "./assets/img/icons/mail-important.svg" },
            { FolderType.GmailUnreadAutomatically, "./assets/img/icons/mail-unread.svg" }, //Gmail UNREAD
            { FolderType.GmailDraft, "./assets/img/icons/mail-drafts.svg" }, //Gmail DRAFT
            { FolderType.GmailMainLabel, "./assets/img/icons/folder.svg" }, //Gmail
            { FolderType.GmailInboxType, "./assets/img/icons/folder.svg" }, //Gmail
            { FolderType.GmailEmailCategory, "./assets/img/icons/folder.svg" }, //Gmail
            { FolderType.GmailCategoryPromotions, "./assets/img/icons/mail-label-promotions.svg" }, //Gmail CATEGORY_PROMOTIONS
            { FolderType.GmailCategorySocial, "./assets/img/icons/mail-label.svg" }, //Gmail CATEGORY_SOCIAL
            { FolderType.GmailCategoryPersonal, "./assets/img/icons/mail-label.svg" }, //Gmail CATEGORY_PERSONAL
            { FolderType.GmailCategoryUpdates, "./assets/img/icons/mail-label.svg" }, //Gmail CATEGORY_UPDATES
            { FolderType.GmailCategoryForums, "./assets/img/icons/mail-label.svg" }, //Gmail CATEGORY_FORUMS
            { FolderType.GmailStared, "./assets/img/icons/mail-label-star.svg" }, //Gmail THREAD_TYPE-rfc822msgid/STARRED
            { FolderType.GmailChat, "./assets/img/icons/mail-label.svg" }, //Gmail CHAT 
            { FolderType.GmailTrash, "./assets/img/icons/mail-bin.svg" }, //Gmail TRASH
            { FolderType.GmailArchived, "./assets/img/icons/mail-archive.svg" }, //Gmail archived emails
            { FolderType.GmailSpam, "./assets/img/icons/mail-bin.svg" }, //Gmail SPAM

            { FolderType.SharepointLibrary, "./assets/img/icons/folder.svg" }, //Sharepoint
            { FolderType.SharepointList, "./assets/img/icons/folder.svg" }, //Sharepoint
            { FolderType.EmailDomain, "./assets/img/icons/folder.svg" }, //Email Domain
            { FolderType.EmailAddress, "./assets/img/icons/folder.svg" }, //Email Address
            { FolderType.PhoneNumber, "./assets/img/icons/folder.svg" }, //Phone Number

            { FolderType.OutlookEmailFolder, "./assets/img/icons/folder.svg" }, //Outlook email folder
            { FolderType.ConfluenceCollection, "./assets/img/icons/folder.svg" },
            { FolderType.Local_WikiCollection, "./assets/img/icons/folder.svg" },
            { FolderType.GitHubOrgFolder, "./assets/img/icons/folder.svg" }, //GitHub
            { FolderType.LocalFolderGitHub, "./assets/img/icons/folder.svg" }, //GitHub
            { FolderType.GitLabGroupFolder, "./assets/img/icons/folder.svg" },
            { FolderType.LocalFolderGitLab, "./assets/img/icons/folder.svg" },

            { FolderType.ProFeatures, "./assets/img/icons/folder.svg" }, //Pro Features
            { FolderType.Tag, "./assets/img/icons/folder.svg" }, //Tag

            { FolderType.OneNoteSection, "./assets/img/icons/logos/onenote.svg" }, //OneNote Section
            { FolderType.OneNoteNotebook, "./assets/img/icons/logos/onenote.svg" }, //OneNote Notebook

            { FolderType.EvernoteNotebook, "./assets/img/icons/logos/evernote.svg" }, //Evernote Notebook
        };

        /// <summary>
        /// Consulted only for types that FolderTypeImage lacks.
        /// </summary>
        public static Dictionary<FolderType, string> FolderTypeIcon = new Dictionary<FolderType, string>()
        {
            { FolderType.MicrosoftTeamsConversation, "fal fa-file-alt" }, //Microsoft Teams
        };

        /// <summary>
        /// Starts empty; GetFolderRenderInfo checks it last, after the image and icon tables.
        /// </summary>
        public static Dictionary<FolderType, string> FolderTypeEmojiAsUnicode = new Dictionary<FolderType, string>()
        {


        };


        /// <summary>
        /// Stacks a subfolder pane above a file pane for one folder, both driven by one search box.
        /// Each search resets the shared count and runs a folder query and a content query on the
        /// same endpoint. The search is recursive only while a query or filters are set, so plain
        /// browsing lists direct children and searching covers the subtree.
        /// </summary>
        private static IComponent RenderSearchArea(UID.UID128 selectedFolderUID, Func<FolderRenderDetails, Task> onFolderSelected)
        {
            (IComponent filesSearchArea, var fileSearchRenderer) = EmbeddedSearchArea.CreateWithoutSearchBox();
            (IComponent folderPane, var folderSearchRenderer) = EmbeddedSearchArea.CreateWithoutSearchBox();
            // Dropping the flex grow and shrink classes lets both panes take their content height
            // inside the shared scroll container.
            folderPane.Class("folder-search-area").Render().classList.remove("flex-grow-1", "flex-shrink-1");
            filesSearchArea.Class("files-search-area").Render().classList.remove("flex-grow-1", "flex-shrink-1");

            folderSearchRenderer.NoScrolling().WithSelection();
            fileSearchRenderer.NoScrolling().WithSelection();

            fileSearchRenderer.IsFolderRenderer = true;
            folderSearchRenderer.IsFolderRenderer = true;

            // Stays hidden until a folder hit renders, and collapses again when the folder query
            // returns nothing.
            folderPane.Collapse();

            folderSearchRenderer.WrapResults().WithCustomizedRenderer((hit, card) =>
            {
                folderPane.Show();
                // Entering a folder card turns its node into FolderRenderDetails and hands it to
                // the caller. The resulting path change replaces this whole search area.
                card.OnEnter = () =>
                {
                    //Notify the parent that the user has selected a folder
                    onFolderSelected(GetFolderRenderInfo(hit.Node)).FireAndForget();
                };
                return new ReplacedResult(card);
            });


            // Declared before the search box lambda refers to it and assigned further down; the
            // null-conditional calls cover the gap between the two.
            Action<bool> switchParents = null;
            // Both renderers add to this total, which is reset at the start of each search.
            // Example: 3 folders plus 12 files shows 15.
            var resultsCount = 0;
            var searchBox = new SearchBoxComponent(new Parameters(), false, (sr) =>
            {
                resultsCount = 0;
                // Filters alone also count as a search, which switches both queries to recursive.
                var hasSearch = !string.IsNullOrWhiteSpace(sr.Query?.Value) || sr.Filters?.Any() == true;
                if (string.IsNullOrEmpty(sr?.Query?.Value))
                {
                    // The folder query below runs on a clone with its own ApproximateCount sort,
                    // so this Timestamp default for an empty query concerns the file request.
                    sr.WithSortMode(SortModeEnum.Timestamp);
                }
                // The folder renderer is made the search box's parent at the start of each search,
                // and the file renderer takes over when the folder query finds nothing.
                switchParents?.Invoke(true);
                folderSearchRenderer
                .WithRequest(sr.Clone().WithSortMode(SortModeEnum.ApproximateCount))
                .WithResultsPerPage(50)
                .WithNoResultsMessage(_ => { folderPane.Collapse(); switchParents?.Invoke(false); return Empty(); })
                .WithEndpoint("folders", selectedFolderUID.ToString(), "is-recursive", hasSearch ? "true" : "false", "content", "false")
                .BeginSearch();

                // The no-results message appears only while a query or filters are set; plain
                // browsing of an empty folder shows nothing.
                fileSearchRenderer
                .WithRequest(sr)
                .WithNoResultsMessage((_, proCount) => hasSearch ? GetNoResultsMessageFolderRenderer(sr, selectedFolderUID, proCount) : Empty())
                .WithEndpoint("folders", selectedFolderUID.ToString(), "is-recursive", hasSearch ? "true" : "false", "content", "true")
                .BeginSearch();

            });
            // Folder and file counts arrive separately and are summed into the box's single count.
            folderSearchRenderer.WithResultsCount((count, tooltip) =>
            {
                resultsCount += count;
                searchBox.SetResultsCount(resultsCount, tooltip);
            });
            fileSearchRenderer.WithResultsCount((count, tooltip) =>
            {
                resultsCount += count;
                searchBox.SetResultsCount(resultsCount, tooltip);
            });
            // true selects the folder renderer and false the file renderer as the search box's
            // parent.
            switchParents = (v) =>
            {
                if (v)
                {
                    searchBox.SetParentRenderer(folderSearchRenderer);
                }
                else
                {
                    searchBox.SetParentRenderer(fileSearchRenderer);
                }
            };

            // Ranking controls sit on the search box but act only on the file renderer.
            var rankingModifiers = Button("").W(36).H(36).SetIcon(SearchRenderer.GetTextAndIconFor(SortModeEnum.Relevance).icon, "", false);
            var defaultRankings = EmbeddedSearchArea.GetDefaultRankingModifiers(searchBox);
            fileSearchRenderer.WithRanking(rankingModifiers, defaultRankings);


            var facetsRenderer = fileSearchRenderer.RenderFacets();
            // A facet change hides the folder pane until the next folder hit shows it again.
            fileSearchRenderer.OnFacetsChanged(sr => { folderPane.Collapse(); });

            folderSearchRenderer.WithPosition(SearchAreaPosition.Top);
            fileSearchRenderer.WithPosition(SearchAreaPosition.Bottom);

            searchBox.AppendToSearchBox(rankingModifiers);

            // Runs the first search at once, after both renderers and switchParents are set up, so
            // the folder's contents show without any input.
            searchBox.TriggerSearch();
            // H(10) with Grow(1) gives the scroll area a small base height that grows to fill the
            // space left below the search box and facets.
            return VStack().S().Children(
                searchBox.WS(),
                facetsRenderer.WS(),
                ScrollBar.ScrollY(
                       VStack()
                       .Children(
                           folderPane.HeightAuto(),
                           filesSearchArea.HeightAuto()
                       )
                    ).H(10).Grow(1).WS()
            );

        }

        /// <summary>
        /// Space-level twin of RenderSearchArea. Folder hits are limited to rootFolderUIDs through
        /// target UIDs, and files are searched through the space endpoint. Unlike the folder
        /// variant, it keeps no result count, sets no sort or pane positions, and counts only a
        /// text query as a search.
        /// </summary>
        private static IComponent RenderSpaceSearchArea(UID.UID128 spaceUID, UID.UID128[] rootFolderUIDs, Func<FolderRenderDetails, Task> onFolderSelected)
        {

            (var filesSearchArea, var fileSearchRenderer) = EmbeddedSearchArea.CreateWithoutSearchBox();
            (var folderPane, var folderSearchRenderer) = EmbeddedSearchArea.CreateWithoutSearchBox();
            folderPane.Render().classList.remove("flex-grow-1", "flex-shrink-1");
            filesSearchArea.Render().classList.remove("flex-grow-1", "flex-shrink-1");


            folderSearchRenderer.NoScrolling().WithSelection();
            fileSearchRenderer.NoScrolling().WithSelection();

            folderPane.Collapse();

            folderSearchRenderer.WrapResults().WithCustomizedRenderer((hit, card) =>
            {
                folderPane.Show();
                card.OnEnter = () =>
                {
                    //Notify the parent that the user has selected a folder
                    onFolderSelected(GetFolderRenderInfo(hit.Node)).FireAndForget();
                };
                return new ReplacedResult(card);
            });


            Action<bool> switchParents = null;
            var searchBox = new SearchBoxComponent(new Parameters(), false, (sr) =>
            {
                // Filters are ignored here, so a filters-only search never shows the no-results
                // message.
                var hasSearch = !string.IsNullOrWhiteSpace(sr.Query?.Value);
                switchParents?.Invoke(true);
                folderSearchRenderer
                .WithRequest(sr.Clone().WithTargetUIDs(rootFolderUIDs))
                .WithNoResultsMessage(_ => { folderPane.Collapse(); switchParents?.Invoke(false); return Empty(); })
                .BeginSearch();

                fileSearchRenderer
                .WithRequest(sr)
                .WithNoResultsMessage((_, proCount) => hasSearch ? GetNoResultsMessageFolderRenderer(sr, spaceUID, proCount) : Empty())
                .WithEndpoint(Search.SpacesSearchEndpoint(spaceUID))
                .BeginSearch();

            });

            // Same parent switching as in RenderSearchArea: folders first, files once the folder
            // query comes back empty.
            switchParents = (v) =>
            {
                if (v)
                {
                    searchBox.SetParentRenderer(folderSearchRenderer);
                }
                else
                {
                    searchBox.SetParentRenderer(fileSearchRenderer);
                }
            };


            var rankingModifiers = Button("").W(36).H(36).SetIcon(SearchRenderer.GetTextAndIconFor(SortModeEnum.Relevance).icon, "", false);
            var defaultRankings = EmbeddedSearchArea.GetDefaultRankingModifiers(searchBox);
            fileSearchRenderer.WithRanking(rankingModifiers, defaultRankings);


            var facetsRenderer = fileSearchRenderer.RenderFacets();
            fileSearchRenderer.OnFacetsChanged(sr => { folderPane.Collapse(); });

            searchBox.AppendToSearchBox(rankingModifiers);

            // Fires the initial space-wide search after all renderers are wired.
            searchBox.TriggerSearch();
            return VStack().S().Children(
                searchBox.WS(),
                facetsRenderer.WS(),
                ScrollBar.ScrollY(
                       VStack()
                       .Children(
                           folderPane.HeightAuto(),
                           filesSearchArea.HeightAuto()
                       )
                    ).H(10).Grow(1).WS()
            );

        }


        /// <summary>
        /// Picks the empty-results message. A null folder asks for a folder, an empty query reports
        /// an empty or inaccessible folder, proCount above zero offers Pro, and any other case
        /// offers a global search. In RenderSearchArea a filters-only search reaches the
        /// empty-query branch, because the callers build this message only while a search is
        /// active.
        /// </summary>
        private static IComponent GetNoResultsMessageFolderRenderer(SearchRequest sr, UID.UID128 selectedFolderUID, int proCount)
        {
            var stack = VStack().WS().PT(32).PB(16).AlignItemsCenter();

            if (selectedFolderUID is null)
            {
                stack.Children(
                    Image("./assets/img/icons/folder.svg").MaxWidth(150.px()).Width(50.percent()),
                    TextBlock(T.t("Select a folder first")).Medium().SemiBold().PT(8)
                );
            }
            else
            {
                if (string.IsNullOrWhiteSpace(sr.Query?.Value))
                {

                    stack.Children(
                        Image("./assets/img/icons/no-results.svg").MaxWidth(150.px()).Width(50.percent()),
                        TextBlock(T.t("This folder is empty!")).Medium().SemiBold().PT(8),
                        TextBlock(T.t("... or you do not have permission to access it.")).Tiny().Secondary().PT(16)
                    );


                }
                else if (proCount > 0)
                {
                    stack.Children(
                        Image("./assets/img/icons/pro.svg").MaxWidth(150.px()).Width(50.percent()),
                        TextBlock(proCount > 1 ? T.t($"Unlock {proCount:n0} more results when you upgrade to Pro") : T.t($"Unlock one more result when you upgrade to Pro")).Medium().SemiBold().PT(8),
                        TextBlock("Curiosity Pro unlocks search on file contents, GPT-4 access and more!").PT(8).Secondary(),
                        RenderUpgradeToProButton()
                    );
                }
                else
                {
                    // The permission hint shows only outside the desktop app. "Search everywhere"
                    // navigates to the global search route with the same request.
                    stack.Children(
                        Image("./assets/img/icons/no-results.svg").MaxWidth(150.px()).Width(50.percent()),
                        TextBlock(T.t("Oops!... No more results to show...")).Medium().SemiBold().PT(8),
                        If(!App.IsDesktopApp, TextBlock(T.t("You might not have permission to access some of the results. Please try another search, or remove any filters...")).Tiny().Secondary().PT(16)),
                        Button("Search everywhere 🔍").PT(24).Primary().OnClick(() => Router.Navigate(DefaultRoutes.SearchFor(sr), false))
                    );
                }
            }
            return stack;
        }

        /// <summary>
        /// Opens the upgrade modal with the NoResults reason, without awaiting it.
        /// </summary>
        internal static IComponent RenderUpgradeToProButton()
        {
            return Button(T.t("Upgrade to find even more")).SetIcon(Tesserae.Emoji.sparkles_1f4ab, false).Primary().PT(16).OnClick(() => UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.NoResults).FireAndForget());

        }

        /// <summary>
        /// Unlike TryGetFolderType, this returns false when the metadata is missing or its type
        /// does not parse, so callers must check the result before trusting folderType.
        /// </summary>
        public static bool TryParseFolderType(Node folderNode, out FolderType folderType)
        {
            folderType = FolderType.LocalFolderSupported;
            return folderNode.UnsafeTryGetAs<FolderRenderMetadata>("Metadata", out var metadata) && Enum.TryParse(metadata.FolderType, out folderType);
        }
    }
}
