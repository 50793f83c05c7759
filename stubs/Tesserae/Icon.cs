// Stand-in for the Tesserae UI library: an icon-font glyph (<i class="...">).
using static H5.Core.dom;

namespace Tesserae
{
    public class Icon : ComponentBase<Icon, HTMLElement>
    {
        private string _iconClass;

        public Icon(string icon, string color = null, TextSize size = TextSize.Small)
        {
            InnerElement = TssDom.El("i", "tss-icon");
            SetIcon(icon, color);
            this.SetTextSize(size);
        }

        public Icon(UIcons icon, UIconsWeight weight = UIconsWeight.Regular, TextSize size = TextSize.Small, string color = null)
            : this(icon.ToClassName(weight), color, size) { }

        public string IconClass => _iconClass;

        // Older icon names the code still uses, mapped to the interface icons.
        public const UIcons CogOld = UIcons.Cog;
        public const UIcons ArrowRight = UIcons.ArrowRight;
        public const UIcons TrashAlt = UIcons.Trash;
        public const UIcons IdCard = UIcons.NameBadgeSolid;
        public const UIcons BackKeyboardTab = UIcons.Keyboard;

        public static string Transform(UIcons icon, UIconsWeight weight = UIconsWeight.Regular) => icon.ToClassName(weight);

        public Icon SetIcon(string icon, string color = null)
        {
            if (!string.IsNullOrEmpty(_iconClass)) foreach (var c in _iconClass.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)) InnerElement.classList.remove(c);
            _iconClass = UIconsExtensions.WithIconClasses(icon) ?? "";
            foreach (var c in _iconClass.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)) InnerElement.classList.add(c);
            if (color != null) Color = color;
            return this;
        }

        public Icon SetIcon(UIcons icon, UIconsWeight weight = UIconsWeight.Regular) => SetIcon(icon.ToClassName(weight));
        public Icon SetIcon(Emoji emoji, TextSize size = TextSize.Small) { SetIcon("ec " + emoji); return this.SetTextSize(size); }

        public string Color
        {
            get => InnerElement.style.color;
            set => TssDom.Css(InnerElement, "color", value);
        }

        public string Title
        {
            get => InnerElement.title;
            set => InnerElement.title = value ?? "";
        }

        public Icon SetColor(string color) { Color = color; return this; }
        public Icon SetTitle(string title) { Title = title; return this; }
    }
}
