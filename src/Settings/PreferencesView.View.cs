/*
 * Builds the general Preferences page. It first loads the desktop's general preferences and the
 * user's preferences, then builds one dropdown per option with the saved choice preselected. Each
 * choice is written back through a SettingSaver, which reloads the stored object, sets one field
 * and saves, with saves running one after another. A second method builds a language list whose
 * toggles edit the in-memory list of renderable languages.
 */
using Mosaik.Core;
using Tesserae;
using Mosaik.Schema;
using static TNT.Terms;
using static TNT.T;
using static Tesserae.UI;
using Retyped;
using Mosaik.FrontEnd.Desktop;
using System;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.API;
using Mosaik.FrontEnd;
using System.Collections.Generic;
using static Mosaik.FrontEnd.Desktop.ElectronBridge;

namespace Mosaik.Settings
{
    public partial class PreferencesView
    {
        /// <summary>
        /// Both loads run together and are awaited before any control is built, so every dropdown's
        /// first selection comes from stored values. If either load fails, the page is not built.
        /// </summary>
        async Task<IComponent> View()
        {
            (AppPreferences generalSettings, UserPreferencesShared preferences) = await Tesserae.TaskExtensions.WhenAll(
                Desktop.GetGeneralPreferences(),
                User.GetPreferences()
            );

            // Items of this dropdown and the next two concern the app itself, so they go through
            // settingSaverGeneral. Each Update changes only its own field on a freshly loaded
            // object, so quick changes to different options do not overwrite each other.
            Dropdown dropdownOpenAtLogin = UI.Dropdown()
                .Items(
                    UI.DropdownItem(t("Launch Curiosity at Login"), "")
                        .SelectedIf(generalSettings.OpenAtLogin)
                        .OnSelected(_ => settingSaverGeneral.Update(p => p.OpenAtLogin = true)),
                    UI.DropdownItem(t("Do not launch Curiosity at Login"), "")
                        .SelectedIf(!generalSettings.OpenAtLogin)
                        .OnSelected(_ => settingSaverGeneral.Update(p => p.OpenAtLogin = false))
                );
            Dropdown dropdownSplashscreen = UI.Dropdown()
                .Items(
                    UI.DropdownItem(t("Show splashscreen while starting app"), "")
                        .SelectedIf(!generalSettings.HideSplashscreen)
                        .OnSelected(_ => settingSaverGeneral.Update(p => p.HideSplashscreen = false)),
                    UI.DropdownItem(t(""), "")
                        .SelectedIf(generalSettings.HideSplashscreen)
                        .OnSelected(_ => settingSaverGeneral.Update(p => p.HideSplashscreen = true))
                );
            // The paired items are exact opposites: one is preselected when the flag is true, the
            // other when it is false, so exactly one starts selected.
            Dropdown dropdownOpenInBrowserOrDesktopApp = UI.Dropdown()
                .Items(
                    UI.DropdownItem(t("Open Office files using the desktop apps"), "")
                        .SelectedIf(preferences.PreferOfficeDesktopApps)
                        .OnSelected(_ => {
                            // The running app's copy is set first so the new choice takes effect
                            // at once. The stored preference is saved afterwards in the
                            // background, and a failed save shows a toast without undoing this
                            // line.
                            App.InterfaceSettings.PreferOfficeDesktopApps = true;
                            // Update reloads the user preferences and sets only this flag before
                            // saving, so other preferences changed meanwhile are kept.
                            settingSaverUser.Update(p => p.PreferOfficeDesktopApps = true);
                        }),
                    UI.DropdownItem(t("Open Office files in the browser"), "")
                        .SelectedIf(!preferences.PreferOfficeDesktopApps)
                        .OnSelected(_ => {
                            App.InterfaceSettings.PreferOfficeDesktopApps = false;
                            settingSaverUser.Update(p => p.PreferOfficeDesktopApps = false);
                        })
                );
            // Same pattern as the Office dropdown: the in-memory setting is changed immediately,
            // then the stored user preference is saved.
            Dropdown dropdownNotionBrowser = UI.Dropdown()
                .Items(
                    UI.DropdownItem(t("Open Notion pages using the desktop app"), "")
                        .SelectedIf(preferences.PreferNotionDesktopApp)
                        .OnSelected(_ => {
                            App.InterfaceSettings.PreferNotionDesktopApp = true;
                            settingSaverUser.Update(p => p.PreferNotionDesktopApp = true);
                        }),
                    UI.DropdownItem(t("Open Notion pages in the browser"), "")
                        .SelectedIf(!preferences.PreferNotionDesktopApp)
                        .OnSelected(_ => {
                            App.InterfaceSettings.PreferNotionDesktopApp = false;
                            settingSaverUser.Update(p => p.PreferNotionDesktopApp = false);
                        })
                );
            // Same pattern again, for Evernote pages.
            Dropdown dropdownEvernoteBrowser = UI.Dropdown()
                .Items(
                    UI.DropdownItem(t("Open Evernote pages using the desktop app"), "")
                        .SelectedIf(preferences.PreferEvernoteDesktopApp)
                        .OnSelected(_ => {
                            App.InterfaceSettings.PreferEvernoteDesktopApp = true;
                            settingSaverUser.Update(p => p.PreferEvernoteDesktopApp = true);
                        }),
                    UI.DropdownItem(t("Open Evernote pages in the browser"), "")
                        .SelectedIf(!preferences.PreferEvernoteDesktopApp)
                        .OnSelected(_ => {
                            App.InterfaceSettings.PreferEvernoteDesktopApp = false;
                            settingSaverUser.Update(p => p.PreferEvernoteDesktopApp = false);
                        })
                );
            // The dropdown is declared before its items are added because each item's handler
            // passes dropdownScale itself to SetTextSize.
            Dropdown dropdownScale = UI.Dropdown();
            {
                // Six items cover the scale steps from Tiny to Larger. Only the one equal to the
                // stored ScaleFactor starts selected; if the stored value matches none of them, no
                // item starts selected.
                dropdownScale.Items(
                    UI.DropdownItem(t("Tiny"), "").SelectedIf(preferences.ScaleFactor == ScaleFactor.Tiny).OnSelected(_ => SetTextSize(dropdownScale, ScaleFactor.Tiny)),
                    UI.DropdownItem(t("Smaller"), "").SelectedIf(preferences.ScaleFactor == ScaleFactor.Smaller).OnSelected(_ => SetTextSize(dropdownScale, ScaleFactor.Smaller)),
                    UI.DropdownItem(t("Small"), "").SelectedIf(preferences.ScaleFactor == ScaleFactor.Small).OnSelected(_ => SetTextSize(dropdownScale, ScaleFactor.Small)),
                    UI.DropdownItem(t("Normal"), "").SelectedIf(preferences.ScaleFactor == ScaleFactor.Normal).OnSelected(_ => SetTextSize(dropdownScale, ScaleFactor.Normal)),
                    UI.DropdownItem(t("Large"), "").SelectedIf(preferences.ScaleFactor == ScaleFactor.Large).OnSelected(_ => SetTextSize(dropdownScale, ScaleFactor.Large)),
                    UI.DropdownItem(t("Larger"), "").SelectedIf(preferences.ScaleFactor == ScaleFactor.Larger).OnSelected(_ => SetTextSize(dropdownScale, ScaleFactor.Larger))
                );
            }
            // Quick Look follows the same immediate in-memory change plus background save as the
            // app-opening dropdowns.
            Dropdown dropdownQuickLook = UI.Dropdown()
                .Items(
                        UI.DropdownItem(t("Preview supported files within the app"), "")
                            .SelectedIf(preferences.PreferQuickLook)
                            .OnSelected(_ => {
                                App.InterfaceSettings.PreferQuickLook = true;
                                settingSaverUser.Update(p => p.PreferQuickLook = true);
                            }),
                        UI.DropdownItem(t("Always open files outside the app"), "")
                            .SelectedIf(!preferences.PreferQuickLook)
                            .OnSelected(_ => {
                                App.InterfaceSettings.PreferQuickLook = false;
                                settingSaverUser.Update(p => p.PreferQuickLook = false);
                            })
                    )
                    .Tooltip("Preview supported file types within the app, such as PDF, images and videos");
            // The sidebar mode is only saved. Unlike Quick Look, nothing in App.InterfaceSettings
            // is changed here.
            Dropdown dropdownSidebarMode = UI.Dropdown()
                .Items(
                    UI.DropdownItem(t("Remember Last"), "")
                        .SelectedIf(preferences.SidebarMode == SidebarMode.RememberLast)
                        .OnSelected(_ => settingSaverUser.Update(p => p.SidebarMode = SidebarMode.RememberLast)),
                    UI.DropdownItem(t("Always Closed"), "")
                        .SelectedIf(preferences.SidebarMode == SidebarMode.AlwaysClose)
                        .OnSelected(_ => settingSaverUser.Update(p => p.SidebarMode = SidebarMode.AlwaysClose)),
                    UI.DropdownItem(t("Always Open"), "")
                        .SelectedIf(preferences.SidebarMode == SidebarMode.AlwaysOpen)
                        .OnSelected(_ => settingSaverUser.Update(p => p.SidebarMode = SidebarMode.AlwaysOpen))
                );
            // Like the first three dropdowns, this writes the general preferences. It is built on
            // every system but shown only on macOS.
            Dropdown dropdownDockMode = UI.Dropdown()
                .Items(
                    UI.DropdownItem(t("Show Curiosity in the Dock"), "")
                        .SelectedIf(!generalSettings.HideFromDock)
                        .OnSelected(_ => settingSaverGeneral.Update(p => p.HideFromDock = false)),
                    UI.DropdownItem(t("Hide Curiosity from the Dock"), "")
                        .SelectedIf(generalSettings.HideFromDock)
                        .OnSelected(_ => settingSaverGeneral.Update(p => p.HideFromDock = true))
                );
            // Every dropdown is built, but some rows appear only under conditions. Dock needs
            // macOS, and Quick Look needs the desktop app. Office needs the desktop app plus at
            // least one of Word, Excel or PowerPoint. Notion and Evernote each need the desktop
            // app and that connection.
            return UI.VStack().WS().Children(
                UI.Label(t("Startup")).Inline().AutoWidth().SetContent(dropdownOpenAtLogin),
                UI.Label(t("")).Inline().AutoWidth().SetContent(dropdownSplashscreen),
                UI.Label(t("Text Size")).Inline().AutoWidth().SetContent(dropdownScale),
                UI.Label(t("Sidebar")).Inline().AutoWidth().SetContent(dropdownSidebarMode),
                UI.If(Mosaik.FrontEnd.Desktop.ElectronBridge.OS == Mosaik.FrontEnd.Desktop.OS.MacOS, UI.Label(t("Dock")).Inline().AutoWidth().SetContent(dropdownDockMode)),
                UI.If(App.IsDesktopApp, UI.Label(t("Quick Look")).Inline().AutoWidth().SetContent(dropdownQuickLook)),
                UI.If(App.IsDesktopApp && (
                    App.InterfaceSettings.HasWord ||
                    App.InterfaceSettings.HasExcel ||
                    App.InterfaceSettings.HasPowerPoint
                    ),
                    UI.Label(t("Prefer Office Apps")).Inline().AutoWidth().SetContent(
                        dropdownOpenInBrowserOrDesktopApp
                            .Tooltip("Prefer to open Word, Excel and Powerpoint files from your connected Microsoft accounts (OneDrive and Sharepoint) using the desktop apps.")
                    )
                ),
                UI.If(App.IsDesktopApp
                    && App.InterfaceSettings.HasNotion,
                    UI.Label(t("Prefer Notion App")).Inline().AutoWidth().SetContent(
                        dropdownNotionBrowser
                            .Tooltip("Prefer to open Notion pages using the desktop app.")
                    )),
                UI.If(App.IsDesktopApp
                    && App.InterfaceSettings.HasEvernote,
                    UI.Label(t("Prefer Evernote App")).Inline().AutoWidth().SetContent(
                        dropdownEvernoteBrowser
                            .Tooltip("Prefer to open Evernote notes using the desktop app.")
                    ))
                    
            );
        }

        /// <summary>
        /// Lists every supported language, each with a toggle that starts checked when the language
        /// is in configuredLanguages.
        /// </summary>
        void DropdownLanguages(AppPreferences generalSettings, Language current, LanguageDTO[] configuredLanguages)
        {
            // The dropdown is local to this method.
            Dropdown dropdown = UI.Dropdown();
            // A selection saves through SaveLanguages with the selected item's value and the
            // current language. The call is not awaited, so the dropdown does not wait for the
            // save.
            dropdown.OnSelected(l => SaveLanguages(l.Value, current).FireAndForget());
            // Items come from Languages.SupportedLanguages, so their order follows that list.
            dropdown.Items(
                Languages.SupportedLanguages.Select(l => {
                    // Whether the toggle starts checked comes from configuredLanguages, not from
                    // App.UserPreferences.RenderableLanguages, which the toggle later edits.
                    Toggle selectedComponent = UI.Toggle("", "")
                        .Checked(configuredLanguages.Contains(l));
                    // The toggle sits right-aligned in a 100-pixel box, which keeps the toggles
                    // lined up across rows.
                    Stack stateComponent = UI.HStack().AlignItemsCenter().JustifyContent(ItemJustify.End).W(100).Children(
                        selectedComponent
                    );
                    // The row's label shows the language's flag and name. The 80-pixel right
                    // padding keeps the label clear of the toggle box.
                    Label component = UI
                        .Label(Languages.GetFlagAndLabelComponent(l))
                        .Inline()
                        .AutoWidth()
                        .SetContent(stateComponent)
                        .PL(8)
                        .PR(80);
                    // Toggling changes only App.UserPreferences.RenderableLanguages in memory.
                    // Nothing in this handler saves it.
                    selectedComponent
                        .OnChange(toggled => {
                            if (toggled)
                            {
                                // Append does not check whether the language is already present,
                                // so toggling on can add a second copy.
                                App.UserPreferences.RenderableLanguages = App.UserPreferences.RenderableLanguages
                                    .Append(l)
                                    .ToArray();
                                // The return keeps the removal below from undoing the append just
                                // made.
                                return;
                            }
                            // Where drops every entry equal to l, so one toggle-off also removes
                            // copies added earlier. If l is absent, the list stays as it was.
                            App.UserPreferences.RenderableLanguages = App.UserPreferences.RenderableLanguages
                                .Where(lang => !lang.Equals(l))
                                .ToArray();
                        });
                    // The label wrapping the toggle becomes the dropdown item, so each row shows
                    // both the name and its toggle.
                    return component;
                })
            );
        }
    }
}
