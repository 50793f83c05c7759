// Stand-in for the Tesserae UI library: a modal showing a title, a message and a progress bar or spinner.
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public class ProgressModal : IComponent
    {
        private readonly Modal _modal;
        private readonly TextBlock _title;
        private readonly TextBlock _message;
        private readonly ProgressIndicator _progress;
        private readonly Spinner _spinner;
        private readonly Raw _footer;

        public ProgressModal()
        {
            _title = new TextBlock("").SemiBold().Medium();
            _message = new TextBlock("");
            _progress = new ProgressIndicator().WS();
            _spinner = new Spinner().Large();
            _footer = new Raw();
            var body = new Stack().WS().AlignItemsCenter().Children(_title, _spinner, _progress, _message, _footer);
            _modal = new Modal().Content(body).NoHeader();
            _modal.CanLightDismiss = false;
            _modal.ShowCloseIcon = false;
            _modal.Render().classList.add("tss-progress-modal");
            _progress.Collapse();
        }

        public HTMLElement Render() => _modal.Render();

        public ProgressModal Title(string title) { _title.Text = title; return this; }
        public ProgressModal Message(string message) { _message.Text = message; return this; }
        public ProgressModal Title(IComponent title) { _title.Text = ""; _title.Render().appendChild(title.Render()); return this; }
        public ProgressModal Message(IComponent message) { _footer.Content(message); return this; }
        public ProgressModal Footer(IComponent footer) { _footer.Content(footer); return this; }

        public ProgressModal Progress(float percent)
        {
            _spinner.Collapse();
            _progress.Show().Progress(percent);
            return this;
        }

        public ProgressModal Progress(int position, int total) => Progress(total <= 0 ? 0f : 100f * position / total);

        public ProgressModal ProgressIndeterminated()
        {
            _spinner.Collapse();
            _progress.Show().Indeterminated();
            return this;
        }

        public ProgressModal ProgressSpin()
        {
            _progress.Collapse();
            _spinner.Show();
            return this;
        }

        public IComponent ShowEmbedded() => _modal.ShowEmbedded();

        public ProgressModal WithCancel(Action<Button> onCancel, Func<Button, Button> transformCancel = null)
        {
            var b = new Button("Cancel");
            if (transformCancel != null) b = transformCancel(b);
            b.OnClick(() => onCancel(b));
            _footer.Content(b);
            return this;
        }

        public ProgressModal Show() { _modal.Show(); return this; }
        public void Hide() => _modal.Hide();
    }
}
