// Stand-in for the Tesserae UI library: a vertical page of titles and sections, in the order they are added.
using static H5.Core.dom;

namespace Tesserae
{
    public class SectionStack : ComponentBase<SectionStack, HTMLElement>
    {
        private readonly HTMLElement _sections;

        public SectionStack()
        {
            InnerElement = TssDom.Div("tss-sectionstack");
            _sections = TssDom.Div("tss-sectionstack-sections");
            InnerElement.appendChild(_sections);
        }

        // A title heads the sections added after it; Clear removes titles and sections alike.
        public SectionStack Title(IComponent title)
        {
            if (title == null) return this;
            var holder = TssDom.Div("tss-sectionstack-title");
            holder.appendChild(title.Render());
            _sections.appendChild(holder);
            return this;
        }

        public void AddAnimated(IComponent content, bool grow = false, bool customPadding = false) => Add(content, grow, customPadding);

        public void Add(IComponent content, bool grow = false, bool customPadding = false, bool snap = false, string gap = null)
        {
            if (content == null) return;
            var section = TssDom.Div("tss-sectionstack-section");
            if (grow) { section.style.flexGrow = "1"; section.classList.add("tss-sectionstack-grow"); }
            if (customPadding) section.style.padding = "0";
            if (snap)
            {
                TssDom.Css(InnerElement, "scroll-snap-type", "y mandatory");
                TssDom.Css(section, "scroll-snap-align", "start");
            }
            if (gap != null) TssDom.Css(_sections, "gap", gap);
            section.appendChild(content.Render());
            _sections.appendChild(section);
        }

        public void Clear() => TssDom.ClearChildren(_sections);
    }

    public static class SectionStackExtensions
    {
        /// <summary>Section(stack, content) as a plain call (through using static): the same as stack.Section(content).</summary>
        public static SectionStack Section(SectionStack stack, IComponent content) => stack.Section(content);

        // nav: the stand-in draws no section navigation, so only nav: false (as called) is honoured.
        public static SectionStack Section(this SectionStack stack, IComponent content, bool grow = false, bool customPadding = false, bool snap = false, bool nav = false, string gap = null)
        {
            stack.Add(content, grow, customPadding, snap, gap);
            return stack;
        }
    }
}
