/*
 * Builds the main top section of the sidebar. It adds the open/close toggle, a watcher that saves
 * reordering, the add button, the logo button, settings, the search button and the navigation
 * buttons, and passes each button through ImageClickOrder so collapse and width binding are wired
 * the same way. Helper methods build the pop-out menus for commands, the workspace switcher with
 * its disconnect dialog, the lazily built navigation list with hot keys, and the quick profile
 * menu. Shared state is the Current sidebar, the HotKeys.PreventRouterNavigation flag, which
 * suppresses navigation while set, and the local currentUserModelSearch marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using Mosaik.API;
using Mosaik.FrontEnd.Components;
using Mosaik.Helpers;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using Mosaik.Workspaces;
using Mosaik.FrontEnd.AppSystem;

using static H5.Core.dom;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>Code for the left sidebar used in the web UI</summary>
        public static partial class Sidebar
        {
            /// <summary>
            /// User storage key that stores whether the sidebar was left closed.
            /// </summary>
            const string SidebarClosed = "sidebar-closed";

            /// <summary>Events that applies only to the main programs controls above Settings</summary>
            static void MainControls(Mode mode, SettingSaver<UserPreferencesShared> settingSaver)
            {
                // open/close sidebar
                SidebarCommand openClose = null;
                // openClose is declared and set to null before this assignment so that
                // UpdateCommands, called from the click handler, can capture it.
                openClose = new SidebarCommand(UIcons.SidebarClose, UIconsWeight.Regular).OnClick(() => {
                    Current.Toggle();
                    // UpdateCommands runs right away and again one second later, so IsClosed is
                    // read both immediately and after the toggle has had time to finish.
                    window.setTimeout((e) => UpdateCommands(), 1000);
                    UpdateCommands();
                });
                openClose.Append();

                void UpdateCommands()
                {
                    // When closed, the toggle shows the close icon with an "Open Sidebar" tooltip,
                    // and the drag area stops receiving pointer events.
                    if (Current.IsClosed)
                    {
                        openClose.SetIcon("fi-rr-sidebar-close", "").Tooltip("Open Sidebar");
                        DragArea.Class("no-pointer-events");
                    }
                    else
                    {
                        openClose.SetIcon("fi-rr-sidebar-open", "").Tooltip("Close Sidebar");
                        DragArea.RemoveClass("no-pointer-events");
                    }
                    // The closed flag is saved on every update, including the delayed one.
                    UserStorage.SetBool(SidebarClosed, Current.IsClosed);
                }

                // store the order of the sidebar items in the user preferences
                InterfaceSettings.AutomaticOrder.Skip(1).Watch(sidebarOrder =>
                {
                    // Only App mode saves the order; in Settings and Preferences modes the changes
                    // are ignored. The Skip(1) above drops the first emitted value.
                    if (mode != Mode.App) return;

                    InterfaceSettings.SidebarOrder = sidebarOrder;
                    // The order is kept in memory for InterfaceSettings and also sent through
                    // settingSaver so the user preferences carry it.
                    settingSaver.Update(p => p.SidebarOrder = sidebarOrder, null);
                });

                // global add button
                NewScreenButton().Append();

                // When this is non-null the logo button clears the saved user-model search state
                // before going home; the search and navigation buttons reset it to null.
                string currentUserModelSearch = null;

                // Collects the rendered element of every button passed through ImageClickOrder,
                // plus the settings button.
                var widthBind = new BindWidth(new SidebarCommand(UIcons.None, UIconsWeight.None));

                // Renders a sidebar item, binds its collapse action when it is a command, and may
                // replace its click handler; the rendered element must be a button element because
                // of the cast.
                void ImageClickOrder(ISidebarItemModel imageButton, Action toggleCollapse)
                {
                    var button = imageButton.CreateComponent();

                    if (imageButton is ISidebarCommand command)
                    {
                        new BindCollapse(command.Button, toggleCollapse);

                        // Only SidebarButtons that have a menu and are marked to run their primary
                        // action when expanded get their click handler rewired.
                        if (command.HasMenu() && command.PrimaryActionWhenExpanded && command is SidebarButton sb)
                        {
                            // remove the menu binding and add it manually
                            sb.ClearClick();
                            // With the sidebar closed the click opens the menu; with it open the
                            // click runs the button's own Action, or the command's action if that
                            // is null. Both casts require a Spawn.
                            command.Button.OnClick(() => {
                                if (Current.IsClosed)
                                {
                                    command.ShowMenu(command.Button);
                                }
                                else
                                {
                                    if (sb.Action != null) ((Spawn)sb.Action).Run();
                                    else ((Spawn)command.CommandAction.Action).Run();
                                }
                            });
                        }
                    }

                    widthBind.Add((HTMLButtonElement)button.Render());
                }

                // The logo button: it does nothing while PreventRouterNavigation is set, otherwise
                // it resets any active user-model search and navigates to the root route.
                ImageClickOrder(new SidebarButton(UIcons.None, UIconsWeight.None) {
                    Text = "",
                    Icon = new SidebarImageResource(new Images.Logo(), null, 0),
                    ActionToWhenToCollapseMenu = Current.App,
                    Action = new Spawn(async () =>
                    {
                        // check if we're "in" some search
                        if (HotKeys.PreventRouterNavigation) return;

                        // clear user model state
                        if (currentUserModelSearch != null)
                        {
                            // Loads the search and its user-model search, sets the last state to
                            // the current screen's classic representation, clears the tracked URI
                            // and the cards, then saves both before clearing the marker.
                            var search = new Search();
                                await search.Load();
                                var ms = await UserModelSearch.Load(search);
                                ms.LastState = Framing.Queue.Current.Current.Screen.RepresentClassic;
                                ms.CurrentUriTracked = null;
                                ms.ClearCards(true);
                                await ms.Save();
                                await App.Search.Save();
                            currentUserModelSearch = null;
                        }

                        Router.Navigate("");
                    })
                }, () => { });

                // The settings button joins the same width binding.
                SettingsButton().AddTo(widthBind);

                // get hot keys, unless we are in a UI preview (withouth user) or in the website 
                if (CurrentUser.IsPlaceholderUser == false && ElectronBridge.IsHosted == true)
                {
                    // Only the hosted desktop app with a real user passes stored hot keys; the web
                    // app and placeholder users pass null, so the navigation buttons fall back to
                    // the defaults.
                    var hotKeys = API.Desktop.GetHotkeySettings();
                    MakeKeysAndNavCommands(hotKeys.FlattenResult(), settingSaver);
                }else{
                    // With null, every navigation button uses HotKeys.DefaultKeys(OS.Windows),
                    // because NavCommands is always called with OS.Windows.
                    MakeKeysAndNavCommands(null, settingSaver);
                }

                void MakeKeysAndNavCommands(HotKeys hotKeys, SettingSaver<UserPreferencesShared> settingSaver)
                {
                    // keys button
                    var keys = UI.Defer(async () =>
                    {
                        // This label is fetched lazily and apart from the hotKeys argument. The
                        // macOS check only changes how the keys are shown.
                        var hotKeySettings = await API.Desktop.GetHotkeySettings();
                        return Keys.FromExpression(hotKeySettings.Search, ElectronBridge.OS == OS.MacOS);
                    });

                    // sidebar Search 
                    var navCommands = Sidebar.NavCommands(hotKeys, OS.Windows);

                    // Clicking search clears the user-model search marker; it has no collapse
                    // action.
                    ImageClickOrder(
                        new SidebarButton("", UIcons.Search, UIconsWeight.Regular, "Search", keys).OnClick(() => { currentUserModelSearch = null; }), () => { });

                    // Reading Value builds the lazy array of navigation buttons the first time.
                    foreach (var item in navCommands.Value)
                    {
                        // The collapse action for navigation items also resets the sidebar
                        // defaults to the current search.
                        ImageClickOrder(item, () =>
                        {
                            currentUserModelSearch = null;

                            SidebarDefaults.ResetToCurrentSearch();
                        });

                        // check if we need to mark hotkeys as not updateable
                        if (item is SidebarButton sb)
                        {
                            // First() requires the button to have at least one image; its target
                            // URI identifies which navigation item this is.
                            var searchUri = sb.Images.First().UrlToNavigate;

                            // && binds tighter than ||. The text is shown either for the search
                            // item when it has a custom, non-desktop search key, or for any item
                            // whose Windows default key is a desktop key.
                            if (searchUri == Search.Uri && hotKeys is not null && !HotKeys.IsDesktop(hotKeys.Search)  || HotKeys.IsDesktop(HotKeys.DefaultKeys(OS.Windows)[searchUri]))
                            {
                                // An existing text block is simply shown; otherwise an empty
                                // SidebarCommand is appended, stored as the text block and bound
                                // to collapse with the image button.
                                if (sb.TextBlock != null) sb.TextBlock.Show();
                                else if (sb.ImageButton != null) new BindCollapse(sb.ImageButton, () => { }, sb.TextBlock = new SidebarCommand("").Append());
                            }
                        }
                    }
                }
            }

            /// <summary>Creates the action that opens the menu produced by the generator next to the button</summary>
            static Action ShowMenuFor(Button button, Func<ISidebarItem[]> menuGenerator)
            {
                // The menu is regenerated every time the returned action runs, so it reflects the
                // current state at click time.
                return () =>
                {
                    // A missing generator fails only when the action is invoked, not when
                    // ShowMenuFor is called.
                    if (menuGenerator is null) throw new NullReferenceException("Need to configure the menu first");

                    var items = menuGenerator();

                    var menuDiv = UI.Div(UI._("tss-sidebar-menu"));
                    // The menu is capped at half the viewport height and scrolls vertically beyond
                    // that.
                    menuDiv.style.maxHeight = "50vh";
                    menuDiv.style.overflowY = "auto";

                    foreach (var item in items)
                    {
                        if (item is null) continue;

                        // Command groups render their full open form; any other item uses its
                        // normal open rendering.
                        if (item is SidebarCommands commands)
                        {
                            menuDiv.appendChild(commands.RenderOpenFull().Render());
                        }
                        else
                        {
                            menuDiv.appendChild(item.RenderOpen().Render());
                        }
                    }

                    // While the menu is in the DOM the button's parent carries the menu-is-open
                    // class; removing the menu removes the class.
                    DomObserver.WhenMounted(menuDiv, () =>
                    {
                        button.Render().parentElement.classList.add("tss-sidebar-command-menu-is-open");
                        DomObserver.WhenRemoved(menuDiv, () => button.Render().parentElement.classList.remove("tss-sidebar-command-menu-is-open"));
                    });

                    // Shows the menu in a tooltip anchored at the button's right-start with the
                    // tss-sidebar-tippy class.
                    Tippy.ShowFor(button.Render(), menuDiv, out _, TooltipAnimation.None, TooltipPlacement.RightStart, 0, 1000, 500, false, "tss-sidebar-tippy", true, null, null);
                };
            }

            /// <summary>
            /// Fetches the workspace list and, when there is something to switch to, shows the
            /// switcher with a menu of workspaces.
            /// </summary>
            static void LoadWorkspacesIfAny(SidebarCommand workspaceSwitch)
            {
                // Disconnecting runs this callback, which calls the method again to reload the
                // list.
                Action refreshList = () => LoadWorkspacesIfAny(workspaceSwitch);

                API.Workspaces.List().ContinueWith(new Action<Task<ReadOnlyArray<WorkspaceDefinition>>>(t => {
                    if (t.IsCompleted)
                    {
                        var workspaces = t.Result;

                        // With zero or one workspace the switcher is neither shown nor hidden
                        // here.
                        if (workspaces.Length > 1) // we want to have at least one to switch to
                        {
                            workspaceSwitch.Show();
                            // Desktop workspaces all share the sort key "#" instead of their
                            // names; each entry switches on click and has a danger button that
                            // asks to disconnect.
                            workspaceSwitch.OnClickMenu(() => workspaces.OrderBy(ws => ws.IsDesktop ? "#" : ws.Name).Select(w =>
                                 (ISidebarItem)new SidebarButton("DISCONNECT", new ImageIcon(w.DataIcon), w.Name, new SidebarCommand(UIcons.Clear, UIconsWeight.Regular).Tooltip(T.t("Disconnect")).Danger().OnClick(() => AskToDisconnect(w, refreshList)))
                                 .OnClick(() => {
                                     // After switching, every open tooltip, including this menu,
                                     // is hidden.
                                     Workspace.SwitchTo(w.Id);
                                     Tippy.HideAll();
                                 })
                                 ).ToArray());
                        }
                    }
                }));
            }

            /// <summary>
            /// Asks for confirmation before removing workspace w from the followed workspaces; cb
            /// runs after a removal.
            /// </summary>
            static void AskToDisconnect(WorkspaceDefinition w, Action cb)
            {
                var disconnect = new Modal("DISCONNECT");
                disconnect.Header = new ModalStandardHeader(TNT.T.t("Disconnect"), "#FF0000", "fi/warning.svg");
                // The primary button runs the local Disconnect function below.
                disconnect.PrimaryButton = new StandardButton(TNT.T.t("Disconnect"), new Action(Disconnect));

                disconnect.Children(
                    new TextBlock(TNT.T.t("Description"))
                    {
                        Class = "header"
                    },
                    new TextBlock().Text(TNT.T.t("Do you really wish to disconnect from the "), new TextBlock(w.Name).Bold(), " workspace?"),
                    new TextBlock(TNT.T.t("Disconnecting from a workspace will remove it and all its chats from your list of available repositories."))
                    {
                        Id = "modal-text"
                    },
                    new IconTextBlock(UIcons.Link)
                    {
                        Text = w.Name + " @ " + w.Uri,
                        Class = "link"
                    }.OnClick(e => e.StopPropagation())
                );

                disconnect.Show();

                void Disconnect()
                {
                    // remove this ws from 
                    if(CurrentUser.Preferences?.FollowingWorkspaces != null)
                    {
                        // Drops every followed entry with this workspace id. If the preferences or
                        // the list are null, nothing is removed and cb is not called.
                        CurrentUser.Preferences.FollowingWorkspaces = CurrentUser.Preferences.FollowingWorkspaces.Where(fw => fw.WorkspaceId != w.Id);

                        // The save is not awaited, so the refresh callback runs before the request
                        // finishes.
                        API.User.SetPreferences(CurrentUser.Preferences);
                        cb();
                    }
                }
            }

            /// <summary>Enumerates all commands that appears in the top level of the sidebar</summary>
            static Lazy<ISidebarItemModel[]> NavCommands(HotKeys hotKeys, OS os)
            {
                // Built on first access; each navigation key comes from hotKeys, or from the
                // defaults for os when hotKeys or that entry is null.
                return new Lazy<ISidebarItemModel[]>(() =>
                {
                    UriHotKeyDescriptor
                        qSearch = hotKeys?.Search ?? HotKeys.DefaultKeys(os)[Search.Uri],
                        qMyStuff = hotKeys?.MyStuff ?? HotKeys.DefaultKeys(os)[Mosaik.MyStuff.Uri],
                        qListStuff = hotKeys?.ListStuff ?? HotKeys.DefaultKeys(os)[Mosaik.ListStuff.Uri],
                        qChats = hotKeys?.Chats ?? HotKeys.DefaultKeys(os)[Mosaik.Chats.Uri],
                        qWiki = hotKeys?.Wiki ?? HotKeys.DefaultKeys(os)[Wiki.Uri];
                    
                    // Each button opens its URI through the bridge unless navigation is currently
                    // prevented, then resets the stored user-model index to 0.
                    return new ISidebarItemModel[] {
                        new SidebarButton {
                            Text = TNT.T.t("Search"),
                            Icon = Mosaik.Search.icon,
                            Keys = Keys.FromExpression(qSearch, ElectronBridge.OS == OS.MacOS),
                            Action = new Spawn(() => {
                                // PreventRouterNavigation is set for 250 ms while the sidebar is
                                // being reset, so clicks in that window do nothing.
                                if (HotKeys.PreventRouterNavigation) return;
                                ElectronBridge.OpenToUrl(Mosaik.Search.Uri);
                                UserStorage.SetInt("sidebar-user-model-index", 0);
                            })
                        },
                        new SidebarButton() {
                            Text = T.t("Chats"),
                            Icon = Mosaik.Chats.icon,
                            Keys = Keys.FromExpression(qChats, ElectronBridge.OS == OS.MacOS),
                            Action = new Spawn(() => {
                                if (HotKeys.PreventRouterNavigation) return;
                                ElectronBridge.OpenToUrl(Mosaik.Chats.Uri);
                                UserStorage.SetInt("sidebar-user-model-index", 0);
                            })
                        },
                        new SidebarButton() {
                            Text = T.t("Workbench"),
                            Icon = Mosaik.MyStuff.icon,
                            Keys = Keys.FromExpression(qMyStuff, ElectronBridge.OS == OS.MacOS),
                            Action = new Spawn(() => {
                                if (HotKeys.PreventRouterNavigation) return;
                                ElectronBridge.OpenToUrl(Mosaik.MyStuff.Uri);
                                UserStorage.SetInt("sidebar-user-model-index", 0);
                            })
                        },
                        new SidebarButton() {
                            Text = T.t("Inventory"),
                            Keys = Keys.FromExpression(qListStuff, ElectronBridge.OS == OS.MacOS),
                            Icon = Mosaik.ListStuff.icon,
                            Action = new Spawn(() => {
                                if (HotKeys.PreventRouterNavigation) return;
                                ElectronBridge.OpenToUrl(Mosaik.ListStuff.Uri);
                                UserStorage.SetInt("sidebar-user-model-index", 0);
                            })
                        },
                        new SidebarButton() {
                            Text = T.t("Stash"),
                            Icon = new SidebarImageResource(new Images.PreviewWiki(), null, 0),
                            Keys = Keys.FromExpression(qWiki, ElectronBridge.OS == OS.MacOS),
                            Action = new Spawn(() =>
                            {
                                if (HotKeys.PreventRouterNavigation) return;
                                ElectronBridge.OpenToUrl(Wiki.Uri);
                                UserStorage.SetInt("sidebar-user-model-index", 0);
                            })
                        }
                    };
                });
            }


            /// <summary>
            /// Sets the root CSS variable --sidebar-width to 48px so only icons fit.
            /// </summary>
            static void FlexIconsOnly()
            {
                dynamic html = document.documentElement;
                html.style.setProperty("--sidebar-width", "48px");
            }

            /// <summary>
            /// Adds a watcher on the Collapsed state of every sidebar button whose icon is not one
            /// of the three sidebar-toggle icons.
            /// </summary>
            static void CollapseSidebarIcons()
            {
                UIcons[] collapseIcons = { UIcons.Sidebar_Left, UIcons.Sidebar_Left_All, UIcons.SidebarClose };
                var withCollapseIcons = Sidebar.AllButtons;
                foreach (var item in withCollapseIcons)
                {
                    if (!collapseIcons.Contains(item.Icon.Icon))
                    {
                        item.Collapsed.Skip(1).Watch(c => {
                        });
                    }
                }
            }

            /// <summary>
            /// Builds the quick profile menu headed by the user handle, with the default profile
            /// dropdown as its context menu; other profiles are added in the background.
            /// </summary>
            static (OrderedMenu menu, Image image) UserQuickProfile()
            {
                var qp = new OrderedMenu(CurrentUser.UserHandle, UIcons.CaretDown, UIconsWeight.Solid);

                // show dropdown for default profile
                new ContextMenu(qp.CreateComponent(), UserProfile.CreateDropdown("bl"));

                // async add the other profiles
                API.User.GetProfiles().ContinueWith(t => {
                    // Only profiles whose name has no colon become menu options.
                    var profiles = t.FlattenResult();

                    // the main profile is labelled with ":main"
                    foreach (var profile in profiles.Where(p => p.ProfileName.IndexOf(':') == -1))
                        App.AddUserProfileOption(qp, profile);
                });

                //change image heading if user clicks other profile
                qp.OnClick(async () => {
                    var t = await API.User.GetProfiles();
                    var profiles = t.FlattenResult();

                    // A single option means the other profiles have not been added yet: that
                    // option is selected and used as the heading, then the fetched profiles are
                    // added.
                    if (qp.Options.Length == 1)
                    {
                        if (qp.Options.Length == 1)
                        {
                            var defaultUserProfileOption = qp.Options.First();
                            defaultUserProfileOption.Selected = true;
                            qp.Heading = defaultUserProfileOption.Name;
                        }

                        foreach (var profile in profiles.Where(p => p.ProfileName.IndexOf(':') == -1))
                            App.AddUserProfileOption(qp, profile);
                    }
                });

                // No image is built, so callers receive null for the image part.
                return (qp, null);
            }
        }
    }
}
