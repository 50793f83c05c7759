/*
 * Builds the sidebar header and the controls around it: a home button with workspace commands, an
 * optional update button, search and preferences buttons, back and forward navigation, an
 * internal-features toolbar, a support invite flow and a changelog viewer. Items register
 * callbacks in RefreshTracker instances so their selected state can be recomputed later when
 * DoRefresh runs. Static fields such as _internalFeatures, _updateStatus and _cachedChangeLog keep
 * created elements and fetched data between calls, so later calls can reuse, find or remove them.
 * BuildSidebarHeader must run against Current before its items appear, and the sidebar's Hide and
 * Show always act on Current and DragArea together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using static Tesserae.UI;
using static H5.Core.dom;
using Mosaik.Schema;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Workspaces;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using UID;
using Action = System.Action;

namespace Mosaik
{
    public static partial class App
    {
        #region Sidebar

        public static partial class Sidebar
        {
            /// <summary>
            /// Collects refresh callbacks and runs them in the order they were added; a callback
            /// that throws is logged to the console and the callbacks after it still run.
            /// </summary>
            public sealed class RefreshTracker
            {
                private readonly List<Action> _actions = new List<Action>();
                public void Add(Action onRefresh)
                {
                    _actions.Add(onRefresh);
                }

                internal bool IsEmpty()
                {
                    return _actions.Count==0;
                }
                internal void Reset()
                {
                    _actions.Clear();
                }

                internal void DoRefresh()
                {
                    foreach (var action in _actions)
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception e)
                        {
                            console.log(e.ToString());
                        }
                    }
                }
            }

            /// <summary>
            /// Shared selection-refresh list; BuildSidebarHeader adds the home item's check here,
            /// and every check runs again on each DoRefresh.
            /// </summary>
            public static readonly RefreshTracker _sidebarRefreshSelectionItems = new RefreshTracker();
            private static readonly RefreshTracker _sidebarSpacesRefreshSelectionItems = new RefreshTracker();
            private static readonly RefreshTracker _sidebarPinnedRefreshSelectionItems = new RefreshTracker();

            static bool _firstNotificationCheck = true;
            
            private static Mode _sidebarMode = Mode.App;

            private static WebsiteChangelog _cachedChangeLog = null;

            /// <summary>
            /// WaitAsync at the start of CheckForUpdates and Release in its finally block pair up,
            /// so the gate is released even when the update check throws.
            /// </summary>
            private static SingleSemaphoreSlim _onlyCheckOnce = new SingleSemaphoreSlim();

            /// <summary>
            /// Shows an indeterminate progress modal while Desktop.CheckForUpdates runs; the
            /// finally block hides it and releases the gate whether the check completes or throws.
            /// </summary>
            private static async Task CheckForUpdates()
            {
                await _onlyCheckOnce.WaitAsync();
                var pm = UI.ProgressModal()
                    .Title(T.t("Checking for updates..."))
                    .ProgressIndeterminated()
                    .Show();
                try
                {
                    await Desktop.CheckForUpdates();
                }
                finally
                {
                    pm.Hide();
                    _onlyCheckOnce.Release();
                }
            }

            /// <summary>
            /// Created once when the class initialises and reused as the shortcut hint inside the
            /// search button's tooltip.
            /// </summary>
            static IDefer _searchShortcutCommand = CreateSearchShortcutDefered();

            /// <summary>
            /// Adds nodes one at a time, awaiting each add before clearing that node's
            /// search-result selection; an exception stops the loop, leaving earlier nodes already
            /// added and still unselected.
            /// </summary>
            private static async Task AddNodesToSpace(UserDefinedSpaceMetadata addedSpace, Node[] nodes)
            {
                foreach (var node in nodes)
                {
                    await Spaces.AddToCollection(addedSpace.TaskUID, node.UID);
                    RenderedSearchResult.UnselectAny(node.UID);
                }
            }

            /// <summary>
            /// Gives the on-screen bounding box of the sidebar AI chat element when it exists;
            /// otherwise rect is null and the result is false, so callers must check the return
            /// value before using rect.
            /// </summary>
            public static bool TryGetAIPosition(out H5.Core.dom.DOMRect rect)
            {
                if (_chatAIonSidebar != null)
                {
                    rect = _chatAIonSidebar.Render().getBoundingClientRect().As<H5.Core.dom.DOMRect>();
                    return true;
                }
                rect = null;
                return false;
            }

            /// <summary>
            /// Adds the home button to Current's header, with the app logo and App.Name outside the
            /// desktop build and a home icon and label inside it, and clicking it always navigates
            /// to the home route.
            /// </summary>
            private static void BuildSidebarHeader(bool isDesktop, Tesserae.SidebarCommands navigationCommands)
            {
                Tesserae.SidebarCommand newWorkspace = new Tesserae.SidebarCommand(UIcons.PlusCircle).Tooltip("Connect to a workspace");

                Tesserae.SidebarCommand workspaceSwitch = new Tesserae.SidebarCommand(UIcons.SettingsSliders).Tooltip("Switch Workspaces");
                // Stays empty outside Electron, so the home button then carries no connect or
                // switch-workspace commands.
                Tesserae.SidebarCommand[] workspaceCommands = Array.Empty<Tesserae.SidebarCommand>();
                if (ElectronBridge.IsRunningOnElectron())
                {
                    workspaceCommands = new[]
                    {
                        newWorkspace,
                        workspaceSwitch
                    };
                    newWorkspace.OnClick(() => Router.Navigate("#/workspaces/connect-app", false));
                    // Runs only under Electron, and it leaves the switch command collapsed until
                    // the workspace list has loaded.
                    LoadWorkspacesIfAny(workspaceSwitch);
                }

                if (ElectronBridge.IsRunningOnElectron())
                {
                    // Added before homeOrWorkspaceItem, so the navigation commands come ahead of
                    // the home button in the header.
                    Current.AddHeader(navigationCommands);
                }

                var homeOrWorkspaceItem = isDesktop
                    ? new Tesserae.SidebarButton("HOME",UIcons.Home, T.t("Home"),workspaceCommands)
                    : new Tesserae.SidebarButton("HOME",new ImageIcon(REQ.New( "graph", "logo").GetURL()), App.Name, workspaceCommands);
                homeOrWorkspaceItem
                    .OnClick(() => Router.Navigate("#/home", false))
                    .Id("sidebar-home");
                
                Current.AddHeader(homeOrWorkspaceItem);
                
                // Selection is recomputed from the URL hash on each refresh: for example
                // "#/home?first-time=true" contains "#/home" and selects the item, while
                // "#/workspaces/connect-app" clears it.
                _sidebarRefreshSelectionItems.Add(() => homeOrWorkspaceItem.IsSelected = window.location.hash.Contains("#/home"));

                // The update footer button appears only on desktop, when App.IsSetapp is false and
                // updates are pending; otherwise _updateStatus is set to null so no earlier button
                // stays referenced.
                if (App.IsSetapp == false && isDesktop && UpdatesMonitor.HasUpdates)
                {
                    _updateStatus = new Tesserae.SidebarButton("UPDATE_NOW", Emoji.Declined_baby, T.t("Update Now"));
                    Current.AddFooter(_updateStatus);
                    UpdatesMonitor.UpdateAt(_updateStatus);
                }
                else
                {
                    _updateStatus = null;
                }
            }

            /// <summary>
            /// menuGenerator runs on every click, so the menu reflects state at click time rather
            /// than when the button was set up.
            /// </summary>
            public static void AddShowMenu(Button button, Func<ISidebarItem[]> menuGenerator)
            {
                button.OnClick(() =>
                {
                    var menu = Menu(menuGenerator());
                    menu.Show();
                });
            }

            /// <summary>
            /// On desktop the click starts the desktop search box without awaiting it; elsewhere it
            /// opens the workspace command bar.
            /// </summary>
            static IComponent CreateOpenSearchBarButton()
            {
                return UI.Button("")
                    .SetIcon(UIcons.Search + " app-sidebar-icon", "")
                    .H(48).W(48) // to improve the tooltip hover area.
                    .OnClick(() =>
                    {
                        if (App.IsDesktopApp)
                            Desktop.OpenSearchBoxAsync().FireAndForget();
                        else
                            Workspace.OpenCommandBar();
                    })
                    .Tooltip(UI.VStack().AlignItemsCenter()
                        .Children(UI.TextBlock(T.t("Open Command Bar")).PT(8).PB(12),
                                _searchShortcutCommand.PB(8)));
            }

            /// <summary>
            /// Creates the internal-features toolbar and attaches it to document.body only for
            /// internal users in the desktop app under Electron; when that condition fails, any
            /// existing toolbar is removed and the field cleared so a later call can build it
            /// again. isCommandBar matters only on creation, since later calls return early while
            /// the toolbar exists.
            /// </summary>
            internal static void CheckForInternalFeatures(bool isCommandBar = false)
            {
                if (CurrentUser.IsCuriosityInternal && App.IsDesktopApp && ElectronBridge.IsRunningOnElectron())
                {
                    // check for existance...
                    if (_internalFeatures != null)
                        return;

                    // On macOS the toolbar is placed 82px from the left; on other systems padLeft
                    // stays null and no style is applied.
                    Action<H5.Core.dom.CSSStyleDeclaration> padLeft = null;
                    if (ElectronBridge.OS == Mosaik.FrontEnd.Desktop.OS.MacOS)
                        padLeft = s => s.left = "82px";
                    _internalFeatures = Div(_("curiosity-internal-features"+(isCommandBar ? " on-command-bar" : ""), styles: padLeft));

                    // Collapses the toolbar, waits 50 ms before capturing the main window so the
                    // capture starts after the class is applied, then restores the toolbar 2.5 s
                    // later.
                    var captureMain = Button("").SetIcon(UIcons.ScreenCapture).OnClick(() =>
                    {
                        _internalFeatures.classList.add("tss-collapse");
                        window.setTimeout(_=>
                        {
                            ElectronBridge.CaptureWindow(captureMain: true);
                            window.setTimeout(_ => _internalFeatures.classList.remove("tss-collapse"), 2500);
                        }, 50);

                    });

                    // Same collapse, capture and restore timing, but with captureMain false.
                    var captureCommandBar = Button("").SetIcon(UIcons.SearchNewspaper).OnClick(() =>
                    {
                        _internalFeatures.classList.add("tss-collapse");
                        window.setTimeout(_=>
                        {
                            ElectronBridge.CaptureWindow(captureMain: false);
                            window.setTimeout(_ => _internalFeatures.classList.remove("tss-collapse"), 2500);
                        }, 50);
                    });

                    var moreCommands = Button("").SetIcon(UIcons.Cog).Tooltip("More Internal Features");
                    AddShowMenu(moreCommands, ()=>
                    {
                        var actions = new List<ISidebarItem>();

                        // Filtered when the menu opens, since AddShowMenu calls this generator on
                        // each click.
                        var availableNow = ((UserTips[])Enum.GetValues(typeof(UserTips))).Where(t => Tutorial.IsAvailableNow(t)).ToArray();

                        actions.Add(new Tesserae.SidebarButton("CURIOSITY_ONBOARDING", UIcons.ChatArrowGrow, "Onboarding")
                            .OnClick(() => Router.Navigate("#/home?first-time=true", true)));
                        actions.Add(new Tesserae.SidebarButton("CURIOSITY_UPGRADE", UIcons.ChatArrowGrow, "Upgrade")
                            .OnClick(() => UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.UpgradeTooltip, alert: false, requestCheck: true).FireAndForget()));

                        // The "All tips" entry appears only when more than one tip is available;
                        // it hides open tooltips and then triggers every available tip in turn.
                        if (availableNow.Length > 1)
                        {
                            actions.Add(new Tesserae.SidebarButton("CURIOSITY_ALL_TIPS", UIcons.ChatArrowGrow, "All tips")
                                .OnClick(() =>
                                {
                                    Tippy.HideAll();
                                    foreach (var tip in availableNow)
                                    {
                                        Tutorial.TriggerDebug(tip);
                                    }
                                }));
                        }
                        
                        
                        // One entry per available tip, ordered by enum name; the tip name is
                        // appended to the button id so each entry's id differs.
                        foreach (var t in availableNow.OrderBy(u => u.ToString()))
                        {
                            actions.Add(new Tesserae.SidebarButton("CURIOSITY_SHOW_TIPS"+t, UIcons.Info, "Show tip: " + t)
                                .OnClick(() =>
                                {
                                    Tippy.HideAll();
                                    Tutorial.TriggerDebug(t);
                                }));
                        }

                        return actions.ToArray();
                    });

                    _internalFeatures.appendChild(captureMain.Render());
                    _internalFeatures.appendChild(captureCommandBar.Render());
                    _internalFeatures.appendChild(moreCommands.Render());

                    document.body.appendChild(_internalFeatures);
                }
                else
                {
                    if (_internalFeatures != null)
                    {
                        // remove it...
                        _internalFeatures.remove();
                        _internalFeatures = null;
                    }
                }
            }

            /// <summary>
            /// Collapses the switch command until the list arrives, then fills its menu with one
            /// command per workspace and shows it. refreshList is declared null first so the lambda
            /// can pass itself to each workspace command, letting actions such as disconnecting
            /// reload the list.
            /// </summary>
            private static void LoadWorkspacesIfAny(Tesserae.SidebarCommand workspaceSwitch)
            {
                workspaceSwitch.Collapse();

                Action refreshList = null;
                refreshList = () =>
                {
                    Workspace.GetAvailableWorkspaces().ContinueWith(result =>
                    {
                        var updated = new List<ISidebarItem>();
                        foreach (var b in result.Result)
                        {
                            var bc = CommandForWorkspace(b, refreshList);
                            updated.Add(bc);
                        }

                        workspaceSwitch.Menus(updated.ToArray());

                        workspaceSwitch.Show();
                    }).FireAndForget();
                };
                refreshList();
            }


            /// <summary>
            /// Opens a destructive confirm dialog; only OK disconnects the workspace and reloads
            /// the list through refreshList, while Cancel changes nothing.
            /// </summary>
            private static void AskToDisconnect(WorkspaceDefinition w, Action refreshList)
            {
                UI.Dialog(T.t($"Disconnect from {w.Name} workspace?"), destructive: true)
                    .OkCancel(() =>
                    {
                        Workspace.DisconnectWorkspace(w.Id);
                        refreshList();
                    }, transformOk: b => b.SetText(T.t("Disconnect")).SetIcon(UIcons.Unlink).Danger());
            }


            public static bool IsOpen => !Current.IsClosed;

            internal static void GoBack()
            { 
                // After a step back there is a forward entry, so the forward button is shown when
                // it exists.
                window.history.back();
                if(_goForwardButton!=null)
                    _goForwardButton.Show();
            }

            /// <summary>
            /// The URL is compared 50 ms after history.forward(); if it has not changed there was
            /// nothing to go forward to, and the forward button is faded.
            /// </summary>
            internal static void GoForward()
            {
                var before = window.location.href;
                window.history.forward();
                window.setTimeout(_ =>
                {
                    if (window.location.href == before)
                        _goForwardButton.LightFade();
                }, 50);
            }

            /// <summary>
            /// Opens the preferences route on its "general" section.
            /// </summary>
            internal static IComponent CreatePreferencesButton()
            {
                return Button("")
                    .SetIcon(UIcons.SettingsSliders + " app-sidebar-icon", "")
                    .Tooltip(T.t("Preferences"))
                    .H(48).W(48) // to improve the tooltip hover area.
                    .OnClick(() => Router.Navigate(DefaultRoutes.Preferences.Open("general"), false));
            }

            /// <summary>
            /// Explains the support access being granted; only on OK is SendSupportInvite started,
            /// without being awaited.
            /// </summary>
            private static void AskForSupportInvite()
            {
                UI.Dialog(UI.TextBlock("You can invite Northwind's support to help you configure or fix any issues. This access can be revoked at any time by deleting the support@northwind.example user. For on-prem deployments, Northwind will also need access to your internal network."), UI.TextBlock("Invite Support"), true)
                    .OkCancel(() =>
                    {
                        SendSupportInvite().FireAndForget();
                    }, transformOk: b => b.SetText("Send Invite").SetIcon(UIcons.FamilyDuplicate).Danger());
            }
            /// <summary>
            /// Creates the support user with the admin role, then creates and sends an invite for
            /// the same email. The steps are awaited in order, so an exception in any of them stops
            /// the later steps and the success toast is not shown.
            /// </summary>
            private static async Task SendSupportInvite()
            {
                var userUpdate = new UserData
                {
                    UserName = "support@northwind.example",
                    FirstName = "Northwind",
                    LastName = "Support",
                    Email = "support@northwind.example",
                    Roles = new[] { UserRole.Admin.ToString() },
                };
                var response = await UserManagement.AddUser(userUpdate);

                var request = await OOBE.CreateUserInviteRequest(
                    firstName: "Northwind",
                    lastName: "Support",
                    email: "support@northwind.example"
                    );
                await OOBE.SendInviteRequest(request);

                UI.Toast().Success("Invite sent!");
            }

            internal static void ConfettiForApp(UID128 taskUID)
            {
                UI.Toast().Success(T.t("App is now connected!"));
            }

            #region Changelog

            /// <summary>
            /// Shows changelog entries one at a time in a modal, oldest first. maxSeen starts at
            /// the user's last seen changelog date and rises to the date of each newer entry
            /// viewed; when the modal closes, it is written back to preferences under the condition
            /// below.
            /// </summary>
            private static async Task ShowWhatsNew()
            {
                // Fetched only on the first call; later calls reuse the cached changelog.
                if(_cachedChangeLog == null)
                    _cachedChangeLog = await Desktop.GetChangelog();

                var preferences = await User.GetPreferences();

                var items = new List<WebsiteChangelogEntry>();
                var current = new SettableObservable<int>(0);
                var showing = new SettableObservable<IComponent>(UI.Empty());
                var maxSeen = preferences.LastSeenChangelog;

                // Sorted by ascending date, so index 0 is the oldest entry and items.Count - 1 the
                // newest; entries without a date sort first.
                foreach (var changelog in _cachedChangeLog.Present.OrderBy(d => d.Date))
                {
                    items.Add(changelog);
                }

                current.Observe((v) =>
                {
                    LoadChangelog();

                    // The entry at v, with arrows to the ones before and after it (out of range, nothing changes).
                    if (v < 0 || v >= items.Count) return;
                    var changelog = items[v];
                    // An entry dated later than maxSeen raises it to that date; viewing an older
                    // entry or one without a date leaves it unchanged.
                    if (changelog.Date.HasValue && (maxSeen is null || changelog.Date > maxSeen)) maxSeen = changelog.Date.Value;

                    var previous = UI.Button("").SetIcon(UIcons.AngleLeft).H(60);
                    var next = UI.Button("").SetIcon(UIcons.AngleRight).H(60);
                    var rendered = UI.VStack().NoShrink().W(700).AlignItemsCenter().PB(32).PT(32).Children(
                        UI.HStack().PB(16).WS().AlignItemsCenter().Children(
                            previous,
                            UI.HStack().AlignItemsCenter().Children(
                                UI.TextBlock(changelog.Title).Medium().SemiBold().NoWrap(),
                                UI.TextBlock(string.IsNullOrWhiteSpace(changelog.Tag) ? T.t("New") : changelog.Tag).Class("changelog-tag"),
                                UI.Empty().W(10).Grow(),
                                UI.Button(T.t("Learn more")).SetIcon(UIcons.ArrowUpRightFromSquare).OnClick(() => ElectronBridge.OpenNewWindow(changelog.Link, true))
                            ).W(10).Grow(),
                            next),
                        UI.TextBlock(FixLineBreaks(changelog.Body ?? "")).PT(16).Secondary().Ellipsis().BreakSpaces().PL(48).PR(48));

                    // The newest entry fades the next arrow and the oldest fades the previous one;
                    // with a single entry both arrows fade.
                    if (v == items.Count - 1) next.Fade(); else next.Show();
                    if (v == 0) previous.Fade(); else previous.Show();

                    // The new view is placed in the modal faded and shown 250 ms later.
                    showing.Value = rendered.Fade();
                    window.setTimeout((e) => rendered.Show(), 250);

                    // The arrows set current to the neighbouring index, which renders again
                    // through the Observe callback; values out of range stop at its bounds check.
                    previous.OnClick(() => current.Value = v - 1);
                    next.OnClick(() => current.Value = v + 1);
                });


                var modal = UI.Modal()
                    .LightDismiss()
                    .NoContentPadding()
                    .HideCloseButton()
                    .Content(UI.Defer(showing).S());
                modal.Show();
                modal.OnHide(() => {
                    // Saves when the shown view is a DesktopChangeView, or when maxSeen is set and
                    // its entry is at or before the current index. Example with entries 0 to 4:
                    // maxSeen matching entry 2 and current 3 saves; maxSeen matching entry 4 from
                    // preferences and current 3 does not.
                    if (showing.CurrentValue is DesktopChangeView || (items.IndexOf(item => item.Date == maxSeen) <= current.CurrentValue && maxSeen is not null))
                    {
                        User.UpdatePreferences(preferences.With(latest: maxSeen));
                    }
                });
            }

            /// <summary>
            /// Puts a line break before each listed marker emoji so each marked item in the body
            /// starts on its own line; a marker at the very start gains a leading break.
            /// </summary>
            static string FixLineBreaks(string body)
            {
                return body.Replace("🌟", "\n🌟")
                    .Replace("🐞", "\n🐞")
                    .Replace("🔁", "\n🔁")
                    .Replace("🔄", "\n🔄");
            }

            #endregion


            internal static void ShowBusyTutorial()
            {
            }

            /// <summary>
            /// The sidebar and its drag area are collapsed together here and shown together in
            /// Show, so they stay in step.
            /// </summary>
            public static void Hide()
            {
                Current.Collapse();
                DragArea.Collapse();
            }

            public static void Show()
            {
                Current.Show();
                DragArea.Show();
            }
        }

        #endregion
    }
}
