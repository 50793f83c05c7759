/*
 * Builds a desktop dialog for picking which local folders the app indexes. The constructor sets up
 * the modal, then starts LoadExistingAsync without awaiting it; Show can be called right away
 * because the content is filled in separately. The dialog body has two parts. The first lists
 * default folders from the scheduling API, each with a toggle that adds or removes a sync. The
 * second lists other synced folders taken from SpacesView.Spaces, each with a remove button and a
 * progress display. The footer offers desktop-only actions for adding folders and choosing which
 * file types to index, plus a close button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Settings;
using UID;
using static Mosaik.Schema.FolderType;
using static TNT.T;
using static Tesserae.UI;
using Mosaik.Helpers.JS;
using Mosaik.Views;
using Tesserae;

namespace Mosaik.Components
{
    /// <summary>
    /// Wraps one TutorialModal whose content is filled in after construction; callers only create
    /// it and call Show.
    /// </summary>
    public class SyncFolderModal
    {
        /// <summary>
        /// Set once in the constructor; LoadExistingAsync later sets its content and footer, and
        /// Show and the Close button act on it.
        /// </summary>
        readonly TutorialModal _modal;

        public SyncFolderModal()
        {
            // The header image is chosen by the operating system the bridge reports: macOS gets
            // the macOS folder icon and every other OS gets the Windows one. The same choice is
            // repeated for each row of the synced-folder list.
            _modal = UI.TutorialModal()
                .SetTitle(t("Local folders"))
                .SetHelpText(t(
                    "You can index folders from your computer or network devices and search your files directly in the Curiosity app."),
                    false)
                .SetImageSrc(ElectronBridge.OS == FrontEnd.Desktop.OS.MacOS
                    ? "./assets/img/icons/desktop-folders/folder-macos.svg"
                    : "./assets/img/icons/desktop-folders/folder-windows.svg", 16.px())
                .LightDismiss()
                .W(1000.px());

            // Started without awaiting, so the constructor returns before content and footer are
            // set; errors from the load do not reach the caller.
            TaskExtensions.FireAndForget(LoadExistingAsync());
        }

        async Task LoadExistingAsync()
        {
            // The scrolling area holds the default-folder section first and the synced-folder list
            // second, in the order they are added below.
            var areaStack = UI.VStack().HS().ScrollY();

            areaStack.Add(DefaultFolders());

            // Defer renders from SpacesView.Spaces and builds a new stack from the dictionary's
            // values each time it runs. Desktop, Documents and Downloads folders are left out
            // here, since that kind of folder is shown in the default-folder section instead. Rows
            // are sorted by FullPath.
            areaStack.Add(UI.Defer(Views.SpacesView.Spaces, spacesDict =>
            {
                var stack = UI.VStack().Children(spacesDict.Values
                        .Where(s => s is FolderInfo)
                        .OfType<FolderInfo>()
                        .Where(s => s.Type != Desktop
                        && s.Type != FolderType.Documents
                        && s.Type != Downloads)
                        .OrderBy(f => f.FullPath)
                        .Select(folderInfo =>
                            {
                                // Each row gets its own embedded status display keyed by the
                                // folder's TaskUID, with small icons and size animation.
                                var progress = new DataTaskStatus(folderInfo.TaskUID, DataTaskStatus.DataTaskStatusUILocation.Embedded,
                                    iconSize: 8,
                                    animateSize: true);

                                // A Progress of exactly 1 means the task is complete. One second
                                // later SpacesView reloads its data, so the list can reflect the
                                // finished sync.
                                progress.OnUpdate(status =>
                                {
                                    if (status.Progress == 1)
                                    {
                                        H5.Core.dom.window.setTimeout((res) =>
                                        {
                                            TaskExtensions.FireAndForget(Views.SpacesView.LoadDataAsync());
                                        }, 1000);

                                    }
                                });

                                var filePath = UI.TextBlock(folderInfo.DisplayName)
                                    .TextCenter()
                                    .PL(8.px());

                                // The tooltip is only added when there is a non-blank full path;
                                // the display name is always shown.
                                if (!string.IsNullOrWhiteSpace(folderInfo.FullPath))
                                {
                                    filePath.Tooltip(folderInfo.FullPath);
                                }

                                // The card row runs: remove button, folder image, name, a growing
                                // spacer that pushes the progress display to the right edge, then
                                // progress capped at 300px.
                                return UI.Card(
                                    UI.HStack()
                                                .WS()
                                                .AlignItemsCenter()
                                                .Children(
                                                UI.Button("")
                                                    .ReplaceContent(
                                                        UI.Icon("fal fa-check-square", "var(--tss-success-background-color)").SetTextSize(TextSize.Large)
                                                    )
                                                    .LessPadding()
                                                    .OnClickSpinWhile(async () =>
                                                    {
                                                        // The remove request carries only the task id and
                                                        // the current user as owner, not the whole
                                                        // folderInfo. On failure a toast shows the exception
                                                        // message. The row itself is not changed here.
                                                        await API.Scheduling.RemoveFolderSync(new FolderInfo
                                                        {
                                                            TaskUID = folderInfo.TaskUID,
                                                            OwnerUID = CurrentUser.UID,
                                                        });
                                                    }, onError: (b, e) => UI.Toast().Error(e.Message)),

                                                UI.Image(ElectronBridge.OS == FrontEnd.Desktop.OS.MacOS
                                                        ? "./assets/img/icons/desktop-folders/folder-macos.svg"
                                                        : "./assets/img/icons/desktop-folders/folder-windows.svg")
                                                    .Contain()
                                                    .H(30).W(30),

                                                filePath,
                                                UI.Empty().W(1).Grow(),
                                                progress.MaxWidth(300.px())
                                        )
                                )
                                .Compact()
                                .NoAnimation();
                            }
                        )
                    );

                return stack.AsTask();
            }));
            
            _modal.SetContent(areaStack);

            // Both action buttons are shown only when running inside Electron and App.IsDesktopApp
            // is true; the Close button is always present. The raw growing element pushes Close to
            // the far end.
            _modal.SetFooterCommands(
                UI.HStack().WS().JustifyContent(ItemJustify.End)
                    .Children(
                        UI.If(ElectronBridge.IsRunningOnElectron() && App.IsDesktopApp, UI.Button(t("Add Others"))
                        .SetIcon((UIcons)19, "", TextSize.Small, UIconsWeight.Regular, false)
                        .Primary()
                        .OnClickSpinWhile(async () =>
                        {
                            // Opens the native folder picker in folder mode. Nothing in this
                            // method adds the chosen folder to the list.
                            await API.Desktop.OpenFolderSelector(FileSelectorType.Folders);
                        }, 
                        onError: (b, e) => UI.Toast().Error(e.Message))),

                        UI.If(ElectronBridge.IsRunningOnElectron() && App.IsDesktopApp, UI.Button(t("Configure file types to index"))
                        .SetIcon((UIcons)2532, "", TextSize.Small, UIconsWeight.Regular, false)
                        .OnClick(() =>
                        {
                            // A separate 600x400 modal is created on every click, so each click
                            // shows a fresh instance.
                            var fileTypesModal = UI.Modal(UI.TextBlock(t("File types to index")).SemiBold().Medium())
                                .ShowCloseButton()
                                .W(600)
                                .H(400);

                            // The content comes from PreferencesView through Defer, centred and
                            // stretched to fill the modal.
                            fileTypesModal.Content(
                                UI.VStack()
                                    .AlignItemsCenter()
                                    .JustifyContent(ItemJustify.Center)
                                    .Children(
                                        UI.Defer(PreferencesView.CreateOnlyComputerTypesContent).S()
                                    )
                                    .S());

                            fileTypesModal.Show();
                        })),

                        UI.Raw().Grow(),

                        UI.Button(t("Close"))
                            .OnClick(() => _modal.Hide())
                    )
            );
        }

        /// <summary>
        /// Returns the stack at once and fills it in the background, so callers get a placeholder
        /// that fills itself in. This is public static, so it can be placed outside this dialog as
        /// well.
        /// </summary>
        public static IComponent DefaultFolders()
        {
            var stack = UI.VStack();

            async Task LoadDefaultsAsync()
            {
                // The heading and spinner only show while the API call is pending; Clear removes
                // both before the real content is added.
                stack.Add(UI.HorizontalSeparator(t("Default Folders")).Left());
                stack.Add(UI.Spinner("Loading..."));

                var defaultsCache = await API.Scheduling.ListDefaultFoldersAsync();
                stack.Clear();

                // With an empty result nothing is added back after Clear, so the section
                // disappears entirely, heading included.
                if (defaultsCache.Any())
                {
                    stack.Add(UI.HorizontalSeparator(t("Default Folders")).Left());

                    // This holds each row's checked state, keyed by FullPath. A folder starts
                    // checked when its TaskUID is already a key in SpacesView.Spaces. ToDictionary
                    // throws if two defaults share a FullPath.
                    var defaultFoldersFrontendState = new Tesserae.ObservableDictionary<string, bool>(
                        defaultsCache.ToDictionary(
                            df => df.FullPath,
                            df => SpacesView.Spaces.ContainsKey(df.TaskUID)), true);

                    // The foreach variable is captured fresh each iteration, so each row's
                    // handlers act on their own df. df is a mutable object shared by that row's
                    // closures.
                    foreach (var df in defaultsCache)
                    {
                        // This renders the toggle from the shared state dictionary and is passed
                        // to Defer below. The index throws if df.FullPath is not a key.
                        async Task<IComponent> UpdateReceived(IReadOnlyDictionary<string, bool> folderStates)
                        {
                            if (folderStates[df.FullPath])
                            {
                                Button checkBtn;
                                return (UI.Button("")
                                            .Var(out checkBtn)
                                            .ReplaceContent(
                                                UI.Icon("fal fa-check-square", "var(--tss-success-background-color)").SetTextSize(TextSize.Large)))
                                            .LessPadding()
                                            .OnClick(() =>
                                            {
                                                // The spinner replaces the button until the state
                                                // dictionary changes, which makes Defer rebuild the
                                                // toggle.
                                                checkBtn.ToSpinner();
                                                Task.Run(async () =>
                                                {
                                                    try
                                                    {
                                                        await API.Scheduling.RemoveFolderSync(df);
                                                        // Setting false makes the toggle render unchecked.
                                                        // On failure the state is set back to true, which
                                                        // still rebuilds the toggle and removes the spinner.
                                                        defaultFoldersFrontendState[df.FullPath] = false;
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        UI.Toast().Error(e.Message);
                                                        defaultFoldersFrontendState[df.FullPath] = true;
                                                    }
                                                }).FireAndForget();
                                            });
                            }

                            Button uncheckedBtn;
                            return (UI.Button("")
                                    .Var(out uncheckedBtn)
                                    .ReplaceContent(
                                        UI.Icon("fal fa-square", "var(--tss-secondary-foreground-color)").SetTextSize(TextSize.Large)))
                                    .LessPadding()
                                    .OnClick(() =>
                                    {
                                        uncheckedBtn.ToSpinner();
                                        Task.Run(async () =>
                                        {
                                            try
                                            {
                                                // The in-place flag is set from App.IsDesktopApp
                                                // before the request, so desktop installs ask for
                                                // in-place indexing.
                                                df.InPlace = App.IsDesktopApp;

                                                var newDef = await API.Scheduling.AddFolderSync(df);

                                                Analytics.Track(Analytics.EventType.AddDefaultFolder, new
                                                {
                                                    Type = df.Type.ToString()
                                                });

                                                // Every field of the server's result is copied into
                                                // the captured df rather than replacing it. The same
                                                // df object is used by the remove handler and by
                                                // later renders, so a later uncheck sends the new
                                                // TaskUID and details.
                                                df.RootFolderUID = newDef.RootFolderUID;
                                                df.Type = newDef.Type;
                                                df.FullPath = newDef.FullPath;
                                                df.DisplayName = newDef.DisplayName;
                                                df.Icon = newDef.Icon;
                                                df.Source = newDef.Source;
                                                df.ExternalLink = newDef.ExternalLink;
                                                df.FilesCount = newDef.FilesCount;
                                                df.SizeMB = newDef.SizeMB;
                                                df.IndexableFilesCount = newDef.IndexableFilesCount;
                                                df.OwnerUID = newDef.OwnerUID;
                                                df.IsPublic = newDef.IsPublic;
                                                df.InPlace = newDef.InPlace;
                                                df.LastRun = newDef.LastRun;
                                                df.TaskUID = newDef.TaskUID;
                                                df.TaskHash = newDef.TaskHash;

                                                // The key written is the returned FullPath. After
                                                // the copy above this equals df.FullPath, which
                                                // UpdateReceived reads on its next render.
                                                defaultFoldersFrontendState[newDef.FullPath] = true;
                                            }
                                            catch (Exception e)
                                            {
                                                UI.Toast().Error(e.Message);
                                                // On failure the state is written as false, so the
                                                // spinner is replaced by the unchecked box again.
                                                defaultFoldersFrontendState[df.FullPath] = false;
                                            }
                                        }).FireAndForget();
                                    });
                        }

                        var filePath = UI.TextBlock(df.DisplayName)
                            .TextCenter()
                            .PL(8.px());

                        if (!string.IsNullOrWhiteSpace(df.FullPath))
                        {
                            filePath.Tooltip(df.FullPath);
                        }

                        // An empty placeholder keeps the card layout the same when the folder has
                        // no valid task yet. The progress display is built only once, from the
                        // TaskUID known when the card is created.
                        IComponent progress = UI.Empty();

                        if (UID128.LooksValid(df.TaskUID))
                        {
                            var progressStatus = new DataTaskStatus(df.TaskUID, DataTaskStatus.DataTaskStatusUILocation.Embedded, 8, true)
                                    .HS();

                            progress = progressStatus.WS();
                        }

                        IComponent icon = null;
                        if (!string.IsNullOrWhiteSpace(df.Icon))
                        {
                            // An icon path under ./assets is drawn as a 30x30 image. Any other
                            // value is treated as a Font Awesome class with a style added, and a
                            // missing icon falls back to a plain folder glyph.
                            if (df.Icon.StartsWith("./assets"))
                            {
                                icon = UI.Image(df.Icon)
                                        .Contain()
                                        .H(30).W(30);
                            }
                            else
                            {
                                icon = UI.Icon(FontAwesome.AppendStyle(df.Icon)).SetTextSize(TextSize.MediumPlus);
                            }
                        }
                        else
                        {
                            icon = UI.Icon("fal fa-folder").SetTextSize(TextSize.MediumPlus);
                        }

                        // Only the toggle sits inside the Defer, so a state change rebuilds just
                        // the button, not the icon, name or progress.
                        var buttonStack = UI.VStack()
                            .HS()
                            .AlignItemsCenter()
                            .JustifyContent(ItemJustify.Center)
                            .Children(
                                UI.Defer(defaultFoldersFrontendState, UpdateReceived)
                            );

                        stack.Add(
                            UI.Card(
                                UI.HStack().H(48).WS().AlignItemsCenter().Children(
                                    buttonStack,
                                    icon,
                                    filePath,
                                    UI.Empty().W(1).Grow(),
                                    UI.HStack().Children(
                                        progress
                                    ).MaxWidth(300.px())
                                )
                            ).Compact().NoAnimation()
                        );
                    }
                }
            }

            // Started without awaiting, so exceptions from ListDefaultFoldersAsync are not seen by
            // the caller, and the spinner is only cleared once the call returns.
            TaskExtensions.FireAndForget(LoadDefaultsAsync());

            return stack;
        }

        /// <summary>
        /// Maps a folder type to a fixed English label. Documents, Downloads, Desktop, Drive,
        /// NetworkDrive and External each get their own name, and any other type falls back to
        /// "Private Folder". The labels are not passed through t().
        /// </summary>
        static string GetFolderName(FolderType type)
        {
            switch (type)
            {
                case FolderType.Documents:
                    return "Documents";
                case Downloads:
                    return "Downloads";
                case Desktop:
                    return "Desktop";
                case Drive:
                    return "Local Drive";
                case NetworkDrive:
                    return "Network Drive";
                case FolderType.External:
                    return "Removable Drive";
                default:
                    return "Private Folder";
            }
        }

        public void Show()
        {
            // The modal may appear before LoadExistingAsync has set its content, because the
            // constructor does not wait for that task.
            _modal.Show();
        }
    }
}
