/*
 * Client-side file actions that call the server files API and turn its replies into UI effects:
 * deleting, downloading, opening, revealing and showing a file's indexed text. The open and reveal
 * methods ask the server through TryOpenFile or OpenParentFolder and branch on the start of the
 * returned string. A reply starting with http is opened in a new window, and a reply starting with
 * Opening means the server handled the request. TryOpenFile replies that match neither case fall
 * back to DownloadFile. DownloadFile first fetches a file token, then loads the tokenized URL
 * either in a new window or in a hidden iframe. DownloadFile and ViewExtractedContent let
 * exceptions reach the caller, while the other methods catch failures and show them as toasts or
 * alerts.
 */
using H5;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Components.Nodes;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using System;
using System.Text;
using System.Threading.Tasks;
using Tesserae;
using UID;
using static H5.Core.dom;
using static TNT.T;

namespace Mosaik.Helpers
{
    public static class Files
    {
        /// <summary>
        /// Deletes the file on the server, then confirms with a toast; any exception is shown in an
        /// error alert with its message and is not rethrown, so the returned task completes
        /// normally either way.
        /// </summary>
        internal static async Task DeleteAsync(UID128 uid)
        {
            try
            {
                await API.Files.DeleteFile(uid);
                UI.Toast().Success(t("File deleted 🗑"));
            }
            catch (Exception ex)
            {
                Alert.Error(t("File deletion failed"), ex.Message);
            }
        }

        internal static async Task DownloadFile(FileResult file) => await DownloadFile(file.UID);
        /// <summary>
        /// The token is fetched before the URL is built, so each download URL carries a fresh token
        /// for this uid.
        /// </summary>
        public static async Task DownloadFile(UID128 uid, string preferredContentType = null, bool newWindow = false)
        {
            var token = await API.Files.GetFileToken(uid);

            // Format: /files/file/{id}?token={token}&preferredContentType={contentType}
            var req = REQ.New("files", "file", uid.ToString())
                .WithParameter("token", token);

            // preferredContentType is added only when it is non-blank; null, empty or whitespace
            // leaves the URL with just the token parameter.
            if (!string.IsNullOrWhiteSpace(preferredContentType))
            {
                req = req.WithParameter("preferredContentType", preferredContentType);
            }

            var url = req.GetURL();

            // A new window is used only when one is requested and the app is not running inside
            // Electron; every other case, including newWindow inside Electron, goes through the
            // hidden iframe below.
            if (newWindow && !ElectronBridge.IsRunningOnElectron())
            {
                // open a completely new window
                ElectronBridge.OpenNewWindow(url, true);
            }
            else
            {
                UI.Toast().Success(t("Starting download..."));

                // try using an IFrame to fire an https event to trigger the download
                var iFrame = UI.IFrame();
                // The iframe is 1x1 and borderless and is attached to the body so that the browser
                // loads its src and handles the response as a download.
                ElectronBridge.Body.appendChild(iFrame);
                iFrame.width = "1"; iFrame.height = "1"; iFrame.frameBorder = "0";
                // The handler is attached before src is set so that it is already in place when
                // the load fires; a loaded document with a blank title is taken as a server
                // failure and reported with an error toast.
                iFrame.onload = (f) =>
                {
                    var _iframe = f.srcElement.As<HTMLIFrameElement>();
                    var title = _iframe.contentDocument.title;
                    if (string.IsNullOrWhiteSpace(title) == true)
                    {
                        // Server crashed
                        UI.Toast().Error(t("Download failed"));
                    }
                };
                iFrame.src = url;
            }
        }

        /// <summary>
        /// silent suppresses the progress modal and every toast from this method; preferQuickLook
        /// tries an in-app preview before asking the server.
        /// </summary>
        internal static async Task OpenOrNavigateToFile(UID128 uid, bool silent = false, bool preferQuickLook = false)
        {
            ProgressModal pm = null;
            // pm stays null when silent, which is why the finally block uses pm?.Hide().
            if (silent == false)
            {
                pm = UI.ProgressModal().Title(t("Opening...")).ProgressIndeterminated().Show();
            }
            try
            {
                if (preferQuickLook)
                {
                    var node = await API.Nodes.GetAsync(uid);
                    var mimeType = node.GetString("ContentType");

                    // The node's ContentType is mapped to a file type, and only the types listed
                    // below get an in-app preview.
                    var fileType = FileExtensions.MimeTypeToFileType(mimeType);
                    switch (fileType)
                    {
                        case Mosaik.FilesType.Image:
                        case Mosaik.FilesType.Text:
                        case Mosaik.FilesType.Log:
                        case Mosaik.FilesType.Markdown:
                        case Mosaik.FilesType.Card:
                        case Mosaik.FilesType.Video:
                        case Mosaik.FilesType.Audio:
                        case Mosaik.FilesType.MPEG:
                            // show preview if none is open yet
                            if (NodePreview.TryGetOpenFor(node.UID, out _) == false)
                            {
                                NodePreview.For(node);
                                return;
                            }
                            break;
                    }
                }

                // ask the server to open
                var result = await API.Files.TryOpenFile(uid, preferOfficeDesktopApps: App.InterfaceSettings.PreferOfficeDesktopApps);
                // An http reply opens a new refreshed window, and a reply starting with Opening or
                // Sorry is a message shown as an information toast unless silent. Any other text,
                // or an empty reply, falls back to a direct download.
                if (string.IsNullOrWhiteSpace(result) == false)
                {
                    if (result.StartsWith("http"))
                    {
                        // wildcard drive
                        ElectronBridge.OpenNewWindow(result, forceRefresh: true);
                    }
                    else if (result.StartsWith("Opening") || result.StartsWith("Sorry"))
                    {
                        if (silent == false)
                        {
                            UI.Toast().Information(result);
                        }
                    }
                    else
                    {
                        // trigger a file direct file download
                        await DownloadFile(uid);
                    }
                }
                else
                {
                    // trigger a file direct file download
                    await DownloadFile(uid);
                }
            }
            catch (Exception ex)
            {
                if (silent == false)
                {
                    // A blank message yields null, which interpolates as nothing, so the toast
                    // reads for example "Sorry, there was an error opening the file : Timeout", or
                    // ends at "file".
                    var errorMessage = string.IsNullOrWhiteSpace(ex.Message) == true ? null : $" : {ex.Message}";
                    UI.Toast().Error(t($"Sorry, there was an error opening the file{errorMessage}"));
                }
            }
            finally
            {
                pm?.Hide();
            }
        }

        /// <summary>
        /// Only replies starting with file or http open a window, and file replies open without a
        /// forced refresh; any other reply is ignored without feedback.
        /// </summary>
        internal static async Task OpenParentFolder(UID128 fileUID)
        {
            try
            {
                var result = await API.Files.OpenParentFolder(fileUID);

                if (result.StartsWith("file"))
                {
                    ElectronBridge.OpenNewWindow(result, forceRefresh: false);
                }
                else if (result.StartsWith("http"))
                {
                    // wildcard drive
                    ElectronBridge.OpenNewWindow(result, forceRefresh: true);
                }
            }
            catch (REQ.NotFoundException)
            {
                // NotFoundException is caught before the general handler, so a missing folder
                // gives an information toast rather than an error toast.
                UI.Toast().Information(t("Folder not found"));
            }
            catch (Exception ex)
            {
                var errorMessage = string.IsNullOrWhiteSpace(ex.Message) == true ? null : $" : {ex.Message}";
                UI.Toast().Error(t($"Sorry, there was an error opening the folder {errorMessage}"));
            }
        }

        /// <summary>
        /// openWith selects exactly one of the two server modes: the open-with dialog when true,
        /// and show-in-folder when false.
        /// </summary>
        internal static async Task RevealFile(UID128 uid, bool silent = false, bool openWith = false)
        {
            // The modal is built even when silent, but it is only shown and hidden when not
            // silent.
            var pm = UI.ProgressModal().Title(t("Opening...")).ProgressIndeterminated();
            if (silent == false) pm.Show();

            try
            {
                var result = await API.Files.TryOpenFile(uid, showInFolder: openWith == false, showOpenDialogBox: openWith);
                // Unlike OpenOrNavigateToFile, this method does not treat a reply starting with
                // Sorry as a message: anything other than an http URL or an Opening reply triggers
                // a download.
                if (result.StartsWith("http"))
                {
                    // wildcard drive
                    ElectronBridge.OpenNewWindow(result, forceRefresh: true);
                }
                else if (result.StartsWith("Opening") == false)
                {
                    // trigger a file direct file download
                    await DownloadFile(uid);
                }
            }
            catch (Exception ex)
            {
                if (silent == false)
                {
                    var errorMessage = string.IsNullOrWhiteSpace(ex.Message) == true ? "" : $": {ex.Message}";
                    UI.Toast().Error(t($"Sorry, there was an error opening the file {errorMessage}"));
                }
            }
            finally
            {
                if (silent == false) pm.Hide();
            }
        }

        /// <summary>
        /// preferOfficeDesktopApps is forced to true regardless of the interface setting, and
        /// replies are handled the same way as in RevealFile; the modal is always shown and is
        /// hidden in finally.
        /// </summary>
        internal static async Task OpenInOfficeDesktopApp(UID128 uid)
        {
            var pm = UI.ProgressModal().Title(t("Opening...")).ProgressIndeterminated().Show();
            try
            {
                var result = await API.Files.TryOpenFile(uid, preferOfficeDesktopApps: true);
                if (result.StartsWith("http"))
                {
                    // wildcard drive
                    ElectronBridge.OpenNewWindow(result, forceRefresh: true);
                }
                else if (result.StartsWith("Opening") == false)
                {
                    // trigger a file direct file download
                    await DownloadFile(uid);
                }
            }
            catch (Exception ex)
            {
                var errorMessage = string.IsNullOrWhiteSpace(ex.Message) == true ? null : $" : {ex.Message}";
                UI.Toast().Error(t($"Failed to open folder for file{errorMessage}"));
            }
            finally
            {
                pm.Hide();
            }
        }

        internal static async Task ViewExtractedContent(UID128 fileUID)
        {
            // There is no try/catch here, so a failure fetching the indexed text propagates to the
            // caller and no modal is shown.
            var docs = await API.Files.GetIndexedText(fileUID);

            // The modal spans 80% of the viewport in each direction, closes on an outside click or
            // the close button, and shows the text in a text area inside a vertical stack.
            var md = UI.Modal().W(80.vw()).H(80.vh()).LightDismiss()
                .ShowCloseButton();
            var s = UI.VStack();
            md.Content(s.S());
            s.Add(UI.TextArea(docs).S());
            md.Show();
        }
    }
}
