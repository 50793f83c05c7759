/*
 * A modal lets the user drop a PNG, SVG or JPEG image, posts it to the
 * users/source-display-setting/upload-image endpoint along with a source value, and passes the
 * returned UID128 to the caller. The outer class builds the modal: a header, the inner content, a
 * Done button and, only when a clear callback is supplied, a Clear button. The inner content owns
 * a split view whose left pane is the drop area. Each dropped file starts a static upload routine
 * that checks the file, tells the modal an upload is starting, posts the file and, on success,
 * hides the modal before forwarding the UID.
 */
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Threading.Tasks;
using Tesserae;
using static TNT.T;
using static H5.Core.dom;

namespace Mosaik.Components
{
    public class UploadImageFileModalForUserSourceImage
    {
        private readonly Modal _modal;
        UploadImageFileModalContent _content;

        /// <summary>
        /// Passing null for onClear leaves the footer with only the Done button.
        /// </summary>
        public UploadImageFileModalForUserSourceImage(string title, string source, Func<Task> onClear, Action<UID.UID128> onFileUploaded)
        {
            this._modal = UI.Modal();
            // The first callback runs once a file has passed the type check, so clicking outside
            // can no longer close the modal during an upload. The second callback hides the modal
            // before the caller sees the UID.
            this._content = new UploadImageFileModalContent(title, source, () =>
            {
                _modal.NoLightDismiss();
            }, (uid) =>
            {
                _modal.Hide();
                onFileUploaded(uid);
            });

            // The else branch is null, so SetFooterCommands receives null in place of the Clear
            // button when there is no onClear. If onClear throws, the modal is not hidden, because
            // Hide comes after the await.
            IComponent clear = UI.If(onClear is not null, UI.Button(t("Clear")).SetIcon(UIcons.Brush, "", TextSize.Small).OnClickSpinWhile(async () =>
            {
                await onClear();
                _modal.Hide();
            }), null);

            var done = UI.Button(t("Done")).Primary().OnClick(() => _modal.Hide());

            _modal.SetHeader(UI.TextBlock(_content.Title).SemiBold())
                .SetFooterCommands(clear, done)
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

                // The accept list only filters what the picker offers, so BeginUploadFileAsync
                // checks every dropped file again. FireAndForget starts one independent upload per
                // dropped file.
                this._dropArea = UI.FileDropArea()
                    .SetAccepts("image/png, image/svg+xml, image/jpeg")
                    .OnFileDropped((fda, file) => { BeginUploadFileAsync(file, changeToUploading, source, onFileUploaded).FireAndForget(); })
                    .S();

                this._split.Left(this._dropArea);
                this._split.RightIsSmaller();
            }

            /// <summary>
            /// The method is static and gets all of its context through its parameters rather than
            /// through instance state.
            /// </summary>
            static async Task BeginUploadFileAsync(File file, Action changeToUploading, string source, Action<UID.UID128> onFileUploaded)
            {
                // A name such as "photo.zip" is rejected whatever IsSupportedExtension says. The
                // early return runs before changeToUploading, so a rejected file leaves the modal
                // dismissable.
                if (!file.name.IsSupportedExtension() || file.type == "application/zip" || file.name.GetExtension() == "zip")
                {
                    UI.Toast().Warning(t($"Unsupported file type: {file.name}"));
                    return;
                }

                changeToUploading();

                ProgressIndicator pi = UI.ProgressIndicator().Indeterminated();

                var cts = new System.Threading.CancellationTokenSource();
                // Converting the size to float makes bytes / fileSize a fractional division. For
                // example, 512 bytes sent of 2048 gives 100 * 0.25 = 25.
                var fileSize = file.size.As<float>();

                try
                {
                    // The file goes out as a blob in the form field "file", and the source value
                    // is sent as a request parameter.
                    UID.UID128 uid = await REQ.New("users", "source-display-setting", "upload-image")
                        .WithSentBytesProgress((bytes) =>
                        {
                            pi.Progress(100 * (bytes / fileSize));
                        })
                        .WithParameter("source", source)
                        .WithoutProgressBar()
                        .WithBlob(file, "file")
                        .WithCancellationToken(cts.Token)
                        .PostAsync<UID.UID128>();

                    // This runs only when the POST returns without throwing.
                    onFileUploaded(uid);
                }
                catch (Exception E)
                {
                    // When an upload fails, the modal stays open and still cannot be closed by
                    // clicking outside, because changeToUploading has already run.
                    UI.Toast().Error(t($"Failed to upload : {E.Message}"));
                    console.error(E);
                }
            }
        }
    }
}
