// Stand-in for the Tesserae UI library: an image.
using static H5.Core.dom;

namespace Tesserae
{
    public class Image : ComponentBase<Image, HTMLElement>
    {
        private readonly HTMLImageElement _img;

        public Image(string source, string fallback = null)
        {
            InnerElement = TssDom.Div("tss-image");
            _img = (HTMLImageElement)document.createElement("img");
            InnerElement.appendChild(_img);
            Source = source;
            if (!string.IsNullOrEmpty(fallback)) TssDom.On(_img, "error", e => { if (_img.src != fallback && !_img.src.EndsWith(fallback.TrimStart('.'))) _img.src = fallback; });
        }

        public string Source
        {
            get => _img.src;
            set { if (string.IsNullOrEmpty(value)) _img.removeAttribute("src"); else _img.src = value; }
        }

        public string Title
        {
            get => _img.title;
            set => _img.title = value ?? "";
        }

        public HTMLImageElement ImageElement => _img;

        public Image SetSource(string source) { Source = source; return this; }
        public Image SetTitle(string title) { Title = title; return this; }
        public Image Position(string objectPosition) { TssDom.Css(_img, "object-position", objectPosition); return this; }
        public Image Fit(string objectFit) { _img.style.objectFit = objectFit; return this; }
        public Image Contain() => Fit("contain");
        public Image Cover() => Fit("cover");
        public Image Fill() => Fit("fill");
        public Image ScaleDown() => Fit("scale-down");
        public Image NoFit() => Fit("none");
        public Image OnError(System.Action action) { TssDom.On(_img, "error", e => action()); return this; }
        public Image OnLoad(System.Action action) { TssDom.On(_img, "load", e => action()); return this; }
    }
}
