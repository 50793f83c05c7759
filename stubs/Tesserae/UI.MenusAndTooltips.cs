// Stand-in for the Tesserae UI library: more members the code calls (icons with a background,
// item menus, list-plus-items children, progress on sidebar buttons, dismissible tooltips).
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public static partial class UI
    {
        /// <summary>An icon on a round coloured background.</summary>
        public static Icon Icon(string icon, string backgroundColor, string color = null, TextSize size = TextSize.Small)
        {
            var i = new Icon(icon, color, size);
            var el = i.Render();
            if (!string.IsNullOrEmpty(backgroundColor))
            {
                TssDom.Css(el, "background-color", backgroundColor);
                TssDom.Css(el, "border-radius", "50%");
                TssDom.Css(el, "padding", "4px");
            }
            return i;
        }

        /// <summary>Raw HTML markup (e.g. a language flag) as a component.</summary>
        public static Raw Raw(string html) => Raw(html, true);

        /// <summary>A pop-up menu of sidebar items, shown next to the element that has the focus (the one just clicked).</summary>
        public static SidebarItemsMenu Menu(params ISidebarItem[] items) => new SidebarItemsMenu(items);
    }

    public sealed class SidebarItemsMenu
    {
        private readonly ISidebarItem[] _items;
        public SidebarItemsMenu(ISidebarItem[] items) => _items = items ?? Array.Empty<ISidebarItem>();

        public void Show()
        {
            if (_items.Length == 0) return;
            var anchor = document.activeElement as HTMLElement ?? document.body;
            SidebarMenu.Show(anchor, _items);
        }
    }

    public static class MenuAndTooltipExtensions
    {
        /// <summary>Replaces the children with the listed ones followed by the further ones.</summary>
        public static Stack Children(this Stack stack, IEnumerable<IComponent> children, params IComponent[] more)
        {
            var all = children.Concat(more ?? Array.Empty<IComponent>()).ToArray();
            stack.Clear();
            return stack.Children(all);
        }

        /// <summary>Shows the download progress (0..1) as a fill behind the button.</summary>
        public static SidebarButton Progress(this SidebarButton button, float progress)
        {
            var fill = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "linear-gradient(to right, rgba(var(--tss-primary-background-color-root),0.2), rgba(var(--tss-primary-background-color-root),0.2) {0:0.0}%, transparent 0)", 100f * progress);
            button.Render().style.background = fill;
            return button;
        }

        /// <summary>Puts the content items in the order of the given identifiers.</summary>
        public static Sidebar LoadSorting(this Sidebar sidebar, string[] order) => sidebar.LoadSorting(order == null ? null : string.Join(",", order));

        /// <summary>The items the command's menu shows on click.</summary>
        public static SidebarCommand Menus(this SidebarCommand command, params ISidebarItem[] items) => command.OnClickMenu(() => items);

        /// <summary>A tooltip, interactive or not: a bool passed second is interactive, as in the full overload.</summary>
        public static T Tooltip<T>(this T component, IComponent tooltip, bool interactive) where T : IComponent
            => component.Tooltip(tooltip, interactive, TooltipAnimation.None);

        /// <summary>A tooltip that a click on the component closes (when dismissible).</summary>
        public static T Tooltip<T>(this T component, IComponent tooltip, bool dismissible, bool interactive = false) where T : IComponent
            => component.Tooltip(tooltip, interactive, TooltipAnimation.None, hideOnClick: dismissible);

        /// <summary>OK/Cancel buttons, each button passed through its chain function before it is shown.</summary>
        public static void OkCancel(this Dialog dialog, Action onOk = null, Action onCancel = null, Func<Button, Button> onOkChain = null, Func<Button, Button> onCancelChain = null)
            => dialog.OkCancel(onOk, onCancel, transformOk: onOkChain, transformCancel: onCancelChain);

        /// <summary>An error toast with the text of the given component (line breaks kept).</summary>
        public static void Error(this Toast toast, IComponent message) => toast.Error(message?.Render()?.textContent ?? "");

        public static Validator OnValidation(this Validator validator, Action<bool> onValidation)
            => validator.OnValidation(state => onValidation(state != ValidationState.Invalid));
    }

    public static partial class Tippy
    {
        /// <summary>Shows content next to the target; a click outside hides it only when hideOnClickOutside says so.</summary>
        public static void ShowFor(IComponent target, IComponent content, out Action hide, TooltipAnimation animation, TooltipPlacement placement, int delayShow, int delayHide, int maxWidth, bool arrow, string theme, bool allowHTML, Action onHidden, Func<bool> hideOnClickOutside)
            => hide = Open(target.Render(), content.Render(), placement, maxWidth, theme, null, onHidden, hideOnClickOutside);
    }
}
