// Stand-in for the Tesserae UI library: a modal with a side panel (title, help text, image) next to the content.
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public class TutorialModal : IComponent
    {
        private readonly Modal _modal;
        private readonly HTMLElement _side;
        private readonly HTMLElement _title;
        private readonly HTMLElement _help;
        private readonly HTMLElement _image;
        private readonly HTMLElement _content;

        public TutorialModal(string title = "", string helpText = "")
        {
            var body = TssDom.Div("tss-tutorial-modal");
            _side = TssDom.Div("tss-tutorial-modal-side");
            _title = TssDom.Div("tss-tutorial-modal-title");
            _help = TssDom.Div("tss-tutorial-modal-help");
            _image = TssDom.Div("tss-tutorial-modal-image");
            _side.appendChild(_title);
            _side.appendChild(_help);
            _side.appendChild(_image);
            _content = TssDom.Div("tss-tutorial-modal-content");
            body.appendChild(_side);
            body.appendChild(_content);
            _modal = new Modal().NoHeader().Content(new Raw(body).S());
            _modal.ShowCloseIcon = true;
            _modal.Render().classList.add("tss-tutorial-modal-container");
            SetTitle(title);
            SetHelpText(helpText);
        }

        public HTMLElement Render() => _modal.Render();
        public Modal Modal => _modal;

        public TutorialModal SetTitle(string title) { _title.textContent = title ?? ""; return this; }

        public TutorialModal SetHelpText(string helpText, bool treatAsHTML = false)
        {
            if (treatAsHTML) _help.innerHTML = helpText ?? ""; else _help.textContent = helpText ?? "";
            return this;
        }

        public TutorialModal SetImageSrc(string src, UnitSize padding = null) => SetImage(new Image(src).Contain().S(), padding);

        public TutorialModal SetImage(IComponent image, UnitSize padding = null)
        {
            TssDom.SetChildren(_image, image?.Render());
            _image.style.padding = padding?.ToString() ?? "";
            return this;
        }

        public TutorialModal ContentPadding(string padding) { _content.style.padding = padding; return this; }
        // The content fills the content area (at least), so content sized to its parent (e.g. with S()) gets the area's height.
        public TutorialModal SetContent(IComponent content)
        {
            var el = content?.Render();
            if (el != null) el.style.flex = "1 1 0";
            TssDom.SetChildren(_content, el);
            return this;
        }
        public TutorialModal SetFooterCommands(params IComponent[] commands) { _modal.SetFooterCommands(commands); return this; }
        public TutorialModal LightDismiss() { _modal.LightDismiss(); return this; }
        public TutorialModal NoLightDismiss() { _modal.NoLightDismiss(); return this; }
        public TutorialModal HideCloseButton() { _modal.HideCloseButton(); return this; }
        public TutorialModal ShowCloseButton() { _modal.ShowCloseButton(); return this; }
        public TutorialModal OnHide(Action onHide) { _modal.OnHide(onHide); return this; }
        public IComponent ShowEmbedded() => _modal.ShowEmbedded();
        public TutorialModal Show() { _modal.Show(); return this; }
        public void Hide() => _modal.Hide();
    }
}
