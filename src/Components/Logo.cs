/*
 * Shows the logo image as a sizePx square inside a button 4 px larger on each side, so sizePx 32
 * gives a 36 px button. A click opens the website in a new window only when openWebsite is set;
 * otherwise hover styling is removed.
 */
using Tesserae;

namespace Mosaik.Components
{
    public class Logo : IComponent
    {
        readonly Button _container;

        public Logo(int sizePx, bool secondary = false, bool openWebsite = false)
        {
            var src = "/assets/img/curiosity-logo.svg";
            _container = Tesserae.UI.Button("").ReplaceContent(Tesserae.UI.Image(src).W(sizePx.px()).H(sizePx.px()).Contain())
                .W((sizePx + 4).px()).H((sizePx + 4).px()).TextCenter().LessPadding();

            if (openWebsite)
                _container.OnClick(() => Mosaik.FrontEnd.Desktop.ElectronBridge.OpenNewWindow("https://brightfield.example/", true));
            else
                _container.NoHover();
        }

        public H5.Core.dom.HTMLElement Render() => _container.Render();
    }
}
