// Stand-in for the Tesserae UI library: a raised panel around a component.
using static H5.Core.dom;

namespace Tesserae
{
    public class Card : ComponentBase<Card, HTMLElement>
    {
        public Card(IComponent content)
        {
            InnerElement = TssDom.Div("tss-card");
            if (content != null) InnerElement.appendChild(content.Render());
        }

        public Card SetContent(IComponent content)
        {
            TssDom.ClearChildren(InnerElement);
            if (content != null) InnerElement.appendChild(content.Render());
            return this;
        }

        public Card HoverColor() { InnerElement.classList.add("tss-card-hover"); return this; }
        public Card NoPadding() { InnerElement.style.padding = "0"; return this; }
        public Card NoAnimation() { InnerElement.classList.add("tss-card-noanimation"); return this; }
        public Card Compact() { InnerElement.classList.add("tss-card-compact"); return this; }

        public override HTMLElement Render()
        {
            if (HasClickHandler) InnerElement.classList.add("tss-card-clickable");
            return InnerElement;
        }
    }
}
