using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    /// <summary>File contents, previews and opening files where the workspace can.</summary>
    public static class Files
    {
        /// <summary>The address of the file's content for the given user (for media elements, which can't send the token).</summary>
        public static string GetDownloadURL(UID128 fileUID, UID128 userUID) => REQ.New("files", "file", fileUID, "download", userUID).GetURL();

        /// <summary>A short-lived token that lets a plain link download the file.</summary>
        public static Task<string> GetFileToken(UID128 fileUID) => REQ.New("files", "file", fileUID, "token").GetAsync<string>();

        /// <summary>The file's content as text, the first maxLength characters when maxLength > 0.</summary>
        public static Task<string> DownloadString(UID128 fileUID, int maxLength = -1, bool useCache = true)
        {
            var req = REQ.New("files", "file", fileUID, "text");
            if (maxLength > 0) req.WithParameter("length", maxLength);
            if (!useCache) req.DoNotCache();
            return req.GetAsync();
        }

        public static Task<FileInfo> DownloadFileInfo(UID128 fileUID) => REQ.New("files", "file", fileUID, "info").GetAsync<FileInfo>();
        public static Task<AudioTranscript> GetTranscript(UID128 fileUID) => REQ.New("files", "file", fileUID, "transcript").GetAsync<AudioTranscript>();
        /// <summary>The text the workspace extracted from the file.</summary>
        public static Task<string> GetIndexedText(UID128 fileUID) => REQ.New("files", "file", fileUID, "indexed-text").GetAsync();
        public static Task<string> GetFilePath(UID128 fileUID) => REQ.New("files", "file", fileUID, "path").GetAsync<string>();
        public static Task DeleteFile(UID128 fileUID) => REQ.New("files", "file", fileUID).DeleteAsync();
        public static Task<UID128[]> EmailsInThread(UID128 emailUID) => REQ.New("files", "email", emailUID, "thread").GetAsync<UID128[]>();

        /// <summary>Asks the workspace to open the file; answers a URL to open, a status text ("Opening...", "Sorry, ..."), or empty text to download it instead.</summary>
        public static Task<string> TryOpenFile(UID128 fileUID, bool preferOfficeDesktopApps = false, bool showInFolder = false, bool showOpenDialogBox = false)
            => REQ.New("files", "file", fileUID, "open")
                  .WithParameter("preferOfficeDesktopApps", preferOfficeDesktopApps)
                  .WithParameter("showInFolder", showInFolder)
                  .WithParameter("showOpenDialogBox", showOpenDialogBox)
                  .PostAsync<string>();

        public static Task<string> OpenParentFolder(UID128 fileUID) => REQ.New("files", "file", fileUID, "open-folder").PostAsync<string>();
        public static Task TryOpenLocalFolder(UID128 folderUID) => REQ.New("files", "folder", folderUID, "open").PostAsync();

        /// <summary>Whether a PDF or HTML rendering of the file is stored.</summary>
        public static Task<PreviewType> NodeHasPdfOrHtmlPreview(UID128 fileUID) => REQ.New("files", "file", fileUID, "preview-type").GetAsync<PreviewType>();

        /// <summary>Starts making a PDF rendering of the file; false when none can be made. Progress and the result come on the socket.</summary>
        public static Task<bool> TryTriggerLivePdfPreviewGeneration(UID128 fileUID) => REQ.New("files", "file", fileUID, "live-pdf-preview").PostAsync<bool>();
        public static Task CancelLivePreviewGeneration(UID128 fileUID) => REQ.New("files", "file", fileUID, "live-pdf-preview").DeleteAsync();
    }
}
