/*
 * Builds the home screen: a search area with facets whose empty-search page is, on desktop, a
 * dated greeting above a grid of recent-activity panels (inbox, files, feeds, calendar); for other
 * users it is admin onboarding suggestions, an embedded chat, or a connect-apps prompt. The
 * constructor wires the search box and restores a previous search from route parameters. It also
 * queues one-off onboarding and subscription actions for when the view mounts. Panels report their
 * state by adding CSS classes to the shared container, and RefreshGrid reads those classes back to
 * size the grid columns. CreateRecentActivity must therefore set _grid, _gridSizes and _elements
 * before any panel calls RefreshGrid. Hiding a panel edits the stored preferences, re-runs the
 * grid build and saves the preferences after a short debounce.
 */
using H5;
using static H5.Core.dom;
using static H5.Core.es5;
using Mosaik.Components.Nodes;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using UID;

namespace Mosaik.Components
{
    /// <summary>
    /// Home screen component; Render hands back the search area built in the constructor, so all
    /// layout and state hang off _container.
    /// </summary>
    public class HomeView : IComponent
    {
        /// <summary>
        /// The styled search area. Panels add marker classes to it, and RefreshGrid reads those
        /// classes to decide column widths, so it doubles as shared layout state.
        /// </summary>
        readonly IComponent _container;
        /// <summary>
        /// Box of the home view that is currently mounted; it is set when the box is configured and
        /// on each search, and cleared when the container is removed.
        /// </summary>
        internal static SearchBoxComponent SearchBox { get; private set; }
        /// <summary>
        /// Static cache for LoadRecentSearchesAsync, shared by every HomeView instance until a
        /// forced reload.
        /// </summary>
        static SearchResult _lastRecentSearches;
        /// <summary>
        /// Events that started before the last load and had not yet ended, filled by
        /// LoadQuickAccessData.
        /// </summary>
        List<CalendarEventImported> _pastEvents = new List<CalendarEventImported>();
        /// <summary>
        /// Events starting at or after the last load time, filled by LoadQuickAccessData.
        /// </summary>
        List<CalendarEventImported> _futureEvents = new List<CalendarEventImported>();
        /// <summary>
        /// Guard so that overlapping LoadQuickAccessData calls return immediately while one load is
        /// awaiting the server.
        /// </summary>
        bool _alreadyLoadingQuickAccessData;
        /// <summary>
        /// Timer handle for the delayed grid Show, kept so each RefreshGrid can cancel a pending
        /// show before scheduling a new one.
        /// </summary>
        double _timeoutShow = 0;

        /// <summary>
        /// Grid, base column sizes and preference elements from the last CreateRecentActivity
        /// build; RefreshGrid indexes all three in parallel, so they must stay the same length and
        /// order.
        /// </summary>
        Grid _grid;
        UnitSize[] _gridSizes;
        RecentHomeViewElement[] _elements;
        /// <summary>
        /// Greeting block from GetWelcome, kept so the calendar panel can collapse it when the
        /// calendar is the only visible panel.
        /// </summary>
        IComponent _welcome;

        /// <summary>
        /// Optional route parameters carry a previous search plus one-shot flags ("first-time",
        /// "show-intro", "subscribed") that trigger actions once the view is mounted.
        /// </summary>
        public HomeView(Parameters state = null)
        {
            var prevState = state != null ? SearchRequest.FromParameters(state) : null;

            // The box only exists after the SearchBox callback runs, so it is captured here for
            // the OnSearch handler to use later.
            SearchBoxComponent capturedBox = null;

            var searchArea = UI.SearchArea(showNoResults: true)
                .WithFacets();

            // Runs on each search: it re-attaches the box to this area, then excludes calendar
            // file types from the results without showing that facet.
            searchArea.OnSearch(sr =>
                {
                    capturedBox?.SetParentRenderer(searchArea);

                    sr.SetValueFacet("_FileEntry.ContentType", isExclude: true, hideResultsFacet: true, allowRanking: true, values:
                        new[]
                        {
                            "text/calendar",
                            "application/ics",
                        });

                    SearchBox = capturedBox;
                })
                .SearchBox(sb =>
                {
                    // Desktop builds mention commands in the placeholder because they also enable
                    // the command list.
                    sb.ShowCommands().ShowKnownFilters().Placeholder(App.IsDesktopApp ? "Type a command, filter or search...".t() : "Type a filter or search...".t());
                    capturedBox = sb;

                    SearchBox = sb;
                })
                .Renderer(r => r.WithOnSearch((e, sr) => UpdateUrl(sr))
                    .WithSelection()
                    .WithEmptySearchPage(() => EmptySearchPage()));

            // Restores the search encoded in the incoming parameters, for example after navigating
            // back to a search route.
            if (prevState != null)
            {
                searchArea.SearchFor(prevState);
            }

            _container = searchArea
                .S()
                .PR(8);

            // The mere presence of the key is enough; its value is ignored. The split view is
            // shown only on desktop, after mounting.
            if (state?.TryGetValue("first-time", out var ft) == true && App.IsDesktopApp)
            {
                _container.WhenMounted(() =>
                {
                    new PostOnboardingView().ShowFirstTime();

                    Analytics.Track(Analytics.EventType.UserSeenSplit);
                });
            }

            if (state?.TryGetValue("show-intro", out var shint) == true && App.IsDesktopApp)
            {
                _container.WhenMounted(() =>
                {
                    OnboardingOverlays.MainIntroAsync().FireAndForget();

                    Analytics.Track(Analytics.EventType.UserSeenIntro);
                });
            }

            // Unlike the flags above, "subscribed" must parse as the boolean true, so a value such
            // as "yes" or "false" skips this block.
            if (state?.TryGetValue("subscribed", out var sub) == true && bool.TryParse(sub, out var subbed) && subbed && App.IsDesktopApp)
            {
                _container.WhenMounted(() =>
                {
                    // Controls whether the generic subscribed message is shown after any stored
                    // post-upgrade action has been handled.
                    bool hasShown = true;

                    // A stored post-upgrade action is run once and then cleared from user storage.
                    if (UserStorage.TryGet<string>("post-upgrade-action", out var act))
                    {
                        switch (act)
                        {
                            case "enable-ai":
                                {
                                    // With an open post-onboarding view, only its AI view is
                                    // refreshed. The return leaves the whole mount callback, so
                                    // the action is not cleared, the subscribed message is skipped
                                    // and plan polling does not start.
                                    if (PostOnboardingView.Instance != null)
                                    {
                                        PostOnboardingView.Instance.RefreshAIView();
                                        hasShown = false;
                                        return;
                                    }

                                    PostOnboardingView.DoEnableAISearch().FireAndForget();
                                }
                                break;
                            case "enable-gpt-4":
                                {
                                    // Loads the settings of the data source with this fixed id,
                                    // sets its Model to GPT4, saves them and opens the AI
                                    // assistant preferences. Any exception is swallowed, so a
                                    // failure leaves the settings unchanged without notice.
                                    Task.Run(async () =>
                                    {
                                        try
                                        {
                                            var settings = await API.Scheduling.GetSettings(new UID128("ChatGPT111111111111111"));
                                            settings.Get("Model").Value = ChatGPTModel.GPT4.ToString();
                                            await API.DataSources.UpdateSettings(new UID128("ChatGPT111111111111111"), settings);
                                            Router.Navigate(DefaultRoutes.Preferences.Open("ai-assistant"), true);
                                        }
                                        catch
                                        {
                                        }
                                    }).FireAndForget();
                                }
                                break;
                        }

                        UserStorage.Clear("post-upgrade-action");
                    }

                    if (!App.IsSetapp && hasShown)
                    {
                        PostOnboardingView.ShowSubscribedMessage();
                    }

                    // Polls the current plan once a second until it reports active, then refreshes
                    // the UI settings so upgraded features appear; it keeps polling while the plan
                    // stays inactive.
                    Task.Run(async () =>
                    {
                        while (true)
                        {
                            var plan = await API.Desktop.GetCurrentPlan();

                            if (plan.Active)
                            {
                                await App.RefreshUISettings(true, false, true);
                                break;
                            }

                            await Task.Delay(1000);
                        }
                    });
                });
            }

            // Removal is hooked only after mounting, so the static SearchBox is cleared when this
            // view leaves the page and no removed box is left behind.
            _container.WhenMounted(() =>
            {
                _container.WhenRemoved(() =>
                {
                    SearchBox = null;
                });
            });
        }

        /// <summary>
        /// Fetches current calendar events and splits them by time. Example with now at 10:00:
        /// 9:00–9:30 is dropped, 9:30–10:30 goes to past as in progress, and 10:00–11:00 goes to
        /// future because its start is not earlier than now.
        /// </summary>
        async Task LoadQuickAccessData()
        {
            if (_alreadyLoadingQuickAccessData) return;

            _alreadyLoadingQuickAccessData = true;

            var eventsNow = await API.Calendar.ListNowEvents();

            //another load that ended first
            if (!_alreadyLoadingQuickAccessData) return;

            var now = DateTimeOffset.UtcNow;
            var past = new List<CalendarEventImported>();
            var future = new List<CalendarEventImported>();

            foreach (var ev in eventsNow)
            {
                if (ev.StartUtc < now)
                {
                    if (ev.EndUtc > now)
                    {
                        past.Add(ev);
                    }
                }
                else
                {
                    future.Add(ev);
                }
            }

            // Both lists are replaced only after the split is finished, so readers never see a
            // half-built list.
            _pastEvents.Clear();
            _futureEvents.Clear();
            _pastEvents.AddRange(past);
            _futureEvents.AddRange(future);

            // Releasing the guard lets the next call load again.
            _alreadyLoadingQuickAccessData = false;
        }

        /// <summary>
        /// Builds the long-form local date, a settings button and a greeting whose wording depends
        /// on the hour; the result is also stored in _welcome.
        /// </summary>
        IComponent GetWelcome()
        {
            var date = new Date();
            var str = date.toLocaleDateString(window.navigator.language, new Intl.DateTimeFormatOptions
            {
                weekday = "long",
                month = "long",
                day = "numeric",
            });

            var hours = date.getHours();

            TextBlock greet;
            // Hour bands: 5–12 is morning (so 12:40 still counts as morning), 13–18 is afternoon,
            // and everything else, including 0–4, is evening.
            if (hours >= 5 && hours <= 12)
                greet = UI.TextBlock("Good morning, {0}".tf(CurrentUser.FirstName));
            else if (hours > 12 && hours <= 18)
                greet = UI.TextBlock("Good afternoon, {0}".tf(CurrentUser.FirstName));
            else
                greet = UI.TextBlock("Good evening, {0}!".tf(CurrentUser.FirstName));

            var btn = UI.Button("").SetIcon(UIcons.Settings)
                .OnClick(() => Router.Navigate(DefaultRoutes.Preferences.Open("home")));
            // Attaches a one-time tutorial tooltip to the settings button, pointing users to the
            // home view preferences.
            Tutorial.RegisterTip(UserTips.HomeViewSettings, btn, TutorialItem.Tooltip("Personalize Your Home".t(), "Tailor your home view to your preferences. Choose what appears on your home screen, including emails, calendar events, recent files, and news.".t()));

            _welcome = UI.VStack().WS().Children(
                UI.HStack().WS().AlignItemsCenter().PL(4)
                    .Children(
                        UI.TextBlock(str).SemiBold().W(10).Grow(1),
                        btn
                    ).PT(8),
                greet.SemiBold().Large().Ellipsis().WS().PL(4).PT(4)
            );

            return _welcome;
        }

        /// <summary>
        /// Renders one calendar event as a clickable row: a calendar icon or the meeting provider
        /// image, the event name, and a relative start time.
        /// </summary>
        IComponent RenderEvent(CalendarEventImported ev)
        {
            var eventInfo = UI.TextBlock(ev.Name)
                .SemiBold()
                .Ellipsis();

            // The attendee count is added only when there are more than two attendees; otherwise
            // just the humanized start is shown.
            var eventDesc = UI.TextBlock(
                    ev.Attendees.Length > 2 ? $"{ev.StartUtc.Humanize()} • {ev.Attendees.Length} attendees" : $"{ev.StartUtc.Humanize()}")
                .PL(8)
                .Ellipsis();

            var image = "./assets/img/icons/calendar.svg";
            string hoverMessage = null;
            var enterToJoin = false;

            if (!string.IsNullOrEmpty(ev.ConferenceUrl))
            {
                // The join window opens 15 minutes before start and closes at end. Example:
                // 14:00–15:00 can be joined from 13:45 until 15:00; outside that window a click
                // previews the event.
                if (DateTimeOffset.UtcNow > ev.StartUtc.AddMinutes(-15) &&
                    ev.EndUtc > DateTimeOffset.UtcNow)
                {
                    // Uses the provider's image and name when the conference link is recognized;
                    // otherwise a generic join hint is shown with the default icon.
                    if (_CalendarEventRenderer.TryGetMeetingImage(ev.ConferenceUrl, out var meetUrl, out var meetName))
                    {
                        hoverMessage = "Click to join with {0}".tf(meetName);
                        image = meetUrl;
                    }
                    else
                    {
                        hoverMessage = "Click to join".t();
                    }
                    enterToJoin = true;
                }
            }

            var img = UI.Image(image, "./assets/img/empty.gif")
                .Class("rendered-search-result-image")
                .W(32)
                .H(32)
                .MR(12)
                .ML(12)
                .Contain();

            var mainStack = UI.HStack()
                .AlignItemsCenter()
                .Class("rendered-search-result-inner");

            var content = mainStack
                .Children(
                    img, 
                    eventDesc == null ?
                        (IComponent)UI.Class(eventInfo, "rendered-search-result-title").W(10).Grow(1).OverflowHidden()
                        :
                        UI.HStack().AlignItemsCenter().OverflowHidden()
                            .Children(
                                UI.Class(eventInfo, "rendered-search-result-title").NoShrink().W(UnitSize.Auto()),
                                UI.Class(eventDesc, "rendered-search-result-subtitle").W(1).Grow(1))
                            .W(10).Grow(1)
                );

            var wrap = UI.Wrap(content).Class("rendered-search-result");

            // The click handler is attached to the rendered element, so the wrapper is rendered
            // here; the same wrapper is still returned.
            var renderedInner = wrap.Render();

            renderedInner.onclick += e =>
            {
                // Stops the event so the click does not reach handlers around the row.
                UI.StopEvent(e);

                Analytics.Track(Analytics.EventType.ClickedCalendarEvent_From_HomeView, new {resultType = "_CalendarEvent"});
                
                if (enterToJoin)
                {
                    ElectronBridge.OpenNewWindow(ev.ConferenceUrl);
                }
                else
                {
                    NodePreview.For(ev.UID);
                }
            };

            return wrap;
        }

        /// <summary>
        /// Replaces the route with the current query only for the first result page while a hash
        /// route is active, so paging through results leaves the URL unchanged.
        /// </summary>
        void UpdateUrl((SearchRequest sr, int resultPage, int totalPages, SearchStats stats) search)
        {
            if (search.resultPage == 1 && (window.location.hash.Contains("#/search") || window.location.hash.Contains("#/")))
            {
                var url = DefaultRoutes.SearchFor(search.sr);
                Router.Replace(url);
            }
        }

        /// <summary>
        /// Chooses what an empty search shows: on desktop, the greeting and recent-activity grid;
        /// otherwise, for admins who have not hidden them, the suggestions; then the embedded chat
        /// if enabled; and finally the connect-apps prompt.
        /// </summary>
        IComponent EmptySearchPage()
        {
            if (App.IsDesktopApp)
            {
                // GetWelcome is evaluated before CreateRecentActivity in this argument list, so
                // _welcome exists before any calendar panel tries to collapse it.
                return UI.SectionStack()
                    .S()
                    .Class("recent-activity")
                    .Section(UI.VStack()
                            .S()
                            .Children(
                                GetWelcome()
                                .WS()
                                .MT(-2)
                                .PB(16),
                                CreateRecentActivity()
                                    .WS()
                                    .H(10)
                                    .Grow(1)
                                ),
                        snap: true,
                        nav: false,
                        gap: "0px");
            }

            var alreadyShown = UserStorage.GetBool("hide-suggestions");

            if (CurrentUser.IsAdmin && !alreadyShown)
            {
                return UI.VStack().AlignItemsCenter().S().Children(
                        UI.TextBlock("What would you like to do first?".t()).Bold().XLarge().PT(16),
                        UI.TextBlock("Add files, connect apps or learn how to developer a custom data connector".t()).Secondary().PT(6),
                        UI.Button("Hide suggestions".t()).Tiny().PT(6).OnClick(() =>
                        {
                            // The choice is stored and the page is reloaded so that the next
                            // EmptySearchPage call skips this branch.
                            UserStorage.SetBool("hide-suggestions", true);

                            window.location.reload();
                        }),
                        UI.Grid(UnitSize.Fraction(1), UnitSize.Fraction(1), UnitSize.Fraction(1))
                            .Class("onboarding-suggestions")
                            .NoDefaultMargin()
                            .H(10)
                            .Grow(1)
                            .WS()
                            .PT(32)
                            .ScrollY()
                            .AlignItemsCenter().AlignContent(ItemAlign.Center)
                            .Children(
                                RenderSuggestion(UIcons.DataTransfer, "icon-grad-blue", "Connect apps".t(),
                                    () => new AppsPreferences(AppsPreferences.Mode.ConnectApps).Show()),
                                RenderSuggestion(UIcons.FilePlusDesign, "icon-grad-blue", "Upload files".t(), () => ShowUploadModal()),
                                RenderSuggestion(UIcons.LockMinusDesign, "icon-grad-red", "Restrict apps".t(), () => Router.Navigate("#/admin/allowed-apps")),
                                RenderSuggestion(UIcons.DevelopmentDesign, "icon-grad-light-blue", "Develop a connector".t(), () => Router.Navigate("#/admin/api-integrations")),
                                RenderSuggestion(UIcons.SettingsSliders, "icon-grad-turquise", "Manage Features".t(), () => Router.Navigate("#/admin/settings/interface")),
                                RenderSuggestion(UIcons.UserAddHead2, "icon-grad-turquise", "Invite users".t(), () => Router.Navigate("#/users")),
                                RenderSuggestion(UIcons.UserAddHead2, "icon-grad-pink", "Load sample data".t(), () => ShowLoadSampleData())
                            )
                    );
            }

            if (App.InterfaceSettings.HasChatAI)
            {
                return ChatAIView.EmbeddChat().S().PL(2).PT(16);
            }

            return EmptyApp();
        }

        /// <summary>
        /// Builds a full-width button for an onboarding tile: a gradient icon tinted by the given
        /// CSS class, with centered text beneath it.
        /// </summary>
        static IComponent RenderSuggestion(UIcons icon, string color, string text, Action onClick)
        {
            return UI.Button("")
                .NoPadding()
                .ReplaceContent(UI.VStack().AlignItemsCenter().JustifyContent(ItemJustify.Center)
                    .Children(
                        UI.Class(UI.Class(UI.Icon(icon, size: TextSize.Medium), "icon-grad"), color).MB(8),
                        UI.TextBlock(text).SemiBold().SmallPlus().TextCenter().WS().Wrap()
                    ).S()
                )
                .Class("onboarding-suggestion")
                .WS().OnClick(onClick);
        }

        static void UploadFiles()
        {
            new UploadModal().Show();
        }

        /// <summary>
        /// Asks whether uploads should be public or go to a space; each choice opens its own dialog
        /// and then closes this modal.
        /// </summary>
        void ShowUploadModal()
        {
            var md = SimpleModal.Modal(SimpleModal.Header("Upload files".t()).Medium());
            var c = SimpleModal.ContentStack().W(400).PT(16);

            var btnPub = UI.Button("Public".t()).W(120).H(64).NoWrap().Primary().Class("btn-get-started")
                .OnClickSpinWhile(async () =>
                {
                    UploadFiles();

                    md.Hide();
                });

            var btnSpace = UI.Button("To a space".t()).W(120).H(64).NoWrap().Primary().Class("btn-get-started")
                .OnClickSpinWhile(async () =>
                {
                    SpaceEditorModal.NewSpaceModal();

                    md.Hide();
                });

            var btnHide = UI.Button("Not Now".t()).W(120).H(64).NoWrap().Class("btn-get-started")
                .OnClick(() =>
                {
                    md.Hide();
                });

            c.Add(UI.TextBlock("You can upload files that will be visible to all users, or you can make them part of a Space (that you can share, or keep private).").WS().Wrap());

            c.Add(UI.HStack().WS().PB(16).PT(16).JustifyContent(ItemJustify.End)
                .Children(
                    btnPub,
                    btnSpace,
                    btnHide
                ));

            md.Content(c);
            md.Show();
        }

        /// <summary>
        /// Confirms loading sample data; Continue starts the load without waiting for it and closes
        /// the modal at once.
        /// </summary>
        void ShowLoadSampleData()
        {
            var md = SimpleModal.Modal(SimpleModal.Header("Sample data".t()).Medium());
            var c = SimpleModal.ContentStack().W(400).PT(16);

            var btnPub = UI.Button("Continue".t()).W(120).H(64).NoWrap().Primary().Class("btn-get-started")
                .OnClickSpinWhile(async () =>
                {
                    LoadSampleDataAsync().FireAndForget();

                    md.Hide();
                });

            var btnHide = UI.Button("Not Now".t()).W(120).H(64).NoWrap().Class("btn-get-started")
                .OnClick(() =>
                {
                    md.Hide();
                });
            
            c.Add(UI.TextBlock("You can load some sample data to explore how Velora works. We'll create a space for it, which you can just delete after to remove the data.").WS().Wrap());

            c.Add(UI.HStack().WS().PB(16).PT(16).JustifyContent(ItemJustify.End)
                .Children(
                    btnPub,
                    btnHide
                ));

            md.Content(c);
            md.Show();
        }

        /// <summary>
        /// Currently only shows a "Coming soon" toast; no data is loaded.
        /// </summary>
        async Task LoadSampleDataAsync()
        {
            UI.Toast().Information("Coming soon...");
        }

        /// <summary>
        /// Maps a preference element type to its panel and tags it with a CSS class. Any other type
        /// renders as empty.
        /// </summary>
        private IComponent RenderedHomeViewElement(HomeViewElementType elementTypeType, SearchAreaPosition searchAreaPosition, Action markHidden, bool isOnlyActive)
        {
            switch (elementTypeType)
            {
                case HomeViewElementType.RecentActivityInbox:
                    return CreateRecentActivity_Inbox(searchAreaPosition, markHidden).Class("home-view-recent-inbox");

                case HomeViewElementType.RecentProjectFiles:
                    return CreateRecentActivity_Files(searchAreaPosition, markHidden).Class("home-view-recent-files");

                case HomeViewElementType.RecentActivityFeeds:
                    return CreateRecentActivity_Feeds(searchAreaPosition, markHidden).Class("home-view-recent-feeds");

                case HomeViewElementType.RecentActivityCalendar:
                    return CreateRecentActivity_Calendar(searchAreaPosition, markHidden, isOnlyActive).Class("home-view-recent-calendar");

                default:
                    return UI.Empty();
            }
        }

        /// <summary>
        /// Feeds panel: it waits for the spaces list, then shows recent web pages from the root
        /// folders of RSS connector tasks, or a connect prompt if there are none.
        /// </summary>
        IComponent CreateRecentActivity_Feeds(SearchAreaPosition searchAreaPosition, Action markHidden)
        {
            IComponent title = UI.HubTitle("Recent Feeds".t(), () =>
            {
                // The title only navigates when at least one RSS task exists.
                if (SpacesView.Spaces.Any(s => s.Value is UserDataConnectorTask { TaskTypeName: "RssTask" }))
                {
                    Router.Navigate("#/spaces/feeds");
                }
            });

            // Rendering early to set an inline margin that pulls the title left into line with the
            // panel content.
            title.Render().style.marginLeft = "-8px";

            IComponent btnHide = markHidden == null ? UI.Empty() : UI.Button("Hide".t()).MinWidth(180.px()).OnClick(() => markHidden());

            var content = UI
                .Defer(SpacesView.Spaces, async spaces =>
                {
                    var rssTasks = spaces
                        .Select(kv => kv.Value as UserDataConnectorTask)
                        .Where(m => m != null)
                        .Where(m => m.TaskTypeName == "RssTask")
                        .Select(m => m.RootFolderUID).ToArray();

                    // Web pages in those folders, modified in the last 14 days up to one day
                    // ahead, newest first.
                    var searchRequest = new SearchRequest("")
                        .SetRelatedFacet("_Folder", rssTasks, hideResultsFacet: false, allowRanking: true)
                        .SetBeforeTypesFacet("_WebPage")
                        .WithSortMode(SortModeEnum.Modified)
                        .SetTimestampFacet(DateTimeOffset.UtcNow.AddDays(-14), DateTimeOffset.UtcNow.AddDays(1));

                    // With no RSS tasks, the title is hidden and the container gets the
                    // connect-feeds class; RefreshGrid then lets only the first such connect panel
                    // keep its column.
                    if (rssTasks.Length == 0)
                    {
                        title.Collapse();

                        _container.Class("home-view-has-connect-feeds");

                        RefreshGrid();

                        return CreateConnectAppsMessage(
                            connectButton: UI.ConnectApps(),
                            hideButton: btnHide,
                            message: "Connect a feed to see the latest news here.".t(),
                            sourceSamples: new[] { "RSS" }
                        );
                    }

                    title.Show();

                    return UI.SearchArea(true)
                        .Renderer(sr => sr
                            .WithPosition(searchAreaPosition)
                            .WithSelection()
                            .WithoutRanking()
                            .WithNoResultsMessage(_ =>
                            {
                                // With no results, the feeds panel is marked as having nothing
                                // recent, which makes RefreshGrid collapse its column to zero.
                                _container.Class("home-view-has-no-recent-feeds");

                                RefreshGrid();

                                return UI.Empty();
                            })
                        )
                        .NoSearchBox()
                        .SearchFor(searchRequest);
                })
                .H(10).Grow(1);

            return UI.VStack().S()
                .Children(title, content);
        }

        /// <summary>
        /// Files panel: file entries modified in the past year, excluding email and calendar file
        /// types, newest first.
        /// </summary>
        IComponent CreateRecentActivity_Files(SearchAreaPosition searchAreaPosition, Action markHidden)
        {
            var searchRequest = new SearchRequest("")
                .SetBeforeTypesFacet("_FileEntry")
                .WithSortMode(SortModeEnum.Modified)
                .SetTimestampFacet(DateTimeOffset.UtcNow.AddDays(-365), DateTimeOffset.UtcNow.AddDays(1))
                .SetValueFacet("_FileEntry.ContentType",
                    isExclude: true, hideResultsFacet: true, allowRanking: true, values:
                    new[]
                    {
                        "message/rfc822",
                        "application/vnd.ms-outlook",
                        "text/calendar",
                        "application/ics",
                    }
                );

            IComponent title = UI.HubTitle("Recent Files".t(), () => { });
            title.Render().style.marginLeft = "-8px";
            
            IComponent btnHide = markHidden == null ? UI.Empty() : UI.Button("Hide".t()).MinWidth(180.px()).OnClick(() => markHidden());

            var searchArea = UI.SearchArea(true)
                        .Renderer(sr => sr
                            .WithPosition(searchAreaPosition)
                            .WithSelection()
                            .WithoutRanking()
                            .WithNoResultsMessage(_ =>
                            {
                                // Empty results here are treated as "nothing connected yet", so
                                // this panel shows a connect prompt instead of collapsing.
                                _container.Class("home-view-has-connect-files");

                                RefreshGrid();

                                return CreateConnectAppsMessage(
                                    connectButton: UI.ConnectApps(),
                                    hideButton: btnHide,
                                    message: "Connect your apps or folders and see your latest files here.".t(),
                                    sourceSamples: new[] { "OneDrive", "Google Drive", "Dropbox", "Slack", "Teams", "Jira", "Confluence", "Salesforce", "pCloud", "Evernote", "HubSpot" }
                                );
                            })
                        )
                        .NoSearchBox()
                        .SearchFor(searchRequest)
                        .WS()
                        .H(10).Grow(1);

            return UI.VStack().S()
                .Children(title, searchArea);
        }

        /// <summary>
        /// Inbox panel: with email inboxes configured, it searches their folders for messages and
        /// files; otherwise it shows a connect prompt.
        /// </summary>
        IComponent CreateRecentActivity_Inbox(SearchAreaPosition searchAreaPosition, Action markHidden)
        {
            var searchRequest = new SearchRequest("")
                .SetBeforeTypesFacet("_FileEntry", "_Message")
                .WithSortMode(SortModeEnum.Modified)
                .SetTimestampFacet(DateTimeOffset.UtcNow.AddDays(-365), DateTimeOffset.UtcNow.AddDays(1))
                .SetValueFacet("_FileEntry.ContentType",
                    isExclude: true, hideResultsFacet: false, allowRanking: true, values:
                    new[]
                    {
                        "message/rfc822",
                        "application/vnd.ms-outlook",
                    }
                );

            IComponent title = UI.HubTitle("Inbox".t(), () => Router.Navigate("#/inboxes"));

            title.Render().style.marginLeft = "-8px";

            if (App.InterfaceSettings.EmailInboxes.Count > 0)
            {
                // Folder ids are joined with "|" into the endpoint path. Example: inboxes A and B
                // give "folders/A|B/is-recursive/False/content/True", because C# formats the
                // booleans as False and True.
                var folders = string.Join("|", App.InterfaceSettings.EmailInboxes.Values.Select(u => u.ToString()));

                return UI.VStack().S()
                    .Children(title,
                        UI.SearchArea(true)
                            .Renderer(r => r
                                .WithEndpoint($"folders/{folders}/is-recursive/{false}/content/{true}")
                                .WithPosition(searchAreaPosition)
                                .WithSelection()
                                .WithoutRanking()
                                .WithNoResultsMessage(_ =>
                                {
                                    _container.Class("home-view-has-no-recent-inbox");

                                    RefreshGrid();

                                    return UI.Empty();
                                })
                            )
                            .OnSearch(sr =>
                            {
                                sr.SetBeforeTypesFacet("_FileEntry", "_Message")
                                    .WithSortMode(SortModeEnum.Modified)
                                    .SetValueFacet("_FileEntry.ContentType",
                                        isExclude: true, hideResultsFacet: false, allowRanking: true, values:
                                        new[]
                                        {
                                            "message/rfc822",
                                            "application/vnd.ms-outlook",
                                        });
                            })
                            .NoSearchBox()
                            .SearchFor(searchRequest)
                            .WS()
                            .H(10).Grow(1)
                    );
            }

            IComponent btnHide = markHidden == null ? UI.Empty() : UI.Button("Hide".t()).MinWidth(180.px()).OnClick(() => markHidden());

            // Marks the inbox as needing a connection before RefreshGrid, so the grid sizing takes
            // this panel into account.
            _container.Class("home-view-has-connect-inbox");

            RefreshGrid();

            return CreateConnectAppsMessage(
                connectButton: UI.ConnectApps(),
                hideButton: btnHide,
                message: "Connect your email accounts and see your latest messages here.".t(),
                sourceSamples: new[] { "Outlook", "Gmail", "Email" }
            );
        }

        /// <summary>
        /// Recomputes column widths from the marker classes on the container. Of the panels showing
        /// a connect prompt, only the first keeps its width; later ones are zeroed. Example: with
        /// [Inbox, Files, Feeds, Calendar] and connect classes for Inbox and Feeds, full is
        /// [T,F,T,F] and only Feeds is set to 0px.
        /// </summary>
        void RefreshGrid()
        {
            var classes = _container.Render().classList;
            // These are read in the order of the preference elements, the same order as the
            // sizes array.
            var full = _elements.Select(e =>
            {
                var name = ConnectClassFor(e.Type);
                return name != null && classes.contains(name);
            }).ToArray();

            // Works on a copy, so the base sizes stored in _gridSizes stay intact for later
            // refreshes.
            var sizes = _gridSizes.ToArray();

            for (int i = 0; i < full.Length; i++)
            {
                if (full[i])
                {
                    for (int j = i + 1; j < full.Length; j++)
                    {
                        if (full[j])
                        {
                            sizes[j] = 0.px();
                        }
                    }
                }
            }

            // Panels with nothing recent are both hidden and counted as full. First requires an
            // element of that type in _elements, otherwise it throws.
            if (classes.contains("home-view-has-no-recent-inbox"))
            {
                var ix = _elements.Select((r, i) => (r, i)).Where(v => v.Item1.Type == HomeViewElementType.RecentActivityInbox).First().Item2;
                sizes[ix] = 0.px();
                full[ix] = true;
            }

            if (classes.contains("home-view-has-no-recent-files"))
            {
                var ix = _elements.Select((r, i) => (r, i)).Where(v => v.Item1.Type == HomeViewElementType.RecentProjectFiles).First().Item2;
                sizes[ix] = 0.px();
                full[ix] = true;
            }

            if (classes.contains("home-view-has-no-recent-feeds"))
            {
                var ix = _elements.Select((r, i) => (r, i)).Where(v => v.Item1.Type == HomeViewElementType.RecentActivityFeeds).First().Item2;
                sizes[ix] = 0.px();
                full[ix] = true;
            }

            if (classes.contains("home-view-has-no-recent-calendar"))
            {
                var ix = _elements.Select((r, i) => (r, i)).Where(v => v.Item1.Type == HomeViewElementType.RecentActivityCalendar).First().Item2;
                sizes[ix] = 0.px();
                full[ix] = true;
            }

            // Counts the panels still showing real content. Connect-prompt panels are excluded
            // from this count even when they keep their width.
            var totalChildren = full.Count(v => !v);

            // With no content panel left, the grid is emptied and a single combined connect prompt
            // fills one full-width column.
            if (totalChildren == 0)
            {
                sizes = new[] { UnitSize.Fraction(1) };

                _grid.Clear();
                _grid.Add(CreateConnectAppsMessage(UI.ConnectApps(), UI.Empty(),
                    message: "Connect your apps or folders to get started.".t(),
                    sourceSamples: new[] { "OneDrive", "Google Drive", "Dropbox", "Slack", "Teams", "Jira", "Confluence", "Salesforce", "pCloud", "Evernote", "HubSpot", "Gmail", "Outlook", "Email" }
                ));
            }
            else if (totalChildren == 1)
            {
                // With exactly one content panel, it takes the whole width and all others,
                // including any kept connect prompt, drop to zero.
                for (int i = 0; i < full.Length; i++)
                {
                    sizes[i] = full[i] ? 0.px() : UnitSize.Fraction(1);
                }
            }

            _grid.Columns(sizes);
            // The grid fades out and reappears 150 ms after the last refresh; clearing the pending
            // timer merges a burst of refreshes into one show.
            _grid.Fade();

            window.clearTimeout(_timeoutShow);
            _timeoutShow = window.setTimeout(o => _grid.Show(), 150);
        }

        /// <summary>
        /// Returns the class that each panel adds when it shows a connect prompt; other types
        /// return null and are never treated as full.
        /// </summary>
        private static string ConnectClassFor(HomeViewElementType type)
        {
            switch (type)
            {
                case HomeViewElementType.RecentActivityInbox: return "home-view-has-connect-inbox";
                case HomeViewElementType.RecentProjectFiles: return "home-view-has-connect-files";
                case HomeViewElementType.RecentActivityFeeds: return "home-view-has-connect-feeds";
                case HomeViewElementType.RecentActivityCalendar: return "home-view-has-connect-calendar";
                default: return null;
            }
        }

        /// <summary>The same message with the sample sources listed one by one.</summary>
        public static IComponent CreateConnectAppsMessage(IComponent connectButton, IComponent hideButton, string message, string sourceSample, params string[] moreSourceSamples)
            => CreateConnectAppsMessage(connectButton, hideButton, message, new[] { sourceSample }.Concat(moreSourceSamples).ToArray());

        /// <summary>
        /// Stacks the source icons, the message and the buttons vertically, centered in the
        /// available space.
        /// </summary>
        public static IComponent CreateConnectAppsMessage(IComponent connectButton, IComponent hideButton, string message, string[] sourceSamples)
        {
            var sourcesImage = BuildSourcesImage(sourceSamples);

            return UI.VStack().S().JustifyContent(ItemJustify.Center).AlignItemsCenter()
                .Children(
                    sourcesImage,
                    UI.TextBlock(message).WS().TextCenter().Secondary().PT(48).PB(16).PL(32).PR(32),
                    connectButton,
                    hideButton
                );
        }

        private static IComponent BuildSourcesImage(string[] sourceSamples)
        {
            // More than five sources are shuffled by sorting on random keys, and five of them are
            // kept, so the sample changes between renders.
            if (sourceSamples.Length > 5)
            {
                var rng = new Random();
                sourceSamples = sourceSamples.OrderBy(r => rng.Next()).Take(5).ToArray();
            }

            // Sources with no image are dropped, so fewer icons than names may be shown.
            var images = sourceSamples.Select(Sources.GetSourceImage).Where(s => !String.IsNullOrEmpty(s)).Select(s => UI.Image(s).Contain().W(24).H(24).Class("home-view-app-icon").MR(12).ML(12)).ToArray();

            for (int i = 0; i < images.Length; i++)
            {
                // Bottom margins follow a sine over half a turn so the row bows upward. Example
                // with five icons: 0, about 11.3, 16, about 11.3 and 0 px.
                var angle = Math.PI * i / (images.Length - 1);
                var img = images[i];
                img.MB((16 * Math.Sin(angle)).px());
            }

            return UI.Class(UI.VStack(), "home-view-app-icons").WS().AlignItemsCenter()
                    .Children(
                        UI.HStack().WS().NoWrap().JustifyContent(ItemJustify.Center).AlignItems(ItemAlign.End)
                                    .Children(images),
                        UI.Icon(UIcons.PlugDesign, size: TextSize.Small).PT(16).PB(24),
                        UI.Image(App.LogoURL).W(32).H(32).Contain()
                    );
        }

        /// <summary>
        /// Calendar panel. When calendar tasks exist and the calendar is the only visible panel,
        /// the greeting is collapsed and the full calendar view fills the space; with other panels
        /// visible, only today's events are shown.
        /// </summary>
        private IComponent CreateRecentActivity_Calendar(SearchAreaPosition searchAreaPosition, Action markHidden, bool onlyCalendar)
        {
            IComponent title = UI.HubTitle("Today".t(), () => Router.Navigate("#/calendar"));

            title.Render().style.marginLeft = "-8px";

            IComponent btnHide = markHidden == null ? UI.Empty() : UI.Button("Hide".t()).MinWidth(180.px()).OnClick(() => markHidden());

            if (App.InterfaceSettings.CalendarTasks.Any())
            {
                if (onlyCalendar)
                {
                    _welcome.Collapse();
                    
                    return new CalendarsView(new Parameters());
                }

                return UI.VStack().S()
                    .Children(title, CalendarsView.RenderToday());
            }

            // No calendar task is configured, so the panel shows a connect prompt and RefreshGrid
            // accounts for it.
            _container.Class("home-view-has-connect-calendar");

            RefreshGrid();
            
            return CreateConnectAppsMessage(UI.ConnectCalendar(), btnHide,
                message: "Connect a calendar to see your daily events here".t(), 
                sourceSamples: new[] { "Outlook", "Google Calendar" }
            );
        }

        /// <summary>
        /// Builds the preference-driven panel grid inside a synchronous defer that can be re-run.
        /// If an exception is thrown while setting it up, the error is logged and the connect-apps
        /// prompt is shown instead.
        /// </summary>
        private IComponent CreateRecentActivity()
        {
            try
            {
                double debounce = 0;
                IDefer contentDefer = null;

                // Rebuilds the grid at once and saves the preferences 500 ms after the last call,
                // so several quick hides cause one save.
                void refresh()
                {
                    contentDefer?.Refresh();
                    window.clearTimeout(debounce);

                    debounce = window.setTimeout(_ =>
                    {
                        API.Desktop.SetRecentHomeViewPreferences(App.InterfaceSettings.RecentHomeViewPreferences).FireAndForget();
                    }, 500);
                }

                contentDefer = UI.DeferSync(() =>
                {
                    var elements = App.InterfaceSettings.RecentHomeViewPreferences;

                    if (elements != null)
                    {
                        // With several elements: hidden ones get 0px, ones with no stored width
                        // get 140px for the calendar or one fraction otherwise, and the rest use
                        // their stored width. A single element gets one fraction unless hidden.
                        var widths = (elements.Length > 1 ? elements.Select(e => e.Hidden ? 0.px() : ((e.Width == null) ? (e.Type == HomeViewElementType.RecentActivityCalendar ? 140.px() : UnitSize.Fraction(1)) : e.Width.ToUnitSize())).ToArray() : elements.Select(e => e.Hidden ? 0.px() : UnitSize.Fraction(1)).ToArray());

                        var grid = UI.Grid(widths).Class("home-view-grid").S();
                        // These are stored before any panel renders, because panels call
                        // RefreshGrid while they are being built.
                        _grid = grid;
                        _gridSizes = widths;
                        _elements = elements;

                        var count = 0;

                        foreach (var element in elements)
                        {
                            // With at most one hidden element every panel is Full. Otherwise the
                            // first element in list order is Left and the rest are Right; hidden
                            // elements still advance the counter.
                            var pos = (elements.Count(e => e.Hidden) <= 1) ? SearchAreaPosition.Full : (count == 0 ? SearchAreaPosition.Left : SearchAreaPosition.Right);

                            count++;

                            var rendered = element.Hidden ? UI.Empty() : RenderedHomeViewElement(element.Type, pos, () =>
                                {
                                    // Hides the matching preference by type in the live settings,
                                    // then rebuilds and saves through refresh.
                                    if (App.InterfaceSettings.RecentHomeViewPreferences.TryGetFirst(e => e.Type == element.Type, out var found))
                                    {
                                        found.Hidden = true;
                                        refresh();
                                    }
                                }, elements.Where(e => e != element).All(e => e.Hidden));

                            // Hidden elements add their nothing-recent class, so RefreshGrid
                            // zeroes their columns just as it does for empty panels.
                            if (element.Hidden)
                            {
                                switch (element.Type)
                                {
                                    case HomeViewElementType.RecentActivityInbox:
                                        _container.Class("home-view-has-no-recent-inbox");
                                        break;
                                    case HomeViewElementType.RecentProjectFiles:
                                        _container.Class("home-view-has-no-recent-files");
                                        break;
                                    case HomeViewElementType.RecentActivityFeeds:
                                        _container.Class("home-view-has-no-recent-feeds");
                                        break;
                                    case HomeViewElementType.RecentActivityCalendar:
                                        _container.Class("home-view-has-no-recent-calendar");
                                        break;
                                }
                            }

                            grid.Add(rendered);
                        }

                        grid.Fade();
                        // One final sizing pass after all panels are added, in case none of them
                        // triggered a refresh.
                        RefreshGrid();

                        return grid;
                    }

                    // Without stored preferences, the connect-apps prompt is shown instead of a
                    // grid.
                    return EmptyApp();
                });

                return contentDefer;
            }
            catch (Exception ex)
            {
                console.error(ex, "failed to render home view");
                return EmptyApp();
            }
        }

        /// <summary>
        /// Full-page prompt listing the benefits and a connect button; the fourth bullet about the
        /// command bar appears only on desktop.
        /// </summary>
        static IComponent EmptyApp()
        {
            return UI.VStack().S().AlignItemsCenter().JustifyContent(ItemJustify.Center).Children(
                    UI.EmptyBenefits(
                        headline: "Connect your apps to get started".t(),
                        image: "./assets/img/icons/apps.svg",
                        bullet1: "Be more productive with faster access, less switching".t(),
                        bullet2: "Organize all your data across apps".t(),
                        bullet3: "Search everything in one place".t(),
                        bullet4: App.IsDesktopApp ? "Quickly access your information from the command bar".t() : null,
                        UI.ConnectApps(),
                        icon1: UIcons.CheckDesignTick,
                        icon2: UIcons.CheckDesignTick,
                        icon3: UIcons.CheckDesignTick,
                        icon4: UIcons.CheckDesignTick,
                        color1: "var(--tss-success-background-color)",
                        color2: "var(--tss-success-background-color)",
                        color3: "var(--tss-success-background-color)",
                        color4: "var(--tss-success-background-color)"
                    )
                );
        }

        /// <summary>
        /// Returns the cached recent searches, fetching up to 50 saved queries sorted by modified
        /// time on the first call or when forced.
        /// </summary>
        internal static async Task<SearchResult> LoadRecentSearchesAsync(bool force = false)
        {
            if ((_lastRecentSearches == null) || force)
            {
                _lastRecentSearches = await API.Search.GetAsync(new SearchRequest("").SetBeforeTypesFacet("_SearchQuery").WithSortMode(SortModeEnum.Modified), 1, 50);
            }

            return _lastRecentSearches;
        }

        /// <summary>
        /// Rendering delegates to the container, which already holds the search area and every
        /// layout built from it.
        /// </summary>
        public HTMLElement Render() => _container.Render();
    }
}
