/*
 * Builds and manages the app sidebar held in Current. Initialize creates it and sets its initial
 * state from whether the browser is mobile, wires a drag handle that resizes it, schedules a
 * changelog check in the desktop app, and forces a rebuild whenever the app name or logo changes.
 * RefreshSelected picks a mode from the URL hash, and SetMode defers Rebuild and the refresh of
 * the selection trackers to a timer. The width is kept in user storage under "sidebar-width": each
 * finished drag saves it, and LoadStoredWidth applies it after storage loads. Initialize must set
 * Current before the drag handlers, FixHeaderWidth, LoadStoredWidth or RefreshSelected read it.
 */
using H5;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tesserae;
using static H5.Core.dom;
using static Tesserae.HTML.Html;
using static Tesserae.UI;

namespace Mosaik
{
    public static partial class App
    {
        public static partial class Sidebar
        {
            const String FavoritesOpen = "sidebar-favorites-open";
            const String SpacesOpen = "sidebar-spaces-open";
            const String SidebarClosed = "sidebar-was-closed";

            /// <summary>
            /// Selects which set of sidebar controls Rebuild shows; only the App list is sortable.
            /// Refreshing is passed through briefly to force a rebuild.
            /// </summary>
            public enum Mode
            {
                App,
                Settings,
                Preferences,
                Refreshing
            }

            /// <summary>
            /// Called when the sidebar is constructed fresh.
            /// </summary>
            public static event Action<Tesserae.Sidebar, RefreshTracker> OnSidebarRebuild_BeforeHeader;

            /// <summary>
            /// Called when the sidebar is constructed fresh.
            /// </summary>
            public static event Action<Tesserae.Sidebar, RefreshTracker> OnSidebarRebuild_AfterHeader;

            /// <summary>
            /// Called when the sidebar is constructed fresh.
            /// </summary>
            public static event Action<Tesserae.Sidebar, RefreshTracker> OnSidebarRebuild_BeforeFooter;

            /// <summary>
            /// Called when the sidebar is constructed fresh.
            /// </summary>
            public static event Action<Tesserae.Sidebar, RefreshTracker> OnSidebarRebuild_AfterFooter;

            /// <summary>
            /// Set by Initialize, and read by the drag handlers, FixHeaderWidth, LoadStoredWidth
            /// and RefreshSelected, so they depend on Initialize having run.
            /// </summary>
            public static Tesserae.Sidebar Current;

            internal static IComponent DragArea;
            internal static SidebarCommands CurrentPreferencesCommands;
            internal static SidebarNav CurrentSpacesNav;

            static SidebarCommand _goBackButton;
            static SidebarCommand _goForwardButton;
            static SidebarButton _updateStatus;
            /// <summary>
            /// Handle of the pending changelog timer; it is cleared before a new one is set, so
            /// repeated Initialize calls leave only one check pending.
            /// </summary>
            static double _cachedChangeLogTimeout;
            static SidebarButton _whatsNewButton;
            static SidebarCommand _helpButton;
            static HTMLElement _internalFeatures;
            static SidebarCommand _chatAIonSidebar;

            public static Mode CurrentMode { get; private set; } = Mode.App;

            private static void SetMode(Mode mode)
            {
                // An unchanged mode returns here without queuing a rebuild.
                if (CurrentMode == mode) return;

                CurrentMode = mode;

                // The 1 ms timer runs Rebuild after the calling code returns, when CurrentMode
                // already holds the latest mode that was set.
                window.setTimeout((_) =>
                {
                    Rebuild(true);
                    _sidebarRefreshSelectionItems.DoRefresh();
                    _sidebarSpacesRefreshSelectionItems.DoRefresh();
                    _sidebarPinnedRefreshSelectionItems.DoRefresh();
                }, 1);
            }

            internal static void UserDataChanged()
            {
            }

            public static void RefreshSearchShortcut() => _searchShortcutCommand.Refresh();

            static IDefer CreateSearchShortcutDefered()
            {
                return Defer(async () =>
                {
                    return null;
                });
            }

            internal static Tesserae.Sidebar Initialize()
            {
                // isMobile is true when the user agent contains Android, iPhone or iPad, and its
                // negation is passed to the sidebar factory.
                var isMobile = window.navigator.userAgent.Contains("Android") || window.navigator.userAgent.Contains("iPhone") || window.navigator.userAgent.Contains("iPad");
                // Current is assigned before HookDragEvents runs, whose drag reads Current; the
                // stored width is applied once user storage has loaded (LoadStoredWidth).
                var sidebar = Current = Id<Tesserae.Sidebar>(Tesserae.UI.Sidebar(!isMobile), "app-sidebar");

                // An empty element that serves as the resize handle; it is stored in DragArea for
                // other code to use.
                var dragArea = Id<IComponent>(Empty(), "app-sidebar-drag-area");
                DragArea = dragArea;

                HookDragEvents(dragArea);

                if (App.IsDesktopApp)
                {
                    window.clearTimeout(_cachedChangeLogTimeout);
                    // The first check runs after 60 s when no changelog is cached, otherwise after
                    // an hour (3,600,000 ms).
                    _cachedChangeLogTimeout = window.setTimeout(_ => LoadChangelog(), (_cachedChangeLog == null) ? 60000 : 3600000);
                }

                // Going to Refreshing and then back to App makes both calls differ from the
                // current mode, so rebuilds are queued even when the mode was already App; both
                // timers fire after the mode is App again.
                App.NameObservable.ObserveFutureChanges(delegate { SetMode(Mode.Refreshing); SetMode(Mode.App); });
                App.LogoObservable.ObserveFutureChanges(delegate { SetMode(Mode.Refreshing); SetMode(Mode.App); });

                return sidebar;
            }

            static void FixHeaderWidth()
            {
                //fix Electron header drag region to accomodate the sidebar
                if (Mosaik.FrontEnd.Desktop.ElectronBridge.OS == Mosaik.FrontEnd.Desktop.OS.Windows)
                {
                    // Skipped when the bridge exposes no header; for a sidebar drawn 260 px wide
                    // the margin becomes "260px".
                    if (Mosaik.FrontEnd.Desktop.ElectronBridge.Header != null)
                        Mosaik.FrontEnd.Desktop.ElectronBridge.Header.style.marginLeft = Current.Render().getBoundingClientRect().As<DOMRect>().width + "px";
                }
            }

            /// <summary>
            /// Applies the width the user dragged the sidebar to; called once user storage has loaded.
            /// </summary>
            internal static void LoadStoredWidth()
            {
                //Load width if we have cached value
                var sidebarWidthString = UserStorage.Get("sidebar-width");
                if (!String.IsNullOrEmpty(sidebarWidthString))
                {
                    // Values that are not integers or are below 200 are ignored, matching the 200
                    // px floor the drag enforces; a stored "320" becomes "320px".
                    if (int.TryParse(sidebarWidthString, out int sidebarWidth) && sidebarWidth >= 200)
                    {
                        Current.Render().style.width = sidebarWidthString + "px";
                    }
                }
            }

            /// <summary>
            /// Mousedown on the handle records the starting width and puts move and up handlers on
            /// the document. Each move changes the width by movementX, and mouseup removes the
            /// handlers and saves the last width.
            /// </summary>
            private static void HookDragEvents(IComponent dragArea)
            {
                var render = dragArea.Render();

                // Shared by the closures; mousedown sets it to the drawn width, so a click without
                // movement saves that width.
                int width = 0;

                void onDrag(Event e)
                {
                    e.preventDefault();
                    var x = e.As<MouseEvent>().movementX;
                    // Strips the trailing "px"; with no style width yet the drawn width is taken, for
                    // example "260px" becomes 260.
                    var parsedWidth = Current.Render().style.width.Length < 2 ? (int)Current.Render().offsetWidth : Current.Render().style.width.Remove(Current.Render().style.width.Length - 2).As<int>();

                    // Clamped to 200 px: a 210 px width with movementX -25 gives 200, not 185.
                    Current.Render().style.width = Math.Max(200, parsedWidth + x) + "px";
                    width = Math.Max(200, parsedWidth + x);
                }

                void onDragStop(Event e)
                {
                    e.preventDefault();
                    // The handlers are assigned rather than added, so clearing them here ends this
                    // drag without touching other listeners on the document.
                    document.onmouseup = null;
                    document.onmousemove = null;

                    UserStorage.Store("sidebar-width", width.ToString());
                }

                render.onmousedown += e =>
                {
                    e.preventDefault();
                    width = Current.Render().offsetWidth;
                    document.onmouseup = onDragStop;
                    // They are put on the document rather than the handle, so the drag continues
                    // when the pointer leaves the narrow handle.
                    document.onmousemove = onDrag;
                };
            }

            private static void LoadChangelog()
            {
                // Runs as a fire-and-forget task, and any failure in the request, the parsing or
                // the lookup, including an empty file list, is only logged.
                Task.Run(async () =>
                {
                    try
                    {
                        var responseProgressEvent =
                            await HttpRequest.Post(
                                $"{WebsiteChangelog.MINIMUM_BACKEND_VERSION}{Mosaik.FrontEnd.Helpers.UrlHelpers.fileDownload}/changelog/index.json",
                                new
                                {
                                    size = 100,
                                    offset = 0
                                }
                            );

                        var search = Json.Parse<WebsiteChangelogSearchResult>(responseProgressEvent.Text());

                        // The last file in the returned list is taken as the latest changelog
                        // version.
                        var latestChangelogVersion = search.files[search.files.Length - 1].name;

                        // Loading and the popout happen only when nothing is cached or the version
                        // differs, so a repeat check that finds the same version does nothing
                        // more.
                        if (_cachedChangeLog == null || _cachedChangeLog.Version != latestChangelogVersion)
                        {
                            _cachedChangeLog = await WebsiteChangelog.Load(latestChangelogVersion);

                            // The button refresh and the popout are dispatched to the main thread
                            // because this code runs inside Task.Run.
                            MainThread.Dispatch(() =>
                            {
                                _whatsNewButton.Refresh();
                                UpdateModal.ShowPopout(forceReload: true);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                }).FireAndForget();
            }

            /// <summary>
            /// Picks the mode from the URL: "#/admin/users" gives Settings, "#/preferences" gives
            /// Preferences, and anything else gives App.
            /// </summary>
            public static void RefreshSelected()
            {
                if (window.location.href.Contains("#/admin"))
                {
                    SetMode(Mode.Settings);
                }
                else if (window.location.href.Contains("#/preferences"))
                {
                    SetMode(Mode.Preferences);
                }
                else
                {
                    SetMode(Mode.App);
                }

                // These refreshes run now as well as in SetMode's timer, so the selection updates
                // even when the mode did not change and SetMode returned early.
                _sidebarRefreshSelectionItems.DoRefresh();
                _sidebarSpacesRefreshSelectionItems.DoRefresh();
                _sidebarPinnedRefreshSelectionItems.DoRefresh();

                // The saved order is applied only in App mode, the one sortable list, and it is
                // applied now, before any rebuild that SetMode queued.
                if (InterfaceSettings.SidebarOrder != null && CurrentMode == Mode.App)
                {
                    Current.LoadSorting(InterfaceSettings.SidebarOrder);
                }
            }
        }
    }
}
