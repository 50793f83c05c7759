/*
 * Lets a user pick folders to sync from a tree that a supplied async lookup fetches, and tracks
 * the current selection, the folders added since construction, and the initially chosen folders
 * that were dropped. The constructor wraps the lookup and builds a split view with a lazily
 * expanding Nav on the left and a live list of chosen folders on the right. It can also build a
 * simpler card grid for the Documents, Downloads and Desktop folders, then starts LoadRootFolders
 * without awaiting it. LoadRootFolders fills the Nav and the three default-folder observables, and
 * each Nav link expands through LoadFoldersFor, which recurses for its children. _selected changes
 * only through SelectFolder, RemoveFolder and the auto-selection in LoadRootFolders, and every
 * view bound to it is redrawn from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using Newtonsoft.Json;
using Tesserae;
using TNT;

namespace Mosaik.Components
{
    public class FolderPathsSelector : IComponent
    {
        /// <summary>
        /// Root container that holds either the split view or the default-folder card grid, and
        /// only one of them at a time.
        /// </summary>
        readonly Stack _stack;
        readonly SplitView _split;
        /// <summary>
        /// Left-pane tree whose links load their child folders only when expanded.
        /// </summary>
        readonly Nav _nav;
        /// <summary>
        /// Live selection, and the source every Defer in this class is bound to, so any add or
        /// remove redraws the selected list, the default-folder cards and the Add buttons.
        /// </summary>
        readonly ObservableList<FolderInfo> _selected;
        /// <summary>
        /// Snapshot of the constructor's folders that is never changed afterwards; it is the
        /// baseline for Added and decides which removals are recorded in _removed.
        /// </summary>
        readonly ReadOnlyArray<FolderInfo> _initialSelected;
        /// <summary>
        /// Initially selected folders the user has since removed; a folder leaves this list again
        /// if it is re-selected.
        /// </summary>
        readonly ObservableList<FolderInfo> _removed;
        readonly Func<string, Task<FolderInfo[]>> _getFolders;
        /// <summary>
        /// Supplies an optional extra control shown next to the Add button of each expanded folder;
        /// a null result shows nothing there.
        /// </summary>
        readonly Func<FolderInfo, Button?> _extraFolderButton;
        /// <summary>
        /// When set, every added folder gets this as its Source without a dialog, and selected rows
        /// omit the source label.
        /// </summary>
        readonly string? _fixedSourceName;

        public Tesserae.IObservable<IReadOnlyList<FolderInfo>> Selected => _selected;

        /// <summary>
        /// Recomputed on each read as the selection minus the initial snapshot using FolderInfo
        /// equality; e.g. initial {A} and current {A, B} give [B].
        /// </summary>
        public IReadOnlyList<FolderInfo> Added => _selected.Except(_initialSelected).ToArray();

        public Tesserae.IObservable<IReadOnlyList<FolderInfo>> Removed => _removed;

        /// <summary>
        /// Filled by LoadRootFolders when the root listing contains the matching special folder;
        /// while it is null the simple-view card for it renders disabled.
        /// </summary>
        private Tesserae.SettableObservable<FolderInfo?> _documentsDefaultFolderLazy = new(null);
        private Tesserae.SettableObservable<FolderInfo?> _downloadsDefaultFolderLazy = new(null);
        private Tesserae.SettableObservable<FolderInfo?> _desktopDefaultFolderLazy = new(null);

        public FolderPathsSelector(
            Func<string, Task<FolderInfo[]>> getFolders,
            Func<FolderInfo, Button?> extraFolderButton,
            FolderInfo[] selectedFolders,
            string? fixedSourceName,
            Tesserae.IObservable<bool>? showSimpleView = null
        )
        {
            // Any failure of the caller's lookup becomes an error toast and an empty array.
            // LoadRootFolders then shows "No folder found!", and an expanded folder shows only its
            // Add row instead of throwing.
            _getFolders = async (path) =>
            {
                try
                {
                    return await getFolders(path);
                }
                catch (Exception e)
                {
                    UI.Toast().Error("Failed to load sub folders: " + e.Message);
                    return Array.Empty<FolderInfo>();
                }
            };
            _extraFolderButton = extraFolderButton;
            _fixedSourceName = fixedSourceName;
            // A null argument is treated as no initial selection.
            _initialSelected = selectedFolders ?? new FolderInfo[] { };
            // Copies the initial folders into a new list, so later adds and removes leave
            // _initialSelected unchanged.
            _selected = new(_initialSelected.ToArray());
            _removed = new(new FolderInfo[] { });

            _stack = UI.VStack().S();

            _nav = UI.Nav().Compact().NoLinkStyle().PR(8);

            var selectedList = UI.Defer
                (_selected,
                (sel) =>
                {
                    // An empty selection is shown as syncing everything in the split view, and as
                    // an invitation to add items when a simple-view flag was supplied.
                    if (sel.Count == 0)
                    {
                        if (showSimpleView is not null)
                            return 
                                UI.TextBlock(T.t("Add anything to sync its contents."))
                                .AsTask();
                        return UI.VStack()
                        .Children(
                            UI.HStack().AlignItemsCenter()
                            .Children(
                                UI.Icon("fal fa-sync-alt").PR(8),
                                UI.TextBlock(T.t("Syncing everything")).SemiBold().PT(16).PB(16)
                            ),
                            UI.TextBlock(T.t("Add items to restrict sync to its contents.")))
                        .AsTask();
                    }
                    return UI.VStack()
                    .Children(
                        sel.Select(s => GetButtonForSelectedFolder(s))
                        )
                    .WS()
                    .AsTask();
                }).PL(8).WS();
            // Two fixed, equal, non-resizable halves 300 px high; the right half also shows a live
            // count of removed folders below the selected list.
            _split = UI.SplitView()
                        .SplitInMiddle()
                        .NotResizable()
                        .HS()
                        .Left(UI.VStack()
                                .H(300)
                                .Grow(1)
                                .Children(
                                    UI.TextBlock("Available").SemiBold().Primary().PB(16),
                                    UI.VStack().Children(_nav).WS().ScrollY()
                                ), "")
                        .Right(UI.VStack()
                                .H(300)
                                .Grow(1)
                                .Children(
                                    UI.TextBlock("Selected").SemiBold().Primary().PB(16),
                                    selectedList.S().ScrollY(),
                                    UI.Defer(Removed, (rem) =>
                                        UI.TextBlock(T.t($"Removed: {rem.Count}"))
                                        .NoWrap()
                                        .Tiny()
                                        .TextRight()
                                        .AsTask()
                                        )
                                        .AlignEnd()
                                ), "");

            // The card grid is offered only when a simple-view flag is supplied and nothing was
            // preselected; otherwise only the split view is used and the flag is ignored.
            if (showSimpleView is not null && !_initialSelected.Any())
            {
                var addContentGrid = UI.HStack().Wrap().S();
                
                // The OS value picks the per-platform icon file for each card.
                var os = ElectronBridge.OS;

                addContentGrid.Add(CreateDefaultFolderButton(
                        UI.Image($"./assets/img/icons/desktop-folders/folder-docs-{os}.svg"),
                        T.t("Documents"),
                        _documentsDefaultFolderLazy));

                addContentGrid.Add(CreateDefaultFolderButton(
                        UI.Image($"./assets/img/icons/desktop-folders/folder-pictures-{os}.svg"),
                        T.t("Downloads"),
                        _downloadsDefaultFolderLazy));

                addContentGrid.Add(CreateDefaultFolderButton(
                        UI.Image($"./assets/img/icons/desktop-folders/folder-desktop-{os}.svg"),
                        T.t("Desktop"),
                        _desktopDefaultFolderLazy));

                // Clearing first keeps exactly one of the grid or the split view in the stack each
                // time the flag changes.
                showSimpleView.Observe(currentlyShowSimpleView =>
                {
                    _stack.Clear();

                    if (currentlyShowSimpleView)
                        _stack.Add(addContentGrid);
                    else
                        _stack.Add(_split);
                });

                // The grid is shown initially, and the observer above swaps the views on changes
                // of the flag.
                _stack.Add(addContentGrid);
            }
            else
                _stack.Add(_split);

            // The same condition is passed on, so in simple-view mode the default folders found at
            // the root are selected automatically; loading is not awaited, and the views fill in
            // as it completes.
            LoadRootFolders((showSimpleView is not null && !_initialSelected.Any()))
                .FireAndForget();
        }

        /// <summary>
        /// Builds one card for a default folder that is redrawn when either the selection or that
        /// folder's observable changes, so its checkbox always mirrors whether the folder is in
        /// _selected.
        /// </summary>
        IComponent CreateDefaultFolderButton(Image image, string title,
            Tesserae.IObservable<FolderInfo?> defaultFolderLazy
        ) =>
            UI.Defer(_selected, defaultFolderLazy, (selected, maybeLoadedDefaultFolderLazy) =>
                {
                    var cb = UI.CheckBox("");

                    var button = UI.Button("")
                        .MinHeight(100.px())
                        .W(420.px())
                        .Class("extension-grid-stack-card-small")
                        .TextLeft()
                        .ReplaceContent(
                            UI.HStack().AlignItemsCenter().S()
                                .Children(
                                    image.Contain().H(96).W(96),
                                    UI.TextBlock(title)
                                            .SemiBold()
                                            .Ellipsis()
                                            .PL(5)
                                            .W(10)
                                            .Grow(1),
                                    cb.MT(-10)
                                )
                        );

                    // Binds the loaded folder; until LoadRootFolders finds it, the card stays
                    // disabled and has no tooltip.
                    if (maybeLoadedDefaultFolderLazy is var loadedDefaultFolder and not null)
                    {
                        button.Tooltip(loadedDefaultFolder.FullPath);

                        if (selected.Contains(loadedDefaultFolder))
                            cb.Checked();
                        else
                            cb.Checked(false);

                        // The click action follows the checkbox state just set, so a checked card
                        // removes the folder and an unchecked one selects it; the redraw after
                        // each change swaps the action.
                        if (cb.IsChecked)
                            button.OnClick(() => RemoveFolder(loadedDefaultFolder));
                        else
                            button.OnClick(() => SelectFolder(loadedDefaultFolder));
                    }
                    else
                    {
                        button.Disabled();
                    }

                    return button.AsTask();
                }).WS();
            

        /// <summary>
        /// Requests the root level with "*". When defaultFoldersSelected is true, any Documents,
        /// Downloads or Desktop folder found there is also selected.
        /// </summary>
        async Task LoadRootFolders(bool defaultFoldersSelected = false)
        {
            try
            {
                var folders = await _getFolders("*");

                // The Nav is cleared in both branches, so a load replaces earlier links rather
                // than appending to them.
                if (!folders.Any())
                {
                    _nav.Clear();
                    _nav.Add(UI.NavLink("No folder found!"));
                }
                else
                {
                    _nav.Clear();

                    foreach (var f in folders)
                    {
                        // The three special types are kept out of the Nav and stored in their
                        // observables instead, which enables their simple-view cards. A repeat of
                        // the same type is logged to the console and the later one wins, and every
                        // other type becomes an expandable link.
                        switch (f.Type)
                        {        
                            case FolderType.MyDocuments:
                                if (_documentsDefaultFolderLazy.Value is not null)
                                    H5.Core.dom.console.error("more than one documents folder fetched");

                                _documentsDefaultFolderLazy.Value = f;

                                // Without auto-selection the special folder is only recorded, not
                                // selected.
                                if (!defaultFoldersSelected) continue;

                                _selected.Add(f);
                                break;
                            case FolderType.MyDownloads:
                                if (_downloadsDefaultFolderLazy.Value is not null)
                                    H5.Core.dom.console.error("more than one downloads folder fetched");

                                _downloadsDefaultFolderLazy.Value = f;

                                if (!defaultFoldersSelected) continue;

                                _selected.Add(f);
                                break;
                            case FolderType.MyDesktop:
                                if (_desktopDefaultFolderLazy.Value is not null)
                                    H5.Core.dom.console.error("more than one desktop folder fetched");

                                _desktopDefaultFolderLazy.Value = f;

                                if (!defaultFoldersSelected) continue;

                                _selected.Add(f);
                                break;
                            default:
                                _nav.Add(
                                    UI.NavLink(GetButtonForFolder(f))
                                        .LinksAsync(() => LoadFoldersFor(f))
                                );
                                break;
                        }
                    }
                }
            }
            catch (JsonException)
            {
                UI.Toast().Error("Failed to load folders");
            }
            catch (Exception E)
            {
                // A failure whose message mentions missing folder-selection support is shown
                // inline in the Nav; any other error gives a generic toast.
                if (E.Message.Contains("does not support folder selection"))
                {
                    _nav.Add(UI.NavLink("Folder selection not supported for this task"));
                }
                else
                {
                    UI.Toast().Error("Failed to load the folder selector");
                }
            }
        }

        /// <summary>
        /// Re-selecting drops the folder from _removed by path, which undoes an earlier removal;
        /// the Contains check keeps the same folder from being added twice.
        /// </summary>
        void SelectFolder(FolderInfo f)
        {
            _removed.RemoveAll(r => r.FullPath == f.FullPath);
            if (!_selected.Contains(f))
                _selected.Add(f);
        }

        /// <summary>
        /// Only folders from the initial snapshot are recorded as removed, so a folder added and
        /// removed in the same session leaves no trace; removal from _selected matches by FullPath.
        /// </summary>
        void RemoveFolder(FolderInfo f)
        {
            if (_initialSelected.Contains(f) && !_removed.Contains(f))
                _removed.Add(f);

            _selected.RemoveAll(r => r.FullPath == f.FullPath);
        }

        /// <summary>
        /// Row for a selected folder with a remove button, the type icon, and the name with a
        /// full-path tooltip; the source label appears only when no fixed source name is set.
        /// </summary>
        IComponent GetButtonForSelectedFolder(FolderInfo f)
        {
            return UI.Card(UI.HStack().WS()
                .AlignItemsCenter()
                .Children(
                    UI.Button("").SetIcon(Glyphs.Generic.remove, "var(--tss-danger-background-color)")
                        .OnClick(() =>
                        {
                            RemoveFolder(f);
                        }),
                    UI.Icon(GetIcon(f.Type)),
                    UI.TextBlock(f.DisplayName).Tooltip(f.FullPath).PL(8),
                    UI.Empty().W(1).Grow(1),
                    (string.IsNullOrWhiteSpace(_fixedSourceName)) ?
                            UI.TextBlock(T.t($"Source: {f.Source}")).Tiny().PL(8)
                            :
                            UI.Empty()
                ))
                .Compact();
        }

        /// <summary>
        /// Label-only button; expanding it and loading children is done by the NavLink it is
        /// wrapped in.
        /// </summary>
        IComponent GetButtonForFolder(FolderInfo f)
        {
            return UI.Button(f.DisplayName)
                .NoBackground()
                .NoHover()
                .SetIcon(GetIcon(f.Type), "");
        }

        /// <summary>
        /// Returns an Add row followed by one link per child folder, and each child link calls this
        /// method again when expanded, so the tree loads one level at a time.
        /// </summary>
        async Task<Nav.NavLink[]> LoadFoldersFor(FolderInfo folder)
        {
            var f2S = await _getFolders(folder.FullPath);

            return new Nav.NavLink[] { 
                new Nav.ComponentInNavLink(UI.HStack().Children(
                        UI.Defer(_selected, (selected) =>
                            {
                                var addBtn = UI.Button(T.t($"Add {folder.DisplayName}"))
                                    .Compact()
                                    .Tooltip(T.t($"Sync {folder.FullPath} and all sub-folders."))
                                    .Primary()
                                    .SetIcon(Glyphs.Generic.check, iconSize: TextSize.Small);

                                // Disabled when this folder or any ancestor is already selected,
                                // checked as FolderPathStartsWith(this path, selected path); e.g.
                                // a selected C:\Data makes C:\Data\Photos show "Already selected".
                                if (_selected.Any(f => FolderPathStartsWith(folder.FullPath, f.FullPath)))
                                    return addBtn
                                        .Disabled()
                                        .SetIcon("")
                                        .SetText("Already selected")
                                        .AsTask();

                                return addBtn
                                        .OnClick(() =>
                                        {
                                            // Without a fixed source name the user names the
                                            // source in a dialog; an empty name falls back to
                                            // "Disk", and the folder is selected only on OK.
                                            if (string.IsNullOrWhiteSpace(_fixedSourceName))
                                            {
                                                var txtName = UI.TextBox(text: "");
                                                UI.Dialog(
                                                        UI.Label("Source Name:").SetContent(txtName).Inline(),
                                                        UI.TextBlock("What should we call this source?")
                                                        )
                                                .OkCancel(
                                                    () =>
                                                    {
                                                        folder.Source = string.IsNullOrEmpty(txtName.Text) ? "Disk" : txtName.Text.Trim();
                                                        SelectFolder(folder);
                                                    },
                                                    primaryAction: (b) => b.SetText("Add").Primary().SetIcon(Glyphs.Generic.check, iconSize: TextSize.Small));
                                            }
                                            else
                                            {
                                                // A fixed source name is applied directly and the
                                                // folder is selected at once.
                                                folder.Source = _fixedSourceName;
                                                SelectFolder(folder);
                                            }
                                        }
                                    )
                                    .AsTask();
                            }),
                            _extraFolderButton?.Invoke(folder) ?? UI.Empty()
                ).PL(16)
                
                
                , isDisabled: false) }
                .Concat(
                from f in f2S
                select
                    UI.NavLink(GetButtonForFolder(f))
                            .LinksAsync(() => LoadFoldersFor(f))
            ).ToArray();

        }

        /// <summary>
        /// Tells whether f1 lies at or below f2 by splitting both paths into segments, so the
        /// prefix is matched by whole segments.
        /// </summary>
        private bool FolderPathStartsWith(string f1, string f2)
        {
            // A path with either separator is split on both; e.g. "C:\Data\Photos" gives ["C:",
            // "Data", "Photos"], checked against "C:\Data" as ["C:", "Data"].
            if ((f1.Contains('\\') || f1.Contains('/')))
                return f1.Split('\\', '/').StartsWith(f2.Split('\\', '/'));

            // With no separator, a leading non-alphanumeric character is used as the separator;
            // e.g. "|a|b" splits on '|' into ["", "a", "b"]. A path that starts with a letter or
            // digit and has no separator, such as "C:", gets the toast and the exception.
            var firstChar = f1.ToCharArray().First();
            if (!char.IsLetterOrDigit(firstChar))
                return f1.Split(firstChar).StartsWith(f2.Split(firstChar));

            UI.Toast().Error("Unknown path format");
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Converts a type value to a font-awesome class
        /// </summary>
        public static string GetIcon(FolderType type) =>
            type switch
            {
                FolderType.Local => "fal fa-hdd",
                FolderType.Network => "fal fa-network-wired",
                FolderType.USB => "fal fa-usb-drive",
                FolderType.Folder => "fal fa-folder",
                FolderType.OneDriveLibrary => "fal fa-clouds",
                FolderType.OneDrive => "fal fa-cloud",
                FolderType.SharepointBusiness => "fal fa-hashtag",
                FolderType.SharepointEncrypted => "fal fa-lock",
                FolderType.OneDriveShared => "fal fa-user-friends",
                FolderType.OneDriveBusiness => "fal fa-user",
                FolderType.GitHub => "fal fa-code-branch",
                FolderType.MyDocuments => "fal fa-file-alt",
                FolderType.MyDownloads => "fal fa-file-download",
                FolderType.MyDesktop => "fal fa-desktop",
                FolderType.SharpCompress => "fal fa-file-zipper",
                _ => "fal fa-folder"
            };

        /// <summary>
        /// Converts a type value to a font-awesome class
        /// </summary>
        public static string GetIconSolid(FolderType type) =>
            (type) switch
            {
                FolderType.Local => "fas fa-hdd",
                FolderType.Network => "fas fa-network-wired",
                FolderType.USB => "fas fa-usb-drive",
                FolderType.Folder => "fas fa-folder",
                FolderType.OneDriveLibrary => "fas fa-clouds",
                FolderType.OneDrive => "fas fa-cloud",
                FolderType.SharepointBusiness => "fas fa-hashtag",
                FolderType.SharepointEncrypted => "fas fa-lock",
                FolderType.OneDriveShared => "fas fa-user-friends",
                FolderType.OneDriveBusiness => "fas fa-user",
                FolderType.GitHub => "fas fa-code-branch",
                FolderType.MyDocuments => "fas fa-file-alt",
                FolderType.MyDownloads => "fas fa-file-download",
                FolderType.MyDesktop => "fas fa-desktop",
                FolderType.SharpCompress => "fas fa-file-zipper",
                _ => "fas fa-folder"
            };

        /// <summary>
        /// Returns the root stack, whose content was chosen in the constructor and is swapped by
        /// the simple-view observer.
        /// </summary>
        public H5.Core.dom.HTMLElement Render()
        {
            return _stack.Render();
        }
    }
}
