// Stand-in for the Tesserae UI library: a small icon command on a sidebar button (click action or a menu).
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public class SidebarCommand : IComponent
    {
        private readonly HTMLButtonElement _button;
        private event ComponentEventHandler<SidebarCommand, MouseEvent> _onClick;
        private Func<ISidebarItem[]> _menu;
        private bool _hookParentContextMenu;

        public SidebarCommand(string icon)
        {
            _button = (HTMLButtonElement)document.createElement("button");
            _button.type = "button";
            _button.className = "tss-sidebar-command";
            if (!string.IsNullOrEmpty(icon)) _button.appendChild(TssDom.El("i", UIconsExtensions.WithIconClasses(icon.StartsWith("fi-") ? "fi " + icon : icon)));
            TssDom.On(_button, "click", e => { UI.StopEvent(e); RaiseOnClick((MouseEvent)e); });
        }

        public SidebarCommand(UIcons icon, UIconsWeight weight = UIconsWeight.Regular) : this(icon.ToClassName(weight)) { }

        public SidebarCommand(ISidebarIcon icon) : this((string)null)
        {
            if (icon != null) _button.appendChild(icon.Render());
        }

        public HTMLElement Render() => _button;

        public SidebarCommand OnClick(Action action) { _onClick += (s, e) => action(); return this; }
        public SidebarCommand OnClick(ComponentEventHandler<SidebarCommand, MouseEvent> handler) { _onClick += handler; return this; }
        public SidebarCommand Danger() { _button.classList.add("tss-sidebar-command-danger"); return this; }
        public SidebarCommand Primary() { _button.classList.add("tss-sidebar-command-primary"); return this; }
        public SidebarCommand Default() { _button.classList.remove("tss-sidebar-command-primary"); _button.classList.remove("tss-sidebar-command-danger"); return this; }
        public SidebarCommand SetIcon(UIcons icon, UIconsWeight weight = UIconsWeight.Regular) { TssDom.SetChildren(_button, TssDom.El("i", icon.ToClassName(weight))); return this; }

        public SidebarCommand OnClickMenu(Func<ISidebarItem[]> menu) { _menu = menu; return this; }
        public bool HasMenu() => _menu != null;

        // Right-clicking the parent button opens this command's menu (or runs it).
        public SidebarCommand HookToParentContextMenu() { _hookParentContextMenu = true; return this; }
        internal bool HooksParentContextMenu => _hookParentContextMenu;

        public void RaiseOnClick(MouseEvent e)
        {
            _onClick?.Invoke(this, e);
            if (_menu != null) ShowMenu(_button);
        }

        public void ShowMenu(HTMLElement anchor)
        {
            var items = _menu?.Invoke();
            if (items == null || items.Length == 0) return;
            SidebarMenu.Show(anchor, items);
        }
    }

    internal static class SidebarMenu
    {
        public static void Show(HTMLElement anchor, ISidebarItem[] items)
        {
            var menu = TssDom.Div("tss-sidebar-menu");
            foreach (var i in items) if (i != null) menu.appendChild(i.Render());
            Tippy.ShowFor(anchor, menu, out var hide, TooltipAnimation.None, TooltipPlacement.RightStart, 0, 0, 400, false, "tss-sidebar-tippy");
            TssDom.On(menu, "click", e => hide());
        }
    }
}
