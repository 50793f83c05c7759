/*
 * Builds the connected-apps grid used on the preferences pages and starts new connections from its
 * tiles. CreateAppsList lays out sections for already connected tasks, per-user recommendations, a
 * fixed popular set, all other integrations and upcoming ones, and wires an optional search box
 * that filters them. The grid is rebuilt from SpacesView.Spaces, immediately on the first
 * notification and debounced by one second afterwards, and it stops observing once the grid is
 * removed from the DOM. Clicking a tile, or passing a type to trigger, goes through
 * TriggerConnectForTaskOfType, which picks a modal, a simple connect, a settings dialog or an
 * OAuth redirect for that type after a license check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UID;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using Tesserae;
using TNT;
using Mosaik.Views;
using static TNT.T;
using static Mosaik.Components.HomeView;
using static Mosaik.Components.UserDataConnectorTaskComponent;
using static Mosaik.Components.UserDataConnectorTaskHelper;

namespace Mosaik.Components
{
    /// <summary>
    /// Static helpers only. The two static fields below are shared by every list that
    /// CreateAppsList builds, so a new list overwrites what an earlier one stored.
    /// </summary>
    public class ConnectedApps
    {
        /// <summary>
        /// Handle of the last timer scheduled by a MyFunction closure. Every list writes to this
        /// one field, so clearTimeout cancels whichever list's render was scheduled most recently.
        /// </summary>
        private static double debounceSpacesChange = 0;

        /// <summary>
        /// Maps each type recommended for the user to its sort rank. It is rebuilt or set to null
        /// on each desktop call to CreateAppsList and read by IsPopularForUser; outside the desktop
        /// app it keeps whatever an earlier call left.
        /// </summary>
        private static Dictionary<ScheduledTaskType, int> RecommendedTypesForUser;


        /// <summary>
        /// A type is blocked when it is in the desktop-only set and the app is not the desktop app,
        /// or when a non-empty AppsAllowList leaves it out. Example: with an allow list of
        /// [GoogleDrive], Dropbox is blocked and GoogleDrive is not; with a null or empty list only
        /// the desktop-only set is ever blocked. Passing showAsAllowedAppsList skips the allow-list
        /// check, so an admin editing that list still sees every type they could allow.
        /// </summary>
        public static bool IsBlocked(ScheduledTaskType type, bool showAsAllowedAppsList = false)
        {
            // These types are blocked outside the desktop app whatever showAsAllowedAppsList says,
            // because that flag is only read further down.
            if (!App.IsDesktopApp)
            {
                switch (type)
                {
                    case ScheduledTaskType.ObsidianDataTask:
                    case ScheduledTaskType.IMessages:
                    case ScheduledTaskType.EmailArchive:
                    case ScheduledTaskType.Safari:
                    case ScheduledTaskType.Chrome:
                    case ScheduledTaskType.CursorAi:
                    case ScheduledTaskType.Wallpaper:
                        return true;
                }
            }

            // The `is { } list` pattern covers a null allow list, and Any() covers an empty one.
            // In both cases the result is false.
            return showAsAllowedAppsList
                ? false
                : App.InterfaceSettings.AppsAllowList is { } list && list.Any() &&
                  !list.Contains(type);
        }

        /// <summary>
        /// The apps list as the preferences pages ask for it: only the apps that can still be added
        /// (onlyAvailableToCreate) or only the connected ones (onlyQuickAccess); limitTypeTo starts the
        /// connection of that type; the hide flags drop the upcoming, folder and archive sections.
        /// </summary>
        public static Task<IComponent> CreateAppsList(UID128 selectedDataSourceUID, bool onlyAvailableToCreate = false, bool hideUpgradeMessageForAdmins = false,
            bool onlyConnectable = false, ScheduledTaskType? limitTypeTo = null, SearchBox searchBox = null, bool sortOnlyInstalled = false,
            bool skipPrivacyPanel = false, bool embedded = false, bool hideSections = false, bool onlyQuickAccess = false,
            bool hideUnconfiguratedApps = false, bool hideInstallSections = false)
        {
            // Maps the older flags onto the second overload. hideSections and hideInstallSections
            // both turn off the upcoming, folder and email-archive sections. onlyQuickAccess also
            // hides the available apps and the upcoming section. onlyAvailableToCreate hides the
            // connected ones. Example: onlyQuickAccess=true with everything else at default gives
            // showUpcoming=false, showFolder=true, showAlreadyConnected=true, showAvailable=false.
            // No other parameter of this overload is passed on.
            var showSections = !hideSections && !hideInstallSections;
            return CreateAppsList(selectedDataSourceUID, showPrivacyMessage: !skipPrivacyPanel,
                showUpcoming: showSections && !onlyQuickAccess, showFolder: showSections, showEmailArchive: showSections,
                triggerConnect: limitTypeTo, searchBox: searchBox,
                showAlreadyConnected: !onlyAvailableToCreate, showAvailable: !onlyQuickAccess);
        }

        /// <summary>
        /// Returns the outer scroll stack as soon as the setup is done. The grid inside stays empty
        /// until the grid is mounted and SpacesView.Spaces sends its first value to MyFunction,
        /// which calls renderGrid. renderGrid, addIfNeeded and showToUserTask are local functions.
        /// They share the five section lists, the separators and the parameters captured here, and
        /// they can change selectedDataSourceUID and triggerConnect so that a one-shot action does
        /// not repeat on later renders.
        /// </summary>
        public static async Task<IComponent> CreateAppsList(UID128 selectedDataSourceUID, bool showPrivacyMessage,
            bool showUpcoming = true, bool showFolder = true, bool showEmailArchive = true,
            ScheduledTaskType? triggerConnect = null, SearchBox searchBox = null, bool showConnectedHeader = false,
            bool showAlreadyConnected = true, bool showAvailable = true, bool showConnectAppsIfNoneConnected = false,
            bool showAsAllowedAppsList = false)
        {
            // Outside the desktop app, a non-empty allow list hides the upcoming section, even if
            // the caller asked to show it.
            if (!App.IsDesktopApp && App.InterfaceSettings.AppsAllowList is { } allowList && allowList.Any())
            {
                showUpcoming = false;
            }

            // The allow-list editor is shown only to admins. Other users get an empty component,
            // and no subscription or search handler is set up.
            if (showAsAllowedAppsList && !CurrentUser.IsAdmin)
            {
                return UI.Empty();
            }

            // A three-column grid. The separators and the privacy header are set to span from
            // column 1 to -1, so they fill a whole row.
            var appGrid = UI.Grid(1.fr(), 1.fr(), 1.fr()).WS().Class("connect-apps-grid");
            var outerStack = UI.VStack().Children(appGrid).ScrollY().S();
            // One list per section. renderGrid fills them, and the search handler walks them to
            // show or collapse tiles. They are cleared on every render, so the search only ever
            // sees the current components.
            var installedList = new List<ISearchableTask>();
            var recommendedList = new List<ISearchableTask>();
            var recommendedForUserList = new List<ISearchableTask>();
            var allList = new List<ISearchableTask>();
            var futureList = new List<ISearchableTask>();

            // The separators are created once per list and reused on every render. Each renderGrid
            // call adds them back into the cleared grid, so any Show, Collapse or PT value set by
            // the search handler stays on them.
            var recommendedSeparator = UI.HorizontalSeparator(UI.TextBlock(t("Popular")).SemiBold().Secondary())
                .WS().PB(8).Left();
            var installedHeader = UI.HorizontalSeparator(UI.TextBlock(t("Already connected")).SemiBold().Secondary())
                .WS().PB(8).Left().Collapse();

            // Stays null unless the desktop app returns at least three recommended types. The code
            // below checks for null to decide whether the "Recommended for you" section exists.
            IComponent recommendedForUserSeparator = null;

            var allSeparator = UI.HorizontalSeparator(UI.TextBlock(t("All integrations")).SemiBold().Secondary())
                .WS().PT(48).PB(8).Left();
            var futureSeparator = UI.HorizontalSeparator(UI.TextBlock(t("Upcoming Integrations")).SemiBold().Secondary())
                .WS().PT(96).PB(8).Left();

            // Arguments 1 and -1 stretch each separator across all grid columns, so it sits on its
            // own row above its section's tiles.
            Grid.SetGridColumn(recommendedSeparator, 1, -1);
            Grid.SetGridColumn(installedHeader, 1, -1);
            Grid.SetGridColumn(allSeparator, 1, -1);
            Grid.SetGridColumn(futureSeparator, 1, -1);

            // Per-user recommendations exist only in the desktop app. The Setapp build uses the
            // fixed list from GetSetappRecommended instead of asking API.Desktop.
            if (App.IsDesktopApp)
            {
                var recommended = App.IsSetapp
                    ? GetSetappRecommended().ToArray()
                    : await API.Desktop.GetRecommendedApps();
                // Blocked types are removed before the count is taken, so at most six
                // recommendations are kept, and blocked ones never use up a slot.
                recommended = recommended.Where(t => !IsBlocked(t, showAsAllowedAppsList)).Take(6).ToArray();

                // The section is shown only when three or more recommendations are left. With two
                // or fewer, RecommendedTypesForUser is set to null and IsPopularForUser reports
                // nothing as recommended.
                if (recommended.Length > 2)
                {
                    recommendedForUserSeparator = UI.HorizontalSeparator(
                            UI.TextBlock(t("Recommended for you")).SemiBold().Secondary())
                        .WS().PB(8).Left();
                    Grid.SetGridColumn(recommendedForUserSeparator, 1, -1);

                    // A new dictionary is built on each call, so the ranks always match the list
                    // just fetched.
                    RecommendedTypesForUser = new Dictionary<ScheduledTaskType, int>();
                    for (var i = 0; i < recommended.Length; i++)
                    {
                        var t = recommended[i];
                        // Simple-connect types are pushed after all the others but keep their
                        // relative order. Example with four types [A simple, B, C simple, D]:
                        // A=4+0=4, B=1, C=4+2=6, D=3, so OrderBy ranks them B, D, A, C. Indexing
                        // the dictionary by key means a type that appears twice keeps its later
                        // rank.
                        RecommendedTypesForUser[t] = t.IsSimpleConnect() ? recommended.Length + i : i;
                    }
                }
                else
                {
                    // Clears ranks left over from an earlier list, so IsPopularForUser returns
                    // false for every type.
                    RecommendedTypesForUser = null;
                }
            }


            // The handler is attached once per list and closes over the section lists. Because
            // renderGrid clears and refills those same list objects, searching keeps working after
            // a re-render.
            if (searchBox is not null)
            {
                // Runs on each keystroke. The term is matched as a lower-cased substring of each
                // task's DisplayName, for example "drive" matches a tile whose name contains
                // "Drive".
                searchBox.SearchAsYouType().OnSearch((_, term) =>
                {
                    // if nothing is being searched show
                    if (string.IsNullOrWhiteSpace(term))
                    {
                        // An empty or whitespace term shows every tile again. The "Recommended for
                        // you" separator comes back only if that section has entries, because it
                        // stays collapsed when the section is empty.
                        foreach (var task in installedList)
                        {
                            task.Show();
                        }

                        foreach (var task in recommendedList)
                        {
                            task.Show();
                        }

                        foreach (var task in recommendedForUserList)
                        {
                            task.Show();
                        }

                        foreach (var task in allList)
                        {
                            task.Show();
                        }

                        foreach (var task in futureList)
                        {
                            task.Show();
                        }

                        // recommendedForUserSeparator may be null when fewer than three
                        // recommendations were found, so the null-conditional call is needed.
                        if (recommendedForUserList.Count > 0)
                        {
                            recommendedForUserSeparator?.Show();
                        }

                        allSeparator.Show();
                        futureSeparator.Show();
                    }
                    else
                    {
                        // Both the term and each DisplayName are lower-cased, so the match ignores
                        // case.
                        term = term.ToLower();

                        var showInstalledHeader = false;
                        var showrecommendedSeparator = false;
                        var showrecommendedForUserSeparator = false;
                        var showAvailableAll = false;
                        var showFutureAll = false;

                        // Each section's loop shows the matching tiles, collapses the rest and
                        // records whether anything matched. That flag then decides whether the
                        // section's separator is shown.
                        foreach (var task in installedList)
                        {
                            if (task.DisplayName.ToLower().Contains(term))
                            {
                                showInstalledHeader = true;
                                task.Show();
                            }
                            else
                            {
                                task.Collapse();
                            }
                        }

                        foreach (var task in recommendedList)
                        {
                            if (task.DisplayName.ToLower().Contains(term))
                            {
                                showrecommendedSeparator = true;
                                task.Show();
                            }
                            else
                            {
                                task.Collapse();
                            }
                        }

                        foreach (var task in recommendedForUserList)
                        {
                            if (task.DisplayName.ToLower().Contains(term))
                            {
                                showrecommendedForUserSeparator = true;
                                task.Show();
                            }
                            else
                            {
                                task.Collapse();
                            }
                        }

                        foreach (var task in allList)
                        {
                            if (task.DisplayName.ToLower().Contains(term))
                            {
                                showAvailableAll = true;
                                task.Show();
                            }
                            else
                            {
                                task.Collapse();
                            }
                        }

                        foreach (var task in futureList)
                        {
                            if (task.DisplayName.ToLower().Contains(term))
                            {
                                showFutureAll = true;
                                task.Show();
                            }
                            else
                            {
                                task.Collapse();
                            }
                        }

                        // When connected tiles match, the first recommendation separator below
                        // them gets PT(48). That is recommendedForUserSeparator if it exists,
                        // otherwise recommendedSeparator.
                        if (showInstalledHeader)
                        {
                            installedHeader.Show();
                            if (recommendedForUserSeparator != null)
                                recommendedForUserSeparator.PT(48);
                            else
                                recommendedSeparator.PT(48);
                        }
                        else
                        {
                            // With no connected match and no per-user section,
                            // recommendedSeparator gets PT(0) because it is now the topmost
                            // visible separator.
                            installedHeader.Collapse();
                            if (recommendedForUserSeparator != null)
                                recommendedForUserSeparator.PT(48);
                            else
                                recommendedSeparator.PT(0);
                        }

                        // The popular separator follows only the popular tiles that match. In
                        // renderGrid, by contrast, it is shown whenever any placeholder is
                        // popular.
                        if (showrecommendedSeparator)
                        {
                            recommendedSeparator.Show();
                        }
                        else
                        {
                            recommendedSeparator.Collapse();
                        }

                        if (showrecommendedForUserSeparator)
                        {
                            recommendedForUserSeparator?.Show();
                        }
                        else
                        {
                            recommendedForUserSeparator?.Collapse();
                        }

                        if (showAvailableAll)
                        {
                            allSeparator.Show();
                        }
                        else
                        {
                            allSeparator.Collapse();
                        }

                        if (showFutureAll)
                        {
                            futureSeparator.Show();
                        }
                        else
                        {
                            futureSeparator.Collapse();
                        }
                    }
                });
            }

            // Set to true at the end of renderGrid. MyFunction reads it to decide between
            // rendering at once and debouncing.
            var renderedOnce = false;

            // Declared before it is assigned so the same delegate instance can be passed to both
            // Observe and StopObserving. Unsubscribing would need that same instance.
            ObservableEvent.ValueChanged<IReadOnlyDictionary<UID128, ISpaceMetadata>> MyFunction;
            // This would just debounce by 1 second (which lets us do simple group updates when datasources are added/removed with
            // a single render instead of many individuals. If this was the only use case there would be a better way to do this
            MyFunction = spacesDict =>
            {
                // A notification that arrives while the grid is unmounted or being removed is
                // dropped, so nothing is added to a detached grid.
                if (appGrid.IsUnmountedOrRemoving()) return;
                // The first notification renders at once, so the list appears without waiting for
                // the one-second delay.
                if (!renderedOnce)
                {
                    renderGrid(spacesDict);
                    return;
                }

                // Cancels any render still pending, so a quick burst of changes ends in one render
                // using the last dictionary received.
                H5.Core.dom.window.clearTimeout(debounceSpacesChange);

                // setTimeout's return value is kept in the shared static field so the next change
                // can cancel it.
                debounceSpacesChange = H5.Core.dom.window.setTimeout(a => { renderGrid(spacesDict); }, 1000);
            };

            // The subscription starts only once the grid's element is in the DOM, and it is
            // removed when that element is taken out. Nothing is subscribed for a list that is
            // never mounted.
            DomObserver.WhenMounted(appGrid.Render(),
                () =>
                {
                    // Subscribe to changes if creating
                    SpacesView.Spaces.Observe(MyFunction);

                    // Registered inside the mount callback, so removal is watched only for an
                    // element that has been mounted.
                    DomObserver.WhenRemoved(appGrid.Render(),
                        // Clean up if the element is removed permanently
                        () => SpacesView.Spaces.StopObserving(MyFunction)
                    );
                }
            );

            // Rebuilds the whole grid from the current spaces. The order is: privacy header, the
            // connected header and connected tiles (email archive, RSS, then other data tasks),
            // then either the connect-apps message or the available sections, which are
            // recommended for you, popular, all integrations and upcoming. Tile order inside the
            // grid follows this add order.
            void renderGrid(IReadOnlyDictionary<UID128, ISpaceMetadata> spacesDict)
            {
                // Only the values are used. The keys of spacesDict are never read here.
                var spaces = spacesDict.Values;

                // Clearing the grid and all five lists together keeps the search handler's lists
                // in step with the tiles actually shown.
                appGrid.Clear();
                installedList.Clear();
                recommendedList.Clear();
                recommendedForUserList.Clear();
                allList.Clear();
                futureList.Clear();
                // Called with the grid again at the start of each render. Later in this function,
                // when no connection was rendered and showConnectAppsIfNoneConnected is set,
                // Children is called with the connect-apps message instead.
                outerStack.Children(appGrid);

                // The privacy header appears only in the desktop app, spans the full width and
                // opens ShowPrivacyModal from its info button.
                if (showPrivacyMessage && App.IsDesktopApp)
                {
                    var privacyHeader = UI.HStack().WS().PL(4).PB(24).AlignItemsCenter().Children(
                            UI.TextBlock(t(
                                    "Supercharge your productivity and connect the apps you use every day."))
                                .PL(12).SemiBold(),
                            UI.Empty().Grow(1),
                            UI.Button("").SetIcon(UIcons.Circle_Info, "", TextSize.Small, UIconsWeight.Regular,
                                    false)
                                .NoBorder().OnClick(() => ShowPrivacyModal())
                        );
                    // Spans all three columns so the header sits on its own row above every tile.
                    Grid.SetGridColumn(privacyHeader, 1, -1);

                    appGrid.Add(privacyHeader);
                }

                // hasFolder is never set to true here. hasEmailArchive becomes true only when a
                // connected email archive was rendered, and it then keeps showToUserTask from
                // adding the archive tile a second time.
                var hasFolder = false;
                var hasEmailArchive = false;
                // Collects simple-connect types that already have a connected task. showToUserTask
                // then leaves them out of every available section.
                var connectedSimple = new HashSet<ScheduledTaskType>();

                // The header appears only when the caller asks for it and at least one connected
                // data task exists. Email-archive spaces alone do not count.
                if (showConnectedHeader && spaces.OfType<UserDataConnectorTask>().Any())
                {
                    appGrid.Add(installedHeader);
                }

                var renderedEverConnected = false;

                // Any email-archive space yields a single pair of connected tiles, the plain one
                // and the "*.mbox" variant, however many archive spaces there are.
                if (showEmailArchive && spaces.Any(s => s is EmailArchiveSpaceMetadata) && showAlreadyConnected)
                {
                    renderedEverConnected = true;
                    addIfNeeded(new UserDataConnectorTaskComponent(ScheduledTaskType.EmailArchive), installedList);

                    // A second component of the same type, with a different name and icon, so the
                    // archive shows as two tiles.
                    addIfNeeded(
                        new UserDataConnectorTaskComponent(ScheduledTaskType.EmailArchive)
                            .AlternativeName("Email Archive (*.mbox)", "./assets/img/icons/email.svg"),
                        installedList);
                    hasEmailArchive = true;
                }

                // All RSS tasks are shown as one connected tile of that type. The loop below skips
                // them, so each RSS space does not get its own tile.
                if (showAlreadyConnected)
                {
                    if (spaces.Any(s => s is UserDataConnectorTask
                        {
                            TaskTypeName: nameof(ScheduledTaskType.RssTask)
                        }))
                    {
                        renderedEverConnected = true;
                        addIfNeeded(new UserDataConnectorTaskComponent(ScheduledTaskType.RssTask), installedList);
                    }
                }

                // One connected tile for each data-connector task other than RSS, in the order the
                // spaces dictionary gives them.
                foreach (var dataConnectorTask in spaces.OfType<UserDataConnectorTask>().Where(dataConnectorTask =>
                             dataConnectorTask.TaskTypeName != nameof(ScheduledTaskType.RssTask)))
                {
                    if (dataConnectorTask.TaskTypeName == nameof(ScheduledTaskType.ChatGPTTask) ||
                        dataConnectorTask.TaskTypeName == nameof(ScheduledTaskType.LlamaTask) ||
                        dataConnectorTask.TaskTypeName == nameof(ScheduledTaskType.LlamaServerTask))
                        continue; // these tasks are not user visible yet and shouldn't be in the available app space or user id list

                    // Spaces whose TaskTypeName is not a user data task are skipped entirely. They
                    // get no tile and are not added to connectedSimple.
                    if (UserDataConnectorTaskComponent.IsUserDataTask(dataConnectorTask.TaskTypeName))
                    {
                        var taskComponent = new UserDataConnectorTaskComponent(dataConnectorTask);

                        // With showAlreadyConnected off, the component is still built so that its
                        // type can be recorded in connectedSimple below.
                        if (showAlreadyConnected)
                        {
                            renderedEverConnected = true;
                            addIfNeeded(taskComponent, installedList);

                            // The task the caller passed in is started once. This happens on
                            // whichever render first contains it, which may be a later one if the
                            // task was just created.
                            if (selectedDataSourceUID != null && selectedDataSourceUID == dataConnectorTask.TaskUID)
                            {
                                // Setting the captured parameter to null makes sure the next
                                // debounced render does not fire confetti or trigger the task
                                // again.
                                selectedDataSourceUID = null;
                                Confetti.FireAt(taskComponent);
                                DataTaskStatus.AddStartedScheduledTaskFromFrontendClick(dataConnectorTask.TaskUID);

                                // If TriggerTask throws, the task's status is set to error before
                                // the exception is passed on. The rethrow leaves the rest of this
                                // render undone.
                                try
                                {
                                    UserDataConnectorTaskHelper.TriggerTask(dataConnectorTask);
                                }
                                catch (Exception)
                                {
                                    DataTaskStatus.DataTaskStatusError(dataConnectorTask.TaskUID);
                                    throw;
                                }
                            }
                        }

                        // Recorded even when connected tiles are hidden, so a simple-connect type
                        // that is already connected never appears as available.
                        if (taskComponent.TaskType.IsSimpleConnect())
                        {
                            connectedSimple.Add(taskComponent.TaskType);
                        }
                    }
                }

                // Replaces the available sections with a call-to-action when nothing connected was
                // rendered. That covers both the case with no connections and the case where
                // showAlreadyConnected is off.
                if (showConnectAppsIfNoneConnected && renderedEverConnected == false)
                {
                    outerStack.Children(
                        UI.VStack().Children(
                            CreateConnectAppsMessage(
                                Mosaik.UI.ConnectApps(true),
                                UI.Empty(),
                                t("Connect your apps or folders to get started."),
                                "OneDrive", "Google Drive", "Dropbox", "Slack", "Teams", "Jira", "Confluence",
                                "Salesforce", "pCloud", "Evernote", "HubSpot", "Gmail", "Outlook", "Email")
                        ).S()
                    );
                    // Turning off showAvailable here skips every available section below for this
                    // render only. The parameter is not reset, so it stays off for all later
                    // renders of this list.
                    showAvailable = false;
                }

                // Three sections are built from PlaceholderTasks: recommended for you, popular and
                // all integrations. Each type appears in at most one of them, because
                // sendToAllList and IsPopular keep them apart. Future placeholders follow.
                if (showAvailable)
                {
                    // Find user connected apps to show "Connect again" only on some tasks.
                    HashSet<string> alreadyCreatedAppTypeNames = spaces
                        .Where(s => s is UserDataConnectorTask)
                        .OfType<UserDataConnectorTask>().Select(t => t.TaskTypeName).ToHashSet();

                    // Returns new components on every call, so tiles are never shared between
                    // renders.
                    var placeholders = PlaceholderTasks();

                    // Blocked types never reach any available section. This uses the same
                    // allow-list rule that filtered the recommendations.
                    placeholders = placeholders.Where(t => !IsBlocked(t.TaskType, showAsAllowedAppsList)).ToArray();

                    // Types already placed under "Recommended for you". The popular and
                    // all-integrations loops skip these so no type is shown twice.
                    var sendToAllList = new HashSet<ScheduledTaskType>();


                    // This section exists only when at least three recommendations were found. Its
                    // separator is added collapsed and shown once a tile has been added to it.
                    if (recommendedForUserSeparator != null)
                    {
                        // If we have no installed tasks, remove the top padding to avoid a jumpy layout on show.
                        if (!showPrivacyMessage && installedList.Count == 0)
                        {
                            recommendedForUserSeparator.PT(0);
                        }

                        // Added before its tiles so it sits above them in the grid. Being
                        // collapsed means an empty section leaves no heading behind.
                        appGrid.Add(recommendedForUserSeparator);


                        recommendedForUserSeparator.Collapse();

                        // Keeps the placeholders ranked in RecommendedTypesForUser and sorts them
                        // by rank, so non-simple-connect types come first. Only placeholder types
                        // can appear here, so a recommended type not in PlaceholderTasks is
                        // dropped.
                        foreach (var task in placeholders.Select(t => IsPopularForUser(t)).Where(t => t.Item1)
                                     .OrderBy(t => t.Item2).Select(t => t.Item3))
                        {
                            // A type the user has already connected is left out of the
                            // recommendations, whether or not it is simple-connect.
                            if (alreadyCreatedAppTypeNames.Contains(task.TaskType.ToString()))
                            {
                                continue;
                            }

                            showToUserTask(task, recommendedForUserList, hasFolder, hasEmailArchive, connectedSimple);

                            // Added even if showToUserTask declined to add the tile, so the type
                            // is still kept out of the popular and all sections.
                            sendToAllList.Add(task.TaskType);
                        }


                        // Shown only when at least one tile was added. If every recommendation was
                        // filtered out, the heading stays collapsed.
                        if (recommendedForUserList.Count > 0)
                        {
                            recommendedForUserSeparator.Show();
                        }
                        else
                        {
                            recommendedForUserSeparator.Collapse();
                        }
                    }

                    // Added collapsed and shown inside the loop. It therefore appears as soon as
                    // any placeholder is popular, even if every popular tile is then skipped.
                    appGrid.Add(recommendedSeparator);
                    recommendedSeparator.Collapse();
                    foreach (var task in placeholders.Where(t => IsPopular(t)))
                    {
                        recommendedSeparator.Show();

                        // Types already shown under "Recommended for you" are skipped here.
                        if (sendToAllList.Contains(task.TaskType))
                        {
                            continue;
                        }

                        // LocalDevice is popular but never gets a tile in this section.
                        // TriggerConnectForTaskOfType returns at once for that type as well.
                        if (task.TaskType == ScheduledTaskType.LocalDevice)
                        {
                            continue;
                        }

                        // An already connected type that needs settings or OAuth is shown again
                        // marked IsConnectAgain, so a second instance can be added. A
                        // simple-connect one is skipped.
                        if (alreadyCreatedAppTypeNames.Contains(task.TaskType.ToString()))
                        {
                            if (task.TaskType.IsSimpleConnect() == false)
                            {
                                task.IsConnectAgain = true;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        showToUserTask(task, recommendedList, hasFolder, hasEmailArchive, connectedSimple);
                    }


                    // Everything not in the popular set goes here, in PlaceholderTasks order.
                    appGrid.Add(allSeparator);
                    foreach (var task in placeholders.Where(t => !IsPopular(t)))
                    {
                        if (sendToAllList.Contains(task.TaskType))
                        {
                            continue;
                        }

                        switch (task.TaskType)
                        {
                            case ScheduledTaskType.Jira:
                            case ScheduledTaskType.Confluence:
                            case ScheduledTaskType.GitHub:
                            case ScheduledTaskType.Microsoft365:
                            case ScheduledTaskType.Coda:
                            case ScheduledTaskType.PCloudDrive:
                            case ScheduledTaskType.Salesforce:
                            case ScheduledTaskType.HubSpot:
                            case ScheduledTaskType.BoxDrive:
                            case ScheduledTaskType.GoogleSuite:
                            case ScheduledTaskType.Outlook:
                                continue;
                        }

                        // Unlike the popular section, an already connected type here is always
                        // offered again, whether or not it is simple-connect.
                        if (alreadyCreatedAppTypeNames.Contains(task.TaskType.ToString()))
                            task.IsConnectAgain = true;

                        showToUserTask(task, allList, hasFolder, hasEmailArchive, connectedSimple);
                    }

                    // Built once per render. Entries marked ShowOnNormalList join the
                    // all-integrations list, and the rest form the upcoming section.
                    var futureTasks = FuturePlaceholderTasks();
                    // These go through addIfNeeded directly, so the IsBlocked, folder, archive and
                    // connected-type checks in showToUserTask do not apply to them.
                    foreach (var task in futureTasks.Where(p => p.ShowOnNormalList))
                    {
                        addIfNeeded(task, allList);
                    }

                    // When showUpcoming is false, neither the separator nor the remaining future
                    // tiles are added, so searching has nothing there to show.
                    if (showUpcoming)
                    {
                        appGrid.Add(futureSeparator);
                        // Sorted by DisplayName so the upcoming tiles appear in alphabetical order
                        // whatever order FuturePlaceholderTasks uses.
                        foreach (var pTask in futureTasks.Where(p => !p.ShowOnNormalList).OrderBy(t => t.DisplayName))
                        {
                            addIfNeeded(pTask, futureList);
                        }
                    }
                }

                // From now on MyFunction debounces each change instead of rendering at once.
                renderedOnce = true;
            }

            // Returned before the first render. Callers get a container whose content fills in
            // after the grid is mounted.
            return outerStack;

            // Adds every task it is given, with no check for duplicates. In allow-list mode the
            // tile is first switched to a toggle, so every section shows toggles instead of
            // connect actions.
            void addIfNeeded(ISearchableTask task, List<ISearchableTask> list)
            {
                // ChangeToAllowableAppToggle runs before the tile is added to the grid and to the
                // search list.
                if (showAsAllowedAppsList)
                {
                    task.ChangeToAllowableAppToggle();
                }

                appGrid.Add(task);
                list.Add(task);
            }

            // The parameters hasFolder and hasEmailArchive are copies of renderGrid's locals taken
            // at the time of the call. Changes made later in renderGrid are not seen by a call
            // that has already started.
            void showToUserTask(UserDataConnectorTaskComponent task, List<ISearchableTask> list, bool hasFolder,
                bool hasEmailArchive, HashSet<ScheduledTaskType> connectedSimple)
            {
                // The requested connect runs the first time its type reaches this point. That
                // happens before the visibility checks, so it fires even if the tile itself is
                // then hidden. Setting triggerConnect to null keeps later renders from starting
                // the connect again.
                if (triggerConnect == task.TaskType)
                {
                    triggerConnect = null; // only run once.
                    TriggerConnectForTaskOfType(task);
                }

                // A Folder tile is dropped when showFolder is false. hasFolder never becomes true
                // in renderGrid, so showFolder is the only thing that hides it.
                if ((hasFolder || showFolder == false) && task.TaskType == ScheduledTaskType.Folder) return;
                if ((hasEmailArchive || showEmailArchive == false) && task.TaskType == ScheduledTaskType.EmailArchive)
                    return;

                // If we have connected an app of this type we only show it does "connected app" not in the visible app list.
                if (connectedSimple.Contains(task.TaskType)) return;

                addIfNeeded(task, list);

                // An available EmailArchive tile is always followed by its "*.mbox" variant in the
                // same section, as in the connected section.
                if (task.TaskType == ScheduledTaskType.EmailArchive)
                {
                    addIfNeeded(
                        new UserDataConnectorTaskComponent(ScheduledTaskType.EmailArchive)
                            .AlternativeName("Email Archive (*.mbox)", "./assets/img/icons/email.svg"),
                        list);
                }
            }
        }

        /// <summary>
        /// A fixed recommendation list for the Setapp build, yielded in this order. CreateAppsList
        /// removes blocked types and keeps the first six that remain, then ranks them.
        /// </summary>
        private static IEnumerable<ScheduledTaskType> GetSetappRecommended()
        {
            yield return ScheduledTaskType.SlackDataTask;
            yield return ScheduledTaskType.TeamsDataTask;
            yield return ScheduledTaskType.ObsidianDataTask;
            yield return ScheduledTaskType.OneDriveDataConnector;
            yield return ScheduledTaskType.Dropbox;
            yield return ScheduledTaskType.IMessages;
            yield return ScheduledTaskType.GoogleDrive;
            yield return ScheduledTaskType.Safari;
            yield return ScheduledTaskType.EmailArchive;
            yield return ScheduledTaskType.LinearDataTask;
            yield return ScheduledTaskType.EvernoteDataTask;
        }

        /// <summary>
        /// Picks one connect path by type, checking in this order: Folder and Outlook open their
        /// modals; EmailArchive opens the archive flow; LocalDevice does nothing; simple-connect
        /// types connect directly; types with settings open the create modal; every other type
        /// redirects to OAuth. The asynchronous paths first ask CanConnectMore, and when it returns
        /// false they show a toast in the Setapp build or the upgrade modal otherwise.
        /// </summary>
        internal static void TriggerConnectForTaskOfType(UserDataConnectorTaskComponent task)
        {
            // Folder and Outlook open their modals right away, with no license check.
            if (task.TaskType == ScheduledTaskType.Folder)
            {
                new SyncFolderModal().Show();
            }
            else if (task.TaskType == ScheduledTaskType.Outlook)
            {
                new ConfigureOutlookDesktop().Show();
            }
            else if (task.TaskType == ScheduledTaskType.EmailArchive)
            {
                // Runs in the background via FireAndForget, so callers return at once. Any failure
                // inside is not passed back to them.
                Task.Run(async () =>
                {
                    // In this branch the click is tracked before the license check, so it is
                    // counted even when the limit stops the connection.
                    Analytics.Track(Analytics.EventType.ConnectAppClicked, new { type = task.TaskType.ToString() });

                    // The third argument is true only for EmailArchive, so only this branch asks
                    // about the archive case.
                    var canConnectAgain = await API.DataSources.CanConnectMore(false, false,
                        task.TaskType == ScheduledTaskType.EmailArchive);

                    if (canConnectAgain == false)
                    {
                        Analytics.Track(Analytics.EventType.UpgradeModalOpenReached, new { type = task.TaskType.ToString() });

                        if (App.IsSetapp)
                        {
                            UI.Toast().Information(t("License limit reached."));
                        }
                        else
                        {
                            await UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.SourceLimit);
                        }

                        return;
                    }

                    // Under Electron, the archive modal is shown first and then the mbox file
                    // selector is opened. Outside Electron the user is sent to the desktop
                    // download instead.
                    if (ElectronBridge.IsRunningOnElectron())
                    {
                        new ConfigOutlookPSTArchivesModal().Show();

                        await API.Desktop.OpenFileSelector(FileSelectorType.openMboxFile);
                    }
                    else
                    {
                        TriggerDesktopAppDownload();
                    }
                }).FireAndForget();
            }
            else if (task.TaskType == ScheduledTaskType.LocalDevice)
            {
                return; // this is handled by a modal right before this point
            }
            else if (task.TaskType.IsSimpleConnect())
            {
                // Connects without any dialog. The click is tracked only after the license check
                // has passed.
                Task.Run(async () =>
                {
                    var canConnectOther = await API.DataSources.CanConnectMore(false, false,
                        task.TaskType == ScheduledTaskType.EmailArchive);

                    if (canConnectOther == false)
                    {
                        Analytics.Track(Analytics.EventType.UpgradeModalOpenReached, new { type = task.TaskType.ToString() });

                        if (App.IsSetapp)
                        {
                            UI.Toast().Information(t("License limit reached!"));
                        }
                        else
                        {
                            await UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.SourceLimit);
                        }

                        return;
                    }

                    Analytics.Track(Analytics.EventType.ConnectAppClicked, new { type = task.TaskType.ToString() });
                    // A null uid ends the flow quietly. No analytics event is sent and no run
                    // starts.
                    var uid = await API.DataSources.SimpleConnect(task.TaskType);

                    if (uid != null)
                    {
                        Analytics.Track(Analytics.EventType.ConnectAppSimpleConnectTriggered, new { type = task.TaskType.ToString() });

                        // Connection tracking through API.Desktop happens only in the desktop app
                        // and not in the Setapp build. It is fire-and-forget, so the immediate run
                        // does not wait for it.
                        if (App.IsDesktopApp && App.IsSetapp == false)
                        {
                            API.Desktop.TrackAppConnected(task.TaskType).FireAndForget();
                        }

                        await API.DataSources.RunImmediately(uid);
                    }
                }).FireAndForget();
            }
            else if (TaskHasSettings(task.TaskType))
            {
                // Types with settings get the same license check, then the create modal for a new
                // component of that type.
                Task.Run(async () =>
                {
                    var canConnectOther = await API.DataSources.CanConnectMore(false, false,
                        task.TaskType == ScheduledTaskType.EmailArchive);

                    if (canConnectOther == false)
                    {
                        Analytics.Track(Analytics.EventType.UpgradeModalOpenReached, new { type = task.TaskType.ToString() });

                        if (App.IsSetapp)
                        {
                            UI.Toast().Information(t("Licencse limit reached!"));
                        }
                        else
                        {
                            await UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.SourceLimit);
                        }

                        return;
                    }

                    // A new component is built here only to get its Task for the modal. The
                    // clicked component is not passed on.
                    AppCreateModal.ShowAppSpaceCreateModal(new UserDataConnectorTaskComponent(task.TaskType)
                        .Task);
                }).FireAndForget();
            }
            else
            {
                // OAuth
                TriggerRedirectToToOAuth(task.TaskType).FireAndForget();
            }
        }

        /// <summary>
        /// Opens a dark, light-dismissable modal showing the privacy content, with a button that
        /// hides it.
        /// </summary>
        internal static void ShowPrivacyModal()
        {
            // Fixed at 700 by 400 with no header or footer. It can be closed by light dismiss or
            // by the button below.
            var md = UI.Modal()
                .LightDismiss().W(700).H(400).NoFooter().NoHeader().Dark();

            var content2 = UI.VStack()
                .S().AlignItemsCenter().JustifyContent(ItemJustify.Start).Children(
                    CreatePrivacyContent(),
                    UI.Button(t("Nice, got it 👍")).Class("btn-get-started").Primary().OnClick(() => md.Hide())
                );

            md.Content(content2).Show();
        }

        /// <summary>
        /// The same three image-and-message pairs in two layouts: rows stacked vertically when
        /// horizontal is false, or three side-by-side columns of 33 percent each otherwise.
        /// </summary>
        internal static Stack CreatePrivacyContent(bool horizontal = true)
        {
            var locallyImage = "./assets/img/icons/safe-locally.svg";
            var eyesOnlyImage = "./assets/img/icons/eyes-only.svg";
            var permisionImage = "./assets/img/icons/permissions.svg";

            var privacyMsgLocal = t("Everything is only stored on your computer");
            var privacyMsgYou = t("We never see any of your emails, files, images and data");
            var privacyMsgPerm = t("All permissions we ask are for you and you only");

            // Vertical layout: smaller 48-high images with non-wrapping text beside them.
            if (horizontal == false)
            {
                return UI.VStack()
                    .WS().Children(
                        UI.HStack().WS().PB(24).AlignItemsCenter().Children(
                            UI.Image(locallyImage).H(48).Contain(),
                            UI.TextBlock(privacyMsgLocal).Secondary().NoWrap().SemiBold().PL(16)
                        ),
                        UI.HStack().WS().PB(24).AlignItemsCenter().Children(
                            UI.Image(eyesOnlyImage).H(48).Contain(),
                            UI.TextBlock(privacyMsgYou).Secondary().NoWrap().SemiBold().PL(16)
                        ),
                        UI.HStack().WS().PB(24).AlignItemsCenter().Children(
                            UI.Image(permisionImage).H(48).Contain(),
                            UI.TextBlock(privacyMsgPerm).Secondary().NoWrap().SemiBold().PL(16)
                        )
                    );
            }

            // Horizontal layout: 64-high images above centered, wrapping text.
            return UI.HStack().WS().PT(38).PB(38).PR(16).PL(16).Children(
                UI.VStack().W(33.percent()).P(16).AlignItemsCenter().Children(
                    UI.Image(locallyImage).H(64).Contain(),
                    UI.TextBlock(privacyMsgLocal).Secondary().Medium().TextCenter().Wrap().SemiBold().PT(16)
                ),
                UI.VStack().W(33.percent()).P(16).AlignItemsCenter().Children(
                    UI.Image(eyesOnlyImage).H(64).Contain(),
                    UI.TextBlock(privacyMsgYou).Secondary().Medium().TextCenter().Wrap().SemiBold().PT(16)
                ),
                UI.VStack().W(33.percent()).P(16).AlignItemsCenter().Children(
                    UI.Image(permisionImage).H(64).Contain(),
                    UI.TextBlock(privacyMsgPerm).Secondary().Medium().TextCenter().Wrap().SemiBold().PT(16)
                )
            );
        }

        /// <summary>
        /// Both forms open a new UploadModal on click. compact picks a circle button with a
        /// tooltip, otherwise a card is used.
        /// </summary>
        private static IComponent UploadShortcut(bool compact)
        {
            if (compact)
            {
                return Mosaik.UI.CircleButton("./assets/img/icons/upload.svg", () => new UploadModal().Show())
                    .Tooltip(t("Upload files"));
            }

            var card = UI.Card(
                    UI.HStack().WS().H(70).AlignItemsCenter().Children(
                        Mosaik.UI.SquareImage("./assets/img/icons/upload.svg", 50.px(), 50.px(), false).AlignCenter(),
                        UI.TextBlock(t("Upload files")).AlignCenter().WS().PL(12).PR(12).Medium().SemiBold()
                            .TextLeft()
                    )
                ).NoAnimation().Compact()
                .OnClick(() => { new UploadModal().Show(); });

            return card.P(8);
        }


        /// <summary>
        /// In the desktop app the shortcut opens SyncFolderModal. Elsewhere it sends the user to
        /// the desktop download. compact picks a circle button instead of a card.
        /// </summary>
        private static IComponent DesktopSyncShortcut(bool compact)
        {
            if (compact)
            {
                if (App.IsDesktopApp)
                {
                    return Mosaik.UI.CircleButton("./assets/img/icons/synchronize.svg", () => new SyncFolderModal().Show())
                        .Tooltip(t("Sync Folders"));
                }

                return Mosaik.UI.CircleButton("./assets/img/icons/synchronize.svg", () => TriggerDesktopAppDownload())
                    .Tooltip(t("Desktop Sync"));
            }

            if (App.IsDesktopApp)
            {
                var card = UI.Card(
                        UI.HStack().WS().H(70).AlignItemsCenter().Children(
                            Mosaik.UI.SquareImage("./assets/img/icons/synchronize.svg", 50.px(), 50.px(), false).AlignCenter(),
                            UI.TextBlock(t("Sync Folders")).AlignCenter().WS().PL(12).PR(12).Medium().SemiBold()
                                .TextLeft()
                        )
                    ).NoAnimation().Compact()
                    .OnClick(() => { new SyncFolderModal().Show(); });

                return card.P(8);
            }

            {
                // Reached only outside the desktop app, because the desktop branch above has
                // already returned.
                var card = UI.Card(
                        UI.HStack().WS().H(70).AlignItemsCenter().Children(
                            Mosaik.UI.SquareImage("./assets/img/icons/synchronize.svg", 50.px(), 50.px(), false).AlignCenter(),
                            UI.TextBlock(t("Desktop Sync")).AlignCenter().WS().PL(12).PR(12).Medium().SemiBold()
                                .TextLeft()
                        )
                    ).NoAnimation().Compact()
                    .OnClick(() => TriggerDesktopAppDownload());

                return card.P(8);
            }
        }

        /// <summary>
        /// Opens the fixed download address through ElectronBridge.OpenNewWindow, passing true as
        /// the second argument.
        /// </summary>
        internal static void TriggerDesktopAppDownload()
        {
            ElectronBridge.OpenNewWindow("https://vendor.example/download", true);
        }

        /// <summary>
        /// Asks how to sync a task that has just been connected. The modal has no light dismiss and
        /// no close button, so it closes only through one of its two buttons: one starts
        /// TriggerTask for everything, the other opens the space editor.
        /// </summary>
        private static void AskIfUserWantsToConfigureNewTask(UserDataConnectorTask task)
        {
            var textBlock = UI.TextBlock(t($"You're now connected to {task.DisplayName}!")).SemiBold()
                .WS().PT(16).PB(16).TextCenter();

            Confetti.FireAt(textBlock);
            // NoLightDismiss plus HideCloseButton means clicking outside the modal cannot close
            // it.
            var md = UI.Modal(textBlock)
                .NoLightDismiss()
                .HideCloseButton();

            var buttons = UI.HStack()
                .S()
                .P(32).Children(
                    UI.Button("").W(150)
                        .ReplaceContent(
                            UI.VStack().AlignItemsCenter().S()
                                .Children(
                                    UI.Image("./assets/img/icons/updated.svg").H(96).W(96)
                                        .P(8).Contain(),
                                    UI.TextBlock(t("Sync all")).NoWrap().SemiBold().PT(16)
                                )
                        )
                        .OnClick(() =>
                        {
                            // Starts the task with its current settings and then closes the modal.
                            TriggerTask(task);
                            md.Hide();
                        }),
                    UI.Button("").W(200)
                        .ReplaceContent(
                            UI.VStack().AlignItemsCenter().S()
                                .Children(
                                    UI.Image("./assets/img/icons/toggle.svg").H(96).W(96)
                                        .P(8).Contain(),
                                    UI.TextBlock(t("Choose what to sync...")).NoWrap().SemiBold().PT(16)
                                )
                        )
                        .OnClick(() =>
                        {
                            // Opens the editor for this task instead of starting it, so the user
                            // can choose what to sync first.
                            AppEditModal.ShowAppSpaceEditorModal(task);
                            md.Hide();
                        })
                );

            md.Content(buttons);
            md.Show();
        }

        /// <summary>
        /// The tuple holds: whether the type is recommended, its rank, and the task itself, which
        /// CreateAppsList filters on, sorts by and projects out. LocalDevice and a null
        /// RecommendedTypesForUser always give (false, -1, task).
        /// </summary>
        private static (bool, int, UserDataConnectorTaskComponent) IsPopularForUser(
            UserDataConnectorTaskComponent task)
        {
            if (task.TaskType != ScheduledTaskType.LocalDevice && RecommendedTypesForUser is not null)
            {
                // When TryGetValue misses, rank takes the default of 0. That is harmless because
                // the caller drops entries whose first item is false.
                return (RecommendedTypesForUser.TryGetValue(task.TaskType, out var rank), rank, task);
            }

            return (false, -1, task);
        }

        /// <summary>
        /// The fixed set that decides between the popular and all-integrations sections. Any type
        /// not listed here goes to all-integrations.
        /// </summary>
        private static bool IsPopular(UserDataConnectorTaskComponent task)
        {
            switch (task.TaskType)
            {
                case ScheduledTaskType.Folder:
                case ScheduledTaskType.SharepointDataTask:
                case ScheduledTaskType.SlackDataTask:
                case ScheduledTaskType.TeamsDataTask:
                case ScheduledTaskType.ObsidianDataTask:
                case ScheduledTaskType.OneDriveDataConnector:
                case ScheduledTaskType.Dropbox:
                case ScheduledTaskType.IMessages:
                case ScheduledTaskType.GoogleDrive:
                case ScheduledTaskType.Safari:
                case ScheduledTaskType.Jira:
                case ScheduledTaskType.Confluence:
                case ScheduledTaskType.GitHub:
                case ScheduledTaskType.Microsoft365:
                case ScheduledTaskType.Coda:
                case ScheduledTaskType.PCloudDrive:
                case ScheduledTaskType.Salesforce:
                case ScheduledTaskType.HubSpot:
                case ScheduledTaskType.BoxDrive:
                case ScheduledTaskType.GoogleSuite:
                case ScheduledTaskType.LocalDevice:
                case ScheduledTaskType.Outlook:
                case ScheduledTaskType.Notion:
                case ScheduledTaskType.Zotero:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The fixed list plus any AvailableDesktopApps from settings, where null settings add
        /// nothing. Concat keeps duplicates, so a type in both becomes two tiles. Outside Electron,
        /// desktop-only types are removed. Each call builds new components, so renders never share
        /// tiles.
        /// </summary>
        internal static UserDataConnectorTaskComponent[] PlaceholderTasks() =>
            new[]
            {
                ScheduledTaskType.EmailArchive,
                ScheduledTaskType.GoogleDrive,
                ScheduledTaskType.ObsidianDataTask,
                ScheduledTaskType.Notion,
                ScheduledTaskType.Safari,
                ScheduledTaskType.Dropbox,
                ScheduledTaskType.IMessages,
                ScheduledTaskType.RssTask,
                ScheduledTaskType.ServiceNow,
                ScheduledTaskType.TeamsDataTask,
                ScheduledTaskType.SlackDataTask,
                ScheduledTaskType.OneDriveDataConnector,
                ScheduledTaskType.Gmail,
                ScheduledTaskType.EvernoteDataTask,
                ScheduledTaskType.Zendesk,
                ScheduledTaskType.Airtable,
                ScheduledTaskType.Trello,
                ScheduledTaskType.LinearDataTask,
                ScheduledTaskType.GoogleCalendar,
                ScheduledTaskType.AnythingLLMDesktopTask,
                ScheduledTaskType.OutlookCalendar,
                ScheduledTaskType.PerplexityCalendar,
                ScheduledTaskType.GmailCalendar,
                ScheduledTaskType.OneNote,
                ScheduledTaskType.Loom,
                ScheduledTaskType.Asana,
                ScheduledTaskType.GitLab,
                ScheduledTaskType.Bitbucket,
                ScheduledTaskType.Figma,
                ScheduledTaskType.RoamResearch,
                ScheduledTaskType.ClickUp,
                ScheduledTaskType.Quip,
                ScheduledTaskType.DropboxPaper,
                ScheduledTaskType.ClaudeDesktopTask,
                ScheduledTaskType.ChatGPTDesktopTask,
                ScheduledTaskType.OpenWebUITask,
                ScheduledTaskType.Lamina,
                ScheduledTaskType.Zoom,
                ScheduledTaskType.TanaDesktopApp,
                ScheduledTaskType.LmStudioTask,
                ScheduledTaskType.CherryStudio,
                ScheduledTaskType.LocalLlamaTask,
                ScheduledTaskType.Pipedrive,
                ScheduledTaskType.Intercom,
                ScheduledTaskType.Websecretary,
                ScheduledTaskType.CoachingCenter,
                ScheduledTaskType.Zotero,
            }.Concat(App.InterfaceSettings?.AvailableDesktopApps ?? Array.Empty<ScheduledTaskType>())
            .Where(t =>
            {
                //Electron can sync on all platforms
                if (ElectronBridge.IsRunningOnElectron())
                    return true;

                // Outside Electron these types are dropped even when they arrive through
                // AvailableDesktopApps. That includes Folder and Monday, which the fixed list does
                // not contain.
                switch (t)
                {
                    case ScheduledTaskType.Folder:
                    case ScheduledTaskType.ObsidianDataTask:
                    case ScheduledTaskType.IMessages:
                    case ScheduledTaskType.GoogleCalendar:
                    case ScheduledTaskType.EmailArchive:
                    case ScheduledTaskType.Safari:
                    case ScheduledTaskType.OutlookCalendar:
                    case ScheduledTaskType.PerplexityCalendar:
                    case ScheduledTaskType.GmailCalendar:
                    case ScheduledTaskType.OneNote:
                    case ScheduledTaskType.Loom:
                    case ScheduledTaskType.Asana:
                    case ScheduledTaskType.GitLab:
                    case ScheduledTaskType.Bitbucket:
                    case ScheduledTaskType.Figma:
                    case ScheduledTaskType.Monday:
                    case ScheduledTaskType.RoamResearch:
                    case ScheduledTaskType.ClickUp:
                    case ScheduledTaskType.Quip:
                    case ScheduledTaskType.DropboxPaper:
                    case ScheduledTaskType.ClaudeDesktopTask:
                    case ScheduledTaskType.ChatGPTDesktopTask:
                    case ScheduledTaskType.OpenWebUITask:
                    case ScheduledTaskType.LocalLlamaTask:
                    case ScheduledTaskType.LocalDevice:
                    case ScheduledTaskType.AnythingLLMDesktopTask:
                    case ScheduledTaskType.Lamina:
                    case ScheduledTaskType.TanaDesktopApp:
                    case ScheduledTaskType.CherryStudio:
                    case ScheduledTaskType.LmStudioTask:
                    case ScheduledTaskType.Zoom:
                        return false;
                }

                return true;
            }).Select(tt => new UserDataConnectorTaskComponent(tt)).ToArray();

        /// <summary>
        /// New PlaceholderAuthorizableTask instances on every call. CreateAppsList splits them by
        /// ShowOnNormalList into the all-integrations list and the upcoming section, which it sorts
        /// by DisplayName.
        /// </summary>
        private static PlaceholderAuthorizableTask[] FuturePlaceholderTasks() => new PlaceholderAuthorizableTask[]
        {
            new PlaceholderAuthorizableTask("Airtable", "./assets/img/icons/logos/airtable.svg"),
            new PlaceholderAuthorizableTask("Web Crawler", "./assets/img/icons/website.svg"),
            new PlaceholderAuthorizableTask("Trello", "./assets/img/icons/logos/trello.svg"),
            new PlaceholderAuthorizableTask("ZenDesk", "./assets/img/icons/logos/zendesk.svg"),
            new PlaceholderAuthorizableTask("Service Now", "./assets/img/icons/logos/service-now.svg"),
            new PlaceholderAuthorizableTask("OneNote", "./assets/img/icons/logos/onenote.svg",
                    btn => btn.SetText(t("Connect")).Primary(),
                    () =>
                    {
                        // Instead of connecting, the OneNote tile's button opens an explanatory
                        // dialog. Its Ok handler is empty, so the dialog only informs.
                        UI.Dialog(
                                UI.TextBlock(
                                        t(
                                            "You can connect your OneDrive or Sharepoint account to have all your OneNote notes in Curiosity. For local OneNote files, just add the folder where you store them to the app."))
                                    .BreakSpaces().Wrap().MaxWidth(500.px()),
                                UI.TextBlock(t("How to connect OneNote?")),
                                true)
                            .Ok(() =>
                            {
                            });
                    }),
            new PlaceholderAuthorizableTask("Loom", "./assets/img/icons/logos/loom.svg"),
            new PlaceholderAuthorizableTask("Pipedrive", "./assets/img/icons/logos/pipedrive.svg"),
            new PlaceholderAuthorizableTask("Asana", "./assets/img/icons/logos/asana.svg"),
            new PlaceholderAuthorizableTask("GitLab", "./assets/img/icons/logos/gitlab.svg"),
            new PlaceholderAuthorizableTask("Bitbucket", "./assets/img/icons/logos/bitbucket.svg"),
            new PlaceholderAuthorizableTask("Figma", "./assets/img/icons/logos/figma.svg"),
            new PlaceholderAuthorizableTask("DocuSign", "./assets/img/icons/logos/docusign.svg"),
            new PlaceholderAuthorizableTask("Intercom", "./assets/img/icons/logos/intercom.svg"),
            new PlaceholderAuthorizableTask("Monday", "./assets/img/icons/logos/monday.svg"),
            new PlaceholderAuthorizableTask("Roam Research", "./assets/img/icons/logos/roam-research.svg"),
            new PlaceholderAuthorizableTask("Zoom", "./assets/img/icons/logos/zoom.svg"),
            new PlaceholderAuthorizableTask("Calendly", "./assets/img/icons/logos/calendly.svg"),
            new PlaceholderAuthorizableTask("ClickUp", "./assets/img/icons/logos/clickup.svg"),
            new PlaceholderAuthorizableTask("Crunchbase", "./assets/img/icons/logos/crunchbase.svg"),
            new PlaceholderAuthorizableTask("Linear", "./assets/img/icons/logos/linear.svg"),
            new PlaceholderAuthorizableTask("Quip", "./assets/img/icons/logos/quip.svg"),
            new PlaceholderAuthorizableTask("Dropbox Paper", "./assets/img/icons/logos/dropbox-paper.svg"),
            new PlaceholderAuthorizableTask("Safari", "./assets/img/icons/logos/safari.svg")
        };
    }
}
