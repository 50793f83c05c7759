// Stand-in for the Tesserae UI library: an anchor wrapping a component.
using static H5.Core.dom;

namespace Tesserae
{
    public class Link : ComponentBase<Link, HTMLAnchorElement>
    {
        public Link(string url, IComponent content, bool noUnderline = false)
        {
            InnerElement = (HTMLAnchorElement)document.createElement("a");
            InnerElement.className = "tss-link" + (noUnderline ? " tss-link-nounderline" : "");
            InnerElement.href = url ?? "";
            if (content != null) InnerElement.appendChild(content.Render());
        }

        public string Url
        {
            get => InnerElement.href;
            set => InnerElement.href = value ?? "";
        }

        public Link SetUrl(string url) { Url = url; return this; }

        public Link OpenInNewTab()
        {
            InnerElement.target = "_blank";
            InnerElement.rel = "noopener noreferrer";
            return this;
        }

        /// <summary>A link given a click handler runs it instead of following its address.</summary>
        public override void RaiseOnClick(MouseEvent e)
        {
            if (HasClickHandler) e?.preventDefault();
            base.RaiseOnClick(e);
        }

        public Link ReplaceContent(IComponent content)
        {
            TssDom.ClearChildren(InnerElement);
            if (content != null) InnerElement.appendChild(content.Render());
            return this;
        }
    }
}
