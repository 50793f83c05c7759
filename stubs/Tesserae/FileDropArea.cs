// Stand-in for the Tesserae UI library: an area that takes dropped files (or a click to pick them) and reports each file.
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public class FileDropArea : ComponentBase<FileDropArea, HTMLElement>
    {
        private readonly HTMLInputElement _input;
        private event ComponentEventHandler<FileDropArea, File> _onFileDropped;

        public FileDropArea(string message = "Drop files here or click to select")
        {
            InnerElement = TssDom.Div("tss-filedroparea");
            var text = TssDom.Span("tss-filedroparea-message");
            text.textContent = message;
            _input = (HTMLInputElement)document.createElement("input");
            _input.type = "file";
            _input.style.display = "none";
            InnerElement.appendChild(text);
            InnerElement.appendChild(_input);
            TssDom.On(InnerElement, "click", e => _input.click());
            TssDom.On(_input, "change", e => { Raise(_input.files); _input.value = ""; });
            TssDom.On(InnerElement, "dragover", e => { e.preventDefault(); InnerElement.classList.add("tss-filedroparea-over"); });
            TssDom.On(InnerElement, "dragleave", e => InnerElement.classList.remove("tss-filedroparea-over"));
            TssDom.On(InnerElement, "drop", e =>
            {
                e.preventDefault();
                InnerElement.classList.remove("tss-filedroparea-over");
                Raise(((DragEvent)e).dataTransfer.files);
            });
        }

        private void Raise(FileList files)
        {
            if (files == null) return;
            for (int i = 0; i < files.length; i++) _onFileDropped?.Invoke(this, files[i]);
        }

        public FileDropArea SetAccepts(string accepts) { _input.accept = accepts; return this; }
        public FileDropArea Multiple() { _input.multiple = true; return this; }
        public FileDropArea OnFileDropped(ComponentEventHandler<FileDropArea, File> handler) { _onFileDropped += handler; return this; }
    }
}
