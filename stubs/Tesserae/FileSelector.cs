// Stand-in for the Tesserae UI library: a button (and file name) that opens the file picker and reports the chosen file.
using static H5.Core.dom;

namespace Tesserae
{
    public class FileSelector : ComponentBase<FileSelector, HTMLElement>
    {
        private readonly HTMLInputElement _input;
        private readonly HTMLElement _name;
        private event ComponentEventHandler<FileSelector, File> _onFileSelected;

        public FileSelector()
        {
            InnerElement = TssDom.Div("tss-fileselector");
            _input = (HTMLInputElement)document.createElement("input");
            _input.type = "file";
            _input.style.display = "none";
            _name = TssDom.Span("tss-fileselector-name");
            var button = new Button("").SetIcon("fi fi-rr-folder-open").Render();
            InnerElement.appendChild(_name);
            InnerElement.appendChild(button);
            InnerElement.appendChild(_input);
            TssDom.On(button, "click", e => _input.click());
            TssDom.On(_input, "change", e =>
            {
                var files = _input.files;
                if (files == null || files.length == 0) return;
                SelectedFile = files[0];
                _name.textContent = SelectedFile.name;
                _onFileSelected?.Invoke(this, SelectedFile);
                _input.value = "";
            });
        }

        public File SelectedFile { get; private set; }

        public void Reset()
        {
            SelectedFile = null;
            _name.textContent = "";
            _input.value = "";
        }
        public FileSelector SetAccepts(string accepts) { _input.accept = accepts; return this; }
        public FileSelector OnFileSelected(ComponentEventHandler<FileSelector, File> handler) { _onFileSelected += handler; return this; }
    }
}
