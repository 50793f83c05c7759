/*
 * Builds the application sidebar for one of three modes (app, settings or preferences) and routes
 * App's back and forward calls to it. Rebuild is the entry point. It clears the current sidebar
 * and decides whether the sidebar starts closed, using the interface settings' sidebar mode and a
 * flag in user storage. It then creates one shared navigation command group and hands off to a
 * per-mode builder. The settings and preferences builders add route buttons through
 * AddSidebarItem, which registers each button's selection check with the shared refresh tracker.
 * Rebuild finishes by syncing a body CSS class with the sidebar's closed state.
 */
using System;
using System.Linq;
using H5;
using static H5.Core.dom;
using Mosaik.Core;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using TNT;
using Tesserae;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>
        /// Both calls go straight to Sidebar. The back and forward buttons built in Rebuild are
        /// wired to these App members rather than to the Sidebar ones.
        /// </summary>
        internal static void GoBack() => Sidebar.GoBack();
        internal static void GoForward() => Sidebar.GoForward();

        public static partial class Sidebar
        {
            /// <summary>
            /// Without force, a call does any work only when the selection tracker is empty. A
            /// populated sidebar is therefore left alone until a caller passes true.
            /// </summary>
            internal static void Rebuild(bool force = false)
            {
                // Nothing is touched until interface settings exist, because the code below reads
                // SidebarMode, SidebarOrder and EnableApps from them.
                if (InterfaceSettings == null)
                    return;

                // This runs before the force check, so it happens on every call once settings are
                // present, even when the rebuild itself is skipped.
                CheckForInternalFeatures();
                // The mode is read once here, so the content switch further down uses the value
                // from the start of the rebuild.
                var mode = CurrentMode;

                if (!( force || _sidebarRefreshSelectionItems.IsEmpty() ))
                    return;

                // The tracker is reset and the sidebar cleared before any item is added, because
                // every builder below appends to both.
                _sidebarRefreshSelectionItems.Reset();
                Current.Clear();

                var isDesktop = IsDesktopApp;

                // The icon and tooltip are set once here. The click handler only flips IsClosed
                // and stores the new state, and does not change this command's own look.
                var openClose = new SidebarCommand("fi-rr-sidebar-open").Tooltip("Close Sidebar");
                openClose.OnClick(() =>
                {
                    // Each click writes the state it leaves to user storage, so later rebuilds in
                    // the default mode start closed only while the user keeps it closed.
                    Mosaik.Helpers.UserStorage.SetBool(SidebarClosed, !Current.IsClosed);
                    Current.IsClosed = !Current.IsClosed;
                });
                // The stored flag is read before the switch and is used only by the default
                // sidebar mode.
                var wasManuallyClosed = Mosaik.Helpers.UserStorage.GetBool(SidebarClosed);
                switch (InterfaceSettings.SidebarMode)
                {
                    // Collapsed and Expanded force the state whatever the stored flag says. Both
                    // then call CloseOpenHandler, as the default branch does when it closes the
                    // sidebar.
                    case Mosaik.Schema.SidebarMode.Collapsed:
                        Current.IsClosed = true;
                        CloseOpenHandler();
                        break;

                    case Mosaik.Schema.SidebarMode.Expanded:
                        App.Sidebar.Current.IsClosed = false;
                        CloseOpenHandler();
                        break;

                    default:
                        // When the user has not left the sidebar closed, its current open or closed
                        // state is left unchanged.
                        if (wasManuallyClosed)
                        {
                            App.Sidebar.Current.IsClosed = true;
                            CloseOpenHandler();
                        }
                        break;
                }

                // Each rebuild creates new back and forward buttons and overwrites these fields.
                // Only the forward button gets LightFade.
                _goBackButton = new SidebarCommand(UIcons.Aw).Tooltip("Go Back").OnClick(App.GoBack);
                _goForwardButton = new SidebarCommand(UIcons.Ar).Tooltip("Go Forward").OnClick(App.GoForward).LightFade();

                // This single group holds the open/close, back and forward commands and is passed
                // to every mode builder. In the settings and preferences modes it is also added to
                // the footer when not running in Electron.
                var navigationCommands = new SidebarCommands("NAVIGATION_COMMANDS",
                    openClose,
                    _goBackButton,
                    _goForwardButton).AlignEnd();

                // Tips are attached to the command objects created just above, so they point at
                // the instances built in this rebuild. The forward-button tip also passes an extra
                // true argument.
                Tutorial.RegisterTip(UserTips.CloseExpandSidebar, openClose, TutorialItem.Tooltip(
                    T.t("Maximize Workspace"),
                    T.t("Optimize your workspace by minimizing the sidebar. This expands your screen real estate for a more immersive and focused experience."),
                    ""));

                Tutorial.RegisterTip(UserTips.SidebarGoForward, _goForwardButton, TutorialItem.Tooltip(
                T.t("Effortless Navigation"),
                T.t("Streamline navigation between pages and searches. Click here to easily move back to previous views within the app."),
                ""), true);

                // Only App mode makes the sidebar sortable and restores a saved order. Settings
                // and Preferences switch sorting off and keep the order in which their builders
                // add items.
                switch (mode)
                {
                    case Mode.App:
                        Current.Sortable(true);
                        BuildAppSidebarContent(isDesktop, navigationCommands);

                        // A null SidebarOrder keeps the build order. The saved order is loaded
                        // after the content is built, so it applies to the items just added.
                        if (InterfaceSettings.SidebarOrder != null)
                        {
                            Current.LoadSorting(InterfaceSettings.SidebarOrder);
                        }

                        var settingSaver = API.User.SettingSaverForUserPreferences();
                        // The sorting-change handler is attached after the saved order has been
                        // loaded.
                        Current.OnSortingChanged(PersistSortedMoveup);
                        break;
                    case Mode.Settings:
                        Current.Sortable(false);
                        BuildSettingsSidebarContent(isDesktop, navigationCommands);
                        break;
                    case Mode.Preferences:
                        Current.Sortable(false);
                        BuildPreferencesSidebarContent(isDesktop, navigationCommands);
                        break;

                }

                // The body class reflects IsClosed only as it stands at the end of the rebuild;
                // the open/close click handler above does not change this class.
                if (Current.IsClosed)
                    H5.Core.dom.document.body.classList.remove("sidebar-is-open");
                else
                    H5.Core.dom.document.body.classList.add("sidebar-is-open");
            }

            /// <summary>
            /// Builds a button from the identifier, icon, label and any extra commands. A click
            /// calls Router.Navigate with the item's url and false.
            /// </summary>
            static SidebarButton SidebarItem(string identifier, string name, UIcons icon, string url, params SidebarCommand[] commands)
            => new SidebarButton(identifier, icon, name, commands).OnClick(() => Router.Navigate(url, false));

            /// <summary>
            /// The adder picks the sidebar section, for example Current.AddContent or
            /// Current.AddFooter. The tracker callback marks the item selected when the location
            /// hash contains the url as a substring. So with url "#/admin/data", both
            /// "#/admin/data" and "#/admin/data/x" select it, and url "#/" matches any hash
            /// containing "#/".
            /// </summary>
            static SidebarButton AddSidebarItem(string identifier, RefreshTracker tracker, Func<ISidebarItem, Tesserae.Sidebar> adder, string name, UIcons icon, string url, params SidebarCommand[] commands)
            {
                var item = SidebarItem(identifier, name, icon, url, commands);
                // The item is added to the sidebar before its selection check is registered, and
                // the same instance is returned to the caller.
                adder(item);

                tracker.Add(() => item.IsSelected = H5.Core.dom.window.location.hash.Contains(url));

                return item;
            }

            /// <summary>
            /// Adds the user preference pages in a fixed order, and feature checks decide which
            /// ones appear. For example, a non-desktop build with EnableApps on gets GENERAL,
            /// ACCOUNT, THEMES, CONNECTED_APPS, AVAILABLE_APPS, SEARCH, LANGUAGES and ABOUT, plus
            /// the footer return item. The isDesktop parameter only reaches the header call; the
            /// checks below read IsDesktopApp directly.
            /// </summary>
            static void BuildPreferencesSidebarContent(bool isDesktop, SidebarCommands navigationCommands)
            {
                BuildSidebarHeader(isDesktop, navigationCommands);

                // Both non-app builders set CurrentSpacesNav to null before adding their own
                // items.
                CurrentSpacesNav = null;

                // Each preference url comes from DefaultRoutes.Preferences.Open with a page key
                // such as "general". That same url is what the selection check looks for in the
                // hash.
                AddSidebarItem(
                "GENERAL",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.general),
                UIcons.Aq,
                DefaultRoutes.Preferences.Open("general")
                );

                AddSidebarItem(
                "ACCOUNT",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.account),
                UIcons.Ah,
                DefaultRoutes.Preferences.Open("account"));

                AddSidebarItem(
                "THEMES",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.themes),
                UIcons.Ab,
                DefaultRoutes.Preferences.Open("themes")
                );

                // The two app pages appear in the desktop app or when the interface settings
                // enable apps; either condition is enough.
                if (IsDesktopApp || InterfaceSettings.EnableApps)
                {
                    AddSidebarItem(
                    "CONNECTED_APPS",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.connected_apps),
                    UIcons.As,
                    DefaultRoutes.Preferences.Open("connected-apps"));

                    AddSidebarItem(
                    "AVAILABLE_APPS",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.available_apps),
                    UIcons.At,
                    DefaultRoutes.Preferences.Open("available-apps"));
                }

                // These pages appear only in the desktop app.
                if (IsDesktopApp)
                {
                    AddSidebarItem(
                    "HOME",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.home),
                    UIcons.Bg,
                    DefaultRoutes.Preferences.Open("home"));

                    AddSidebarItem(
                    "AI_ASSISTANT",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.ai_assistant),
                    UIcons.ba,
                    DefaultRoutes.Preferences.Open("ai-assistant"));

                    AddSidebarItem(
                    "AI_SEARCH",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.ai_search),
                    UIcons.AU,
                    DefaultRoutes.Preferences.Open("ai-search"));

                    AddSidebarItem(
                    "CALENDAR",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.calendar),
                    UIcons.t,
                    DefaultRoutes.Preferences.Open("calendar"));

                    AddSidebarItem(
                    "NOTES",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.notes),
                    UIcons.bl,
                    DefaultRoutes.Preferences.Open("notes"));

                    AddSidebarItem(
                    "CLIPBOARD",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.clipboard),
                    UIcons.BO,
                    DefaultRoutes.Preferences.Open("clipboard"));

                    AddSidebarItem(
                    "CONTACTS",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.contacts),
                    UIcons.i,
                    DefaultRoutes.Preferences.Open("contacts"));
                    
                    AddSidebarItem(
                    "STORAGE",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.storage),
                    UIcons.bQ,
                    DefaultRoutes.Preferences.Open("storage"));
                }

                // The file indexing pages need both conditions: running on Electron and being the
                // desktop app.
                if (ElectronBridge.IsRunningOnElectron() && App.IsDesktopApp)
                {
                    AddSidebarItem(
                    "FILE_SCHEDULING",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.file_indexing_schedule),
                    UIcons.Ca,
                    DefaultRoutes.Preferences.Open("file-indexing-schedule"));

                    AddSidebarItem(
                    "FILE_TYPES",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.file_search),
                    UIcons.l,
                    DefaultRoutes.Preferences.Open("file-types-to-index"));
                }

                AddSidebarItem(
                "SEARCH",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.search),
                UIcons.AM,
                DefaultRoutes.Preferences.Open("user-search-settings"));

                AddSidebarItem(
                "LANGUAGES",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.languages),
                UIcons.bE,
                DefaultRoutes.Preferences.Open("languages"));

                // TROUBLESHOOTING appears only in the desktop app. It sits between the
                // always-present LANGUAGES and ABOUT items, so its position follows the build
                // order.
                if (IsDesktopApp)
                {
                    AddSidebarItem(
                    "TROUBLESHOOTING",
                    _sidebarRefreshSelectionItems,
                    Current.AddContent,
                    T.t(t.troubleshooting),
                    UIcons.Gz,
                    DefaultRoutes.Preferences.Open("troubleshooting")
                    );
                }

                AddSidebarItem(
                "ABOUT",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.about),
                UIcons.bm,
                DefaultRoutes.Preferences.Open("about"));

                // The return item goes to the footer, not the content, and targets the app root
                // route from DefaultRoutes.App.Open("/").
                AddSidebarItem(
                "RETURN_TO_APP",
                _sidebarRefreshSelectionItems,
                Current.AddFooter,
                T.t(t.return_to_app),
                UIcons.Aw,
                DefaultRoutes.App.Open("/"));

                // Outside Electron the shared command group is also added to the footer, after the
                // return item.
                if (!ElectronBridge.IsRunningOnElectron())
                {
                    Current.AddFooter(navigationCommands);
                }
            }
            /// <summary>
            /// Adds the admin settings pages with no feature checks: every call adds the same items
            /// in the same order. The urls are literal hash routes rather than DefaultRoutes
            /// values. Labels mix literal strings and keys from t, all passed through T.t.
            /// </summary>
            static void BuildSettingsSidebarContent(bool isDesktop, SidebarCommands navigationCommands)
            {
                BuildSidebarHeader(isDesktop, navigationCommands);

                CurrentSpacesNav = null;

                // ABOUT, SEARCH and LANGUAGES reuse identifiers from the preferences builder. Each
                // build starts from a cleared sidebar, so they never sit in the sidebar together.
                AddSidebarItem(
                "ABOUT",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("About"),
                UIcons.bm,
                "#/admin/settings/about");

                AddSidebarItem(
                "SUBSCRIPTION",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Subscription"),
                UIcons.Ba,
                "#/admin/settings/subscriptions");

                AddSidebarItem(
                "INTERFACE",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Interface"),
                UIcons.Aq,
                "#/admin/settings/interface");

                AddSidebarItem(
                "USERS",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Users"),
                UIcons.Bs,
                "#/admin/users");

                AddSidebarItem(
                "DATA",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.data),
                UIcons.Bc,
                "#/admin/data");
            
                // With substring matching, this url is contained in no other url in this list, so
                // only hashes under the admin search route select it.
                AddSidebarItem(
                "SEARCH",
                 _sidebarRefreshSelectionItems,
                  Current.AddContent,
                  T.t("Search"),
                  UIcons.AM,
                  "#/admin/search");

                AddSidebarItem(
                "FILE_INDEXING",
                 _sidebarRefreshSelectionItems,
                  Current.AddContent,
                  T.t("File Indexing"),
                  UIcons.AN,
                  "#/admin/settings/file-indexing");

                AddSidebarItem(
                "LANGUAGES",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.languages),
                UIcons.bE,
                "#/admin/languages");

                AddSidebarItem(
                "NLP",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.nlp),
                UIcons.bH,
                "#/admin/settings/nlp");

                AddSidebarItem(
                "MONITORING",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Monitoring"),
                    UIcons.J,
                "#/admin/monitoring");

                AddSidebarItem(
                "LOGS",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Logs"),
                    UIcons.e,
                "#/admin/logs");

                AddSidebarItem(
                "ALLOWED_APPS",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.allowed_apps),
                UIcons.At,
                "#/admin/allowed-apps");

                AddSidebarItem(
                "INTEGRATIONS",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.integrations),
                UIcons.As,
                "#/admin/workspace-integrations");

                AddSidebarItem(
                "AI_ASSISTANT",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.ai_assistant),
                UIcons.ba,
                "#/admin/ai-integrations");

                AddSidebarItem(
                "API_INTEGRATIONS",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("API Integration"),
                UIcons.AU,
                "#/admin/api-integrations");

                AddSidebarItem(
                "TOKENS",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.tokens),
                UIcons.bx,
                "#/admin/settings/tokens");

                AddSidebarItem(
                "SINGLE_SIGN_ON",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.sso),
                UIcons.bB,
                "#/admin/sso");

                // ACCESS_CONTROL and AUDITING use the same icon as SINGLE_SIGN_ON, so their labels
                // are what tells the three apart.
                AddSidebarItem(
                "ACCESS_CONTROL",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Access Control"),
                UIcons.bB,
                "#/admin/access-control");

                AddSidebarItem(
                "AUDITING",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Auditing"),
                UIcons.bB,
                "#/admin/audit");

                AddSidebarItem(
                "TASKS",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Tasks"),
                UIcons.A2,
                "#/admin/tasks");

                AddSidebarItem(
                "ENDPOINTS",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.endpoints),
                UIcons.Bk,
                "#/admin/endpoints");

                AddSidebarItem(
                "INDEXES",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Indexes"),
                UIcons.Bf,
                "#/admin/settings/indexes");

                AddSidebarItem(
                "CUSTOM_INDEXES",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t(t.customIndexes),
                UIcons.q,
                "#/admin/custom-indexes");

                AddSidebarItem(
                "SHELL",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Shell"),
                UIcons.f,
                "#/admin/shell");

                AddSidebarItem(
                "NETWORK",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Network"),
                UIcons.Bh,
                "#/admin/settings/network");

                AddSidebarItem(
                "BACKUP",
                _sidebarRefreshSelectionItems,
                Current.AddContent,
                T.t("Backup"),
                UIcons.bT,
                "#/admin/settings/backup");

                // The url "#/" is a substring of every admin route above. With the hash check in
                // AddSidebarItem, this footer item is marked selected on every one of those pages,
                // together with the matching content item.
                AddSidebarItem(
                "RETURN_TO_APP",
                _sidebarRefreshSelectionItems,
                Current.AddFooter,
                T.t(t.return_to_app),
                UIcons.Aw,
                "#/");

                // As in the preferences builder, the command group joins the footer only outside
                // Electron.
                if (!ElectronBridge.IsRunningOnElectron())
                {
                    Current.AddFooter(navigationCommands);
                }
            }
        }
    }
}
