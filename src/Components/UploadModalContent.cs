/*
 * Builds the body of an upload dialog: a target dropdown above a split view, with a file drop area
 * on the left and a queue of per-file rows on the right. One of the Init methods fills the
 * dropdown, and selecting an item stores in _uploadAction a delegate that sets _uploadPath and
 * OnClose and starts BeginUploadFileAsync. Dropped files and files passed to AddItems all go
 * through that delegate. BeginUploadFileAsync sends zip archives to ReadZip, which feeds each
 * extracted entry back into BeginUploadFileAsync or recurses for nested zips. Other files are
 * posted with a cancellable request, and their row's widgets are swapped to show the uploaded,
 * conflict, canceled or failed state.
 */
using H5;
using Tesserae;
using System.Linq;
using System.Collections.Generic;
using UID;
using System;
using TNT;
using static Tesserae.UI;
using static H5.Core.dom;
using static Retyped.zip_js;
using static Retyped.zip_js.zip;
using System.Threading;
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Mosaik.Components
{
    public class UploadModalContent
    {
        /// <summary>
        /// Shape of the server's answer to a posted file; on a conflict the exception message is
        /// also deserialized into it.
        /// </summary>
        public class FileEntryResult
        {
            public UID.UID128 UID { get; set; }
            public long Size { get; set; }
            public string ContentType { get; set; }
            public string SHA256 { get; set; }
        }

        public readonly SplitView _split;
        public readonly Dropdown _dropdownTarget;
        readonly FileDropArea _dropArea;
        readonly Stack _stackQueue;

        readonly IComponent _dropdownLine;

        /// <summary>
        /// Assigned only by dropdown OnSelected handlers and invoked once per file by the drop area
        /// and AddItems, so the target in effect at drop time decides where a file goes.
        /// </summary>
        Action<File> _uploadAction;
        /// <summary>
        /// Every upload method assigns this with ??=, so the first target used, or a value set by
        /// the owner beforehand, is kept for later uploads.
        /// </summary>
        public Action OnClose;
        /// <summary>
        /// Overwritten by each upload method; BeginUploadFileAsync receives the array current at
        /// call time, and retries reuse that same array.
        /// </summary>
        string[] _uploadPath;
        Action _onChangeToUploading;

        public string Title { get; private set; }
        public string HelpText { get; private set; }
        public Image ImageRendered { get; private set; }
        public IComponent Content { get; private set; }

        /// <summary>
        /// Items are produced lazily by GetItemsAsync and loaded without awaiting, so the dropdown
        /// fills in once the team request returns.
        /// </summary>
        public void Init()
        {
            _initialized = true;
            _dropdownTarget.Items(GetItemsAsync);
            _dropdownTarget.LoadItemsAsync().FireAndForget();
        }
        /// <summary>
        /// Hides the dropdown line and offers one preselected, disabled item, fixing the target to
        /// this group.
        /// </summary>
        public void InitForGroup(GroupNode group)
        {
            _initialized = true;
            _dropdownLine.Fade();
            _dropdownTarget.Items(
                DropdownItem(group.Name.ToTeamDisplayName())
                    .OnSelected(_ => _uploadAction = f => UploadToGroup(group, f))
                    .Selected());
            _dropdownTarget.Disabled();
        }
        /// <summary>
        /// Same fixed-target setup as InitForGroup, but uploads go to the given space.
        /// </summary>
        public void InitForSpace(UID128 spaceUID, UserDefinedSpaceMetadata space)
        {
            _initialized = true;
            _dropdownLine.Fade();
            _dropdownTarget.Items(
                DropdownItem(space.DisplayName)
                    .OnSelected(_ => _uploadAction = f => UploadToSpace(spaceUID, f))
                    .Selected());
            _dropdownTarget.Disabled();

        }

        bool _initialized = false;
        /// <summary>
        /// The dropdown holds a placeholder until an Init method replaces its items. The right pane
        /// starts at 0 percent, so the queue stays hidden until ChangeToUploading widens it.
        /// </summary>
        public UploadModalContent(Action onChangeToUploading)
        {
            _onChangeToUploading = onChangeToUploading;
            _dropdownTarget =
               UI.Dropdown()
                   .MinWidth(300.px())
                   .Items(DropdownItem("NOT INITIALIZED!"));

            _split = UI.SplitView()
                .S().NotResizable();

            _dropdownLine = UI.HStack().WS().AlignItemsCenter().MB(4)
                   .Children(UI.TextBlock("Upload to").SemiBold().Primary().PR(8),
                      _dropdownTarget.Grow(1));

            Title = "Upload Files";
            HelpText = T.t("You can upload your own files here, to your own user, a team, or public to everyone.");
            ImageRendered = UI.Image("./assets/img/icons/upload.svg").Contain().S();
            Content =
                UI.VStack().S().P(16)
                    .Children(
                        _dropdownLine.PB(8.px()),
                        _split.H(10.px()).Grow(1)
                    );

            _dropArea = UI.FileDropArea().S()
                .Multiple().OnFileDropped((da, f) => _uploadAction(f));
            
            _split.Left(_dropArea);
            _stackQueue = UI.Stack(Stack.Orientation.Vertical);
            _split.Right(_stackQueue.S().ScrollY());
            _split.RightIsSmaller(0.percent());
        }
        /// <summary>
        /// Items come in this order: public (preselected), private, then a divider, a "Teams"
        /// header and one item per team, but only if the user belongs to at least one team. Each
        /// team lambda captures its own t, so every item uploads to its own group.
        /// </summary>
        async Task<Dropdown.Item[]> GetItemsAsync()
        {
            var teams = await API.UserManagement.GetUserAccessGroupsAsync(CurrentUser.UID);
            var items =
                new Dropdown.Item[]
                    {
                    UI.DropdownItem(T.t("Everyone (public)"))
                        .OnSelected(_ => _uploadAction = UploadAsPublic)
                        .Selected(),
                    UI.DropdownItem(T.t("Myself (private)"))
                        .OnSelected(_ => _uploadAction = UploadAsPrivate)
                    };

            if (teams.Any())
            {
                items = items.Concat(new[]
                        {
                            UI.DropdownItem().Divider(),
                            UI.DropdownItem(T.t("Teams")).Header()})
                    .Concat(teams.Select(t =>
                            UI.DropdownItem(t.Name.ToTeamDisplayName())
                                .OnSelected(_ => _uploadAction = f => UploadToGroup(t, f))))
                    .ToArray();
            }
            return items;
        }
        /// <summary>
        /// Disabling the dropdown keeps the target from changing while the queue is visible; the
        /// right pane grows from 0 to 60 percent.
        /// </summary>
        void ChangeToUploading()
        {
            _onChangeToUploading?.Invoke();
            _dropdownTarget.Disabled();
            _split.RightIsSmaller(60.percent());
        }

        /// <summary>
        /// Static, with all state passed in, so ReadZip callbacks and the retry button can call it
        /// without an instance. Both callbacks are optional; retry passes neither.
        /// </summary>
        static async Task BeginUploadFileAsync(File file, Action changeToUploading, Stack stackQueue, string[] uploadPath,
            Func<UID128, Task> onUpload = null,
            Func<FileEntryResult, Task<TextBlock>> onConflictResultMessage = null)
        {
            if (!file.name.IsSupportedExtension()) {
                UI.Toast().Warning(T.t($"Unsupported file type: {file.name}"));
                return;
            }

            // Runs before the zip check, so the queue is shown even when the file is an archive
            // that will be extracted.
            changeToUploading();


            var ext = "." + file.name.GetExtension();
            // A zip is detected by extension or by MIME type. The zip library loads on demand, and
            // this method returns without waiting for extraction.
            if (ext == ".zip" || file.type == "application/zip")
            {
                ExternalLibraries.LoadZipAsync()
                    .ContinueWith(t =>
                    {
                        if (!t.IsFaulted)
                        {
                            ReadZip(file, file.name, changeToUploading, stackQueue, uploadPath);
                        }
                        else
                        {
                            console.log(t.Exception);
                            UI.Toast().Error(T.t("Failed to load zip library"));
                        }
                    })
                    .FireAndForget();
                return;
            }


            var pi = UI.ProgressIndicator().Indeterminated();
            var cts = new CancellationTokenSource();

            var btnCancel = UI.Button("").Tooltip(T.t("Cancel")).SetIcon(UIcons.xmark)
                .OnClick((s, e) =>
                {
                    cts.Cancel();
                    s.Disabled();
                }).P().M();
            // Converted to float so the progress division is fractional: 512 bytes sent of 2048
            // gives 100f * (512 / 2048f) = 25.
            var fileSize = file.size.As<float>();
            var sizeText = UI.TextBlock(ByteFormatter.FormatBytes(fileSize, 2)).Small().NoWrap();
            var iconName = file.name.GetFileIcon();
            string iconColor = file.name.GetFileIconColor();
            var icon = UI.I(UI.@_(iconName));
            icon.style.color = iconColor;
            // The file name takes the remaining width via Grow(1) with a small base width and
            // ellipsis; size and cancel sit at the end.
            var innerStack = UI.HStack().AlignItemsCenter().WS().Children(
                UI.Raw(icon).MR(8),
                UI.TextBlock(GetFileName(file.name)).SemiBold().Small().Ellipsis().Width(10.px()).Grow(1),
                sizeText,
                btnCancel
                );
            var outerStack = UI.Stack(Stack.Orientation.Vertical).Children(
                innerStack,
                pi.WS()).PL(8).PB(4).PR(8);

            stackQueue.Add(outerStack);
            try
            {
                var response = await REQ.New(uploadPath)
                    .WithSentBytesProgress(bytes =>
                    {
                        pi.Progress(
                            (100f * (bytes / fileSize)));
                    })
                    .WithParameter("source", "Upload")
                    .WithoutProgressBar()
                    .WithBlob(file, "file")
                    .WithCancellationToken(cts.Token)
                    .PostAsync<FileEntryResult>();

                // Once the response arrives, the progress bar is replaced with an empty element.
                outerStack.Replace(UI.Raw(), pi);
                var uid = response.UID;

                if (onUpload is not null)
                {
                    await onUpload(uid);
                }

                // The size label gives way to "Uploaded".
                innerStack.Replace(
                    UI.TextBlock(T.t("Uploaded")).Success().Small().AlignCenter(),
                    sizeText);

                // Deletes by the UID the server returned, then adds the file name and a "Deleted"
                // label to the row.
                async Task DeleteSelfAsync()
                {
                    await API.Files.DeleteFile(uid);

                    innerStack.Children(
                        UI.TextBlock(GetFileName(file.name)).SemiBold().Small().Ellipsis().Width(10.px()).Grow(1),
                        UI.TextBlock("Deleted").Danger().Small());
                };

                // Takes the place of the cancel button. Clicking cancels the token, disables
                // itself and starts the delete without awaiting it.
                var btnDelete = UI.Button("").SetTitle(T.t("Delete uploaded file"))
                    .SetIcon(UIcons.trash, "var(--tss-danger-background-color)")
                    .OnClick((s, e) =>
                    {
                        cts.Cancel();
                        s.Disabled();
                        DeleteSelfAsync().FireAndForget();
                    });

                innerStack.Replace(
                    btnDelete.AlignCenter(),
                    btnCancel);
            }
            catch (REQ.ConflictException conflictException)
            {
                var conflictResult =
                    UI.TextBlock(T.t("Already Exists")).Small().Danger().AlignCenter();
                if (onConflictResultMessage is not null)
                {
                    var result = JsonConvert.DeserializeObject<FileEntryResult>(conflictException.Message);
                    conflictResult = await onConflictResultMessage(result); 
                }
                outerStack.Replace(UI.Raw(), pi);
                innerStack.Replace(
                    conflictResult,
                    sizeText);
                // The cancel button is removed with nothing in its place, so conflicts get no
                // retry.
                innerStack.Replace(
                    UI.Raw(),
                    btnCancel);
            }
            catch (Exception E)
            {
                outerStack.Replace(UI.Raw(), pi);
                // Retry cancels the old token and removes the whole row. It then starts a fresh
                // upload with a new row and token, the same path and no callbacks.
                var btnRetry = UI.Button(T.t("Retry")).SetIcon(UIcons.rotate_left).OnClick((s, e) =>
                {
                    cts.Cancel();
                    stackQueue.Replace(UI.Raw(), outerStack);
                    BeginUploadFileAsync(file, changeToUploading, stackQueue, uploadPath).FireAndForget();
                });

                if (cts.IsCancellationRequested)
                {
                    innerStack.Replace(
                        UI.TextBlock(T.t("Canceled")).Small().AlignCenter(),
                        sizeText);
                }
                else
                {
                    innerStack.Replace(
                        UI.TextBlock(T.t("Failed")).Danger().Small().AlignCenter(),
                        sizeText);
                    // A toast appears only when the exception carries a non-blank message.
                    if (!string.IsNullOrWhiteSpace(E.Message))
                    {
                        UI.Toast().Error(E.Message);
                    }
                }
                innerStack.Replace(
                    btnRetry.AlignCenter(),
                    btnCancel);
            }
        }

        /// <summary>
        /// Shows a spinner modal while entries are read. workerScriptsPath is set before
        /// createReader so the library can find its worker scripts.
        /// </summary>
        static void ReadZip(Blob zipFile, string zipName, Action changeToUploading, Stack stackQueue, string[] uploadPath)
        {
            var pm = UI.ProgressModal().Title(T.t($"Extracting Zip File {zipName}")).ProgressSpin();
            pm.Show();
            zip.workerScriptsPath = "./assets/js/";
            zip.createReader(new BlobReader(zipFile), new createReaderFn(zipReader =>
            {
                zipReader.getEntries((entries) =>
                {
                    foreach (var entry in entries)
                    {
                        pm.Message(T.t($"Extracting file: {entry.filename}"));
                        // The MIME type is inferred from the entry name; entries whose type
                        // resolves to null are skipped entirely.
                        var mimeType = entry.filename.GetMimeType();
                        var writer = new BlobWriter(mimeType);

                        if (mimeType is not null)
                        {
                            entry.getData(writer, blob =>
                            {
                                // A nested zip is rewrapped as a Blob and extracted recursively,
                                // with its own modal.
                                if (mimeType == "application/zip")
                                {
                                    ReadZip(new Blob(new[] { blob.As<Blob>() }, new BlobPropertyBag()
                                    {
                                        type = mimeType
                                    }), entry.filename, changeToUploading, stackQueue, uploadPath);
                                }
                                else
                                {
                                    // Each extracted entry becomes a File named after its path
                                    // inside the archive and enters the normal upload flow,
                                    // including the extension check.
                                    BeginUploadFileAsync(new File(new[] { blob.As<Blob>() }, entry.filename, new FilePropertyBag()
                                    {
                                        type = mimeType
                                    }), changeToUploading, stackQueue, uploadPath).FireAndForget();
                                } 
                            });
                        }
                    }
                    // Called once the loop has started every getData call; the callbacks
                    // themselves run later.
                    pm.Hide();
                });
            }));
        }
        /// <summary>
        /// Keeps the text after the last '/' or '\': "dir/sub\a.txt" gives "a.txt". With no
        /// separator, lastIndex is -1, so the whole string is returned.
        /// </summary>
        internal static string GetFileName(string value)
        {
            var lastIndex = value.LastIndexOfAny(new[] { '/', '\\' });
            return value[(lastIndex + 1)..];
        }
        /// <summary>
        /// OnClose will navigate to the group page unless already set; the upload is posted to
        /// files/group/{group UID}.
        /// </summary>
        void UploadToGroup(GroupNode group, File file)
        {
            OnClose ??= () => Router.Navigate("#/group/" + group.UID);

            _uploadPath = new[] { "files", "group", group.UID };
            BeginUploadFileAsync(file, ChangeToUploading, _stackQueue, _uploadPath).FireAndForget();
        }
        /// <summary>
        /// Posts to files/space/{space UID}; OnClose defaults to the space page.
        /// </summary>
        void UploadToSpace(UID128 spaceUID, File file)
        {
            OnClose ??= () => Router.Navigate("#/space/" + spaceUID);

            _uploadPath = new[] { "files", "space", spaceUID };
            BeginUploadFileAsync(file, ChangeToUploading, _stackQueue, _uploadPath).FireAndForget();
        }
        /// <summary>
        /// Posts to files/user/{current user UID}/private; OnClose defaults to the root route.
        /// </summary>
        void UploadAsPrivate(File file)
        {
            OnClose ??= () => Router.Navigate("#/");
            _uploadPath = new[] { "files", "user", CurrentUser.UID, "private" };
            BeginUploadFileAsync(file, ChangeToUploading, _stackQueue, _uploadPath).FireAndForget();
        }
        /// <summary>
        /// Identical to UploadAsPrivate except for the final "public" path segment.
        /// </summary>
        void UploadAsPublic(File file)
        {
            OnClose ??= () => Router.Navigate("#/");
            _uploadPath = new[] { "files", "user", CurrentUser.UID, "public" };
            BeginUploadFileAsync(file, ChangeToUploading, _stackQueue, _uploadPath).FireAndForget();
        }
        /// <summary>
        /// Each file goes through the current _uploadAction, exactly like a drop, so the selected
        /// target applies.
        /// </summary>
        public void AddItems(List<File> fileDropItems)
        {
            foreach (var file in fileDropItems)
            {
                _uploadAction(file);
            }
        }
    }
}
