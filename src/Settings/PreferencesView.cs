/*
 * Builds a settings panel with a text-size dropdown and a sidebar dropdown, each preset from the
 * user's stored preferences. The preferences are awaited once, and their values decide which item
 * in each list starts selected. Picking a scale item calls setScale with the dropdown and that
 * value. Picking a sidebar item passes settingSaver.Update a lambda that sets SidebarMode. The two
 * dropdowns are returned as labeled rows in a vertical stack.
 */
using System;
using System.Threading.Tasks;
using Mosaik.API;
using Tesserae;
using static TNT.T;
using Mosaik.Schema;

namespace Mosaik.Settings
{
    public partial class PreferencesView
    {
        async Task<IComponent> components()
        {
            // Loaded before any control is built, so the SelectedIf checks see stored values; a
            // value matching no item leaves that dropdown with nothing preselected.
            var prefs = await User.GetPreferences();

            // Declared before Items is called so each OnSelected lambda can capture the dropdown
            // and hand it to setScale.
            var dropdownScale = UI.Dropdown();
            dropdownScale.Items(
                UI.DropdownItem(t("Tiny"), "").SelectedIf(prefs.ScaleFactor == ScaleFactor.Tiny)
                    .OnSelected(_ => setScale(dropdownScale, ScaleFactor.Tiny)),
                UI.DropdownItem(t("Smaller"), "").SelectedIf(prefs.ScaleFactor == ScaleFactor.Smaller)
                    .OnSelected(_ => setScale(dropdownScale, ScaleFactor.Smaller)),
                UI.DropdownItem(t("Small"), "").SelectedIf(prefs.ScaleFactor == ScaleFactor.Small)
                    .OnSelected(_ => setScale(dropdownScale, ScaleFactor.Small)),
                UI.DropdownItem(t("Normal"), "").SelectedIf(prefs.ScaleFactor == ScaleFactor.Normal)
                    .OnSelected(_ => setScale(dropdownScale, ScaleFactor.Normal)),
                UI.DropdownItem(t("Large"), "").SelectedIf(prefs.ScaleFactor == ScaleFactor.Large)
                    .OnSelected(_ => setScale(dropdownScale, ScaleFactor.Large)),
                UI.DropdownItem(t("Larger"), "").SelectedIf(prefs.ScaleFactor == ScaleFactor.Larger)
                    .OnSelected(_ => setScale(dropdownScale, ScaleFactor.Larger))
                );

            // These handlers never need the dropdown itself, so it is built and filled in one
            // chained expression.
            var dropdownSidebar =
                UI.Dropdown().Items(
                    UI.DropdownItem(t("Remember Last"), "").SelectedIf(prefs.SidebarMode == SidebarMode.Remember)
                        .OnSelected(_ => settingSaver.Update(p => p.SidebarMode = SidebarMode.Remember)),
                    UI.DropdownItem(t("Always Closed"), "").SelectedIf(prefs.SidebarMode == SidebarMode.AlwaysClosed)
                        .OnSelected(_ => settingSaver.Update(p => p.SidebarMode = SidebarMode.AlwaysClosed)),
                    UI.DropdownItem(t("Always Open"), "").SelectedIf(prefs.SidebarMode == SidebarMode.AlwaysOpened)
                        .OnSelected(_ => settingSaver.Update(p => p.SidebarMode = SidebarMode.AlwaysOpened)));

            // Each label takes its dropdown as content.
            return UI.VStack().WS().Children(
                        UI.Label(t("Text Size")).Inline().AutoWidth().SetContent(dropdownScale),
                        UI.Label(t("Sidebar")).Inline().AutoWidth().SetContent(dropdownSidebar)
                )
                ;
        }
    }
}
