/*
 * A workspace-level variant of the image upload dialog: a dropped PNG, SVG or JPEG is posted to
 * ui/source-display-setting/upload-image with a source value, and the UID128 returned by the
 * server is handed back. The outer class puts the inner content under a title and gives it a
 * single Done footer button. The inner content places a drop area in the left pane of a split
 * view, and each dropped file is checked and then uploaded on its own. On success the modal hides
 * and the caller's callback receives the UID; on failure a toast is shown and the exception is
 * logged to the console.
 */
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Threading.Tasks;
using Tesserae;
using static H5.Core.dom;

namespace Mosaik.Components
{
    public class UploadImageFileModalForWorkspaceSourceImage
    {
        private readonly Modal _modal;
        UploadImageFileModalContent _content;

        public UploadImageFileModalForWorkspaceSourceImage(string title, string source, Action<UID.UID128> onFileUploaded)
        {
            this._modal = UI.Modal();
            // changeToUploading turns off light dismiss just before the POST starts. The success
            // callback hides the modal first and then forwards the UID.
            this._content = new UploadImageFileModalContent(title, source, () =>
            {
                _modal.NoLightDismiss();
            }, (uid) =>
            {
                _modal.Hide();
                onFileUploaded(uid);
            });
          
            // Done only hides the dialog; it does nothing to an upload that is already running.
            Button done = UI.Button("Done").Primary().OnClick(() => _modal.Hide());

            _modal.SetHeader(UI.TextBlock(_content.Title).SemiBold())
                .SetFooterCommands(done)
                .Content(_content.Content.S())
                .Height(400.px()).Width(600.px());
        }

        public void Show()
        {
            this._modal.Show();
        }

        internal class UploadImageFileModalContent
        {
            public readonly SplitView _split;
            readonly FileDropArea _dropArea;
            string[] _uploadPath;
            public string Title { get; private set; }
            public Image ImageRendered { get; private set; }
            public IComponent Content { get; private set; }

            bool _initialized = false;

            public UploadImageFileModalContent(string title, string source, Action changeToUploading, Action<UID.UID128> onFileUploaded)
            {
                this._split = UI.SplitView().NotResizable().S();
                this.Title = title;

                this.ImageRendered = UI.Image("./assets/img/icons/upload.svg").Contain().S();

                this.Content = this._split.H(10.px());

                // Dropped files are still checked by extension and zip type in
                // BeginUploadFileAsync, whatever MIME filter the drop area sets.
                this._dropArea = UI.FileDropArea()
                    .SetAccepts("image/png, image/svg+xml, image/jpeg")
                    .OnFileDropped((fda, file) => { BeginUploadFileAsync(file, changeToUploading, source, onFileUploaded).FireAndForget(); })
                    .S();

                this._split.Left(this._dropArea);
                this._split.RightIsSmaller();
            }

            static async Task BeginUploadFileAsync(File file, Action changeToUploading, string source, Action<UID.UID128> onFileUploaded) 
            {
                // Zip files are refused both by MIME type and by extension. The method returns
                // before light dismiss is turned off.
                if (!file.name.IsSupportedExtension() || file.type == "application/zip" || file.name.GetExtension() == "zip")
                {
                    UI.Toast().Warning(TNT.T.t($"Unsupported file type: {file.name}"));
                    return;
                }

                changeToUploading();

                ProgressIndicator pi = UI.ProgressIndicator().Indeterminated();

                var cts = new System.Threading.CancellationTokenSource();
                // The size is converted to float so the percentage below is fractional. For
                // example, 300 bytes of 1200 gives 25.
                var fileSize = file.size.As<float>();

                try
                {
                    // The upload goes to the ui route, and source travels as a parameter next to
                    // the "file" blob.
                    UID.UID128 uid = await REQ.New("ui", "source-display-setting", "upload-image")
                        .WithSentBytesProgress((bytes) =>
                        {
                            pi.Progress(100 * (bytes / fileSize));
                        })
                        .WithParameter("source", source)
                        .WithoutProgressBar()
                        .WithBlob(file, "file")
                        .WithCancellationToken(cts.Token)
                        .PostAsync<UID.UID128>();

                    onFileUploaded(uid);
                }
                catch (Exception E)
                {
                    // Unlike the success path, this error text is not passed through the
                    // translation call.
                    UI.Toast().Error("Failed to upload : " + E.Message);
                    console.error(E);
                }
            }
        }
    }
}
