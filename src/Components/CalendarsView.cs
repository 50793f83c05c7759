/*
 * Builds the calendar screens: a full page with navigation, view switching and a per-calendar
 * visibility picker, a compact today-only panel, and an inline day view centred on one event. Each
 * variant first loads the FullCalendar library. It then goes through FetchAndDrawCalendar, which
 * reads the user's calendar preferences and calendar list and builds one event source per
 * calendar. Each source fetches its events lazily for whatever date range FullCalendar requests,
 * and clicks on events and empty slots are wired to a details modal and a new-event editor.
 * Calendar colors are adapted to the current light or dark theme and cached in static maps that
 * are emptied whenever the theme flips. The full page also refetches or refreshes on websocket
 * messages about calendar updates and data task status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using static H5.Core.dom;
using static H5.Core.es5;
using Mosaik.API;
using static Mosaik.API.Aggregated;
using Mosaik.Components.Nodes;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop.FullCalendar;
using Mosaik.FrontEnd.Helpers;
using Mosaik.Helpers;
using Mosaik.Helpers.JS;
using Mosaik.Schema;
using Mosaik.Views;
using Tesserae;
using TNT;
using UID;

namespace Mosaik.Components
{
    using UI = Tesserae.UI;

    /// <summary>
    /// Routed page component: the constructor only sets up a deferred build, and Render hands out
    /// whatever that deferred component renders.
    /// </summary>
    public class CalendarsView : IComponent
    {
        /// <summary>
        /// Deferred wrapper around the page built by CreateAsync; it is created once per instance
        /// in the constructor.
        /// </summary>
        private readonly IComponent _container;

        public CalendarsView(Parameters state)
        {
            // An optional "uid" route parameter narrows the page to one app's calendars; without
            // it, or with a null state, the empty UID is used, which later code treats as "show
            // everything".
            UID128 onlyThisApp = state != null && state.TryGetValue("uid", out string onlyThisAppStr) ? new UID128(onlyThisAppStr) : UID128.Empty;

            // The build is deferred because the library load and API calls are asynchronous; the
            // constructor returns immediately.
            _container = UI.Defer(async () => await CreateAsync(onlyThisApp)).S();

            // Records one view of the calendars page each time the component is constructed.
            UserSignals.LogUserSignal(Signals.SEE_CALENDARS, 1);
        }

        /// <summary>
        /// Assembles the hub page: header buttons (calendar picker, sync, settings), tutorial tips,
        /// and a deferred section holding the actual calendar. The sync button depends on a list of
        /// task UIDs fetched in the background, and it needs the calendar section to exist before
        /// it can refresh it.
        /// </summary>
        private async Task<IComponent> CreateAsync(UID128 onlyThisApp)
        {
            // FullCalendar must be loaded before FetchAndDrawCalendar constructs a calendar, so
            // this await comes first.
            await ExternalLibraries.LoadFullCalendarAsync();

            // Declared before the sync button's callback so the lambda can capture it; it is
            // assigned further down, and the null-conditional call covers a click that lands
            // before the assignment.
            IDefer refreshContainer = null;

            // The eye button has no behaviour of its own; FetchAndDrawCalendar attaches the
            // calendar picker to it as a tooltip in the full-page case.
            var btnSelectCalendars = UI.Button("").SetIcon(UIcons.Eye).Class("space-command-icon-only").NoMinSize();

            // Starts as an empty array, so the sync button first renders with no task UIDs and is
            // rebuilt by DeferSync once the background fetch sets the real list.
            var calendarTaskUIDsLazy = new SettableObservable<ReadOnlyArray<UID128>>(new ReadOnlyArray<UID128>());

            // Runs without being awaited so the page does not wait on the task-UID request.
            Task.Run(async () =>
            {
                var calendarTaskUIDs = await Mosaik.API.Calendar.ListCalendarTaskUIDs();
                // When the page is narrowed to one app and that app owns calendar tasks, the sync
                // button tracks only that app's task. If the app is not in the list, all task UIDs
                // are kept.
                if (!UID128.IsNull(onlyThisApp) && calendarTaskUIDs.Contains(onlyThisApp))
                    calendarTaskUIDs = new ReadOnlyArray<UID128>(onlyThisApp);
                calendarTaskUIDsLazy.Value = calendarTaskUIDs;
            }).FireAndForget();

            // Built once and shared with the header and its tutorial tip below.
            IComponent btnConfig = CreateConfigAppShortcut();

            // The DeferSync child re-runs its factory each time calendarTaskUIDsLazy changes, so a
            // new sync button and a re-registered tip are produced for each UID list.
            var container = Mosaik.UI.HubStack(T.t("Calendar"), "#/calendar", "#/", null,
                btnSelectCalendars,
                UI.DeferSync(calendarTaskUIDsLazy, (cal) =>
                {
                    // After a forced sync, or after a status change of one of these tasks, the
                    // calendar section is rebuilt through refreshContainer. That refetches
                    // preferences, calendars and events.
                    var btnSync = CreateSyncShortcut(cal.ToArray(), () =>
                    {
                        refreshContainer?.Refresh();
                    });
                    // The tip is registered inside the factory because btnSync is a new component
                    // on every rebuild.
                    Tutorial.RegisterTip(UserTips.SET_AUTO_SYNC, btnSync, TutorialItem.Tooltip(
                        T.t("Instant Event Sync"),
                        T.t("Sync new events directly to your calendar with a single click. The app will auto-sync for you on a every few minutes.")), false);
                    return btnSync;
                }),
                btnConfig
                );

            // Tip anchored to the eye button that opens the calendar picker.
            Tutorial.RegisterTip(UserTips.SET_CAL_FILTER, btnSelectCalendars, TutorialItem.Tooltip(
                T.t("Custom Calendar Selection"),
                T.t("Tailor your calendar view to your specific needs. Choose which calendars you want to view, ensuring that you see only the events that matter to you.")), false);


            // Tip anchored to the settings shortcut.
            Tutorial.RegisterTip(UserTips.SET_CAL_PREFFERENCE, btnConfig, TutorialItem.Tooltip(
                T.t("Calendar Configuration"),
                T.t("Take full control of your calendar settings, enabling you to personalize your experience. Adjust display options, notifications, and more to make it truly yours.")), false);

            // Holding this Defer is what lets the sync callback rebuild the whole calendar section
            // on demand.
            refreshContainer = UI.Defer(async () =>
            {
                // Passes onlyThisApp so the calendar list and the default-calendar choice for new
                // events are limited to that app.
                IComponent c = await FetchAndDrawCalendar(btnSelectCalendars, onlyThisApp: onlyThisApp);
                return c;
            }).S();

            // Adds the calendar as the hub's body section, after the header buttons have been set
            // up.
            container.Section(refreshContainer, true);

            return container;
        }

        /// <summary>
        /// Compact day view of today's events, with no navigation or view buttons. It returns an
        /// empty component when there are no calendars, rather than the onboarding panel.
        /// </summary>
        public static IComponent RenderToday()
        {
            return UI.Defer(async () =>
            {
                await ExternalLibraries.LoadFullCalendarAsync();

                // Needed only to fill FetchAndDrawCalendar's parameter; the today branch never
                // attaches the picker to it.
                var btnSelectCalendars = UI.Button("").SetIcon(UIcons.Eye).Class("space-command-icon-only").NoMinSize();

                var c = await FetchAndDrawCalendar(btnSelectCalendars, onlyToday: true);

                return c;
            }).S();
        }

        /// <summary>
        /// Shared click handler for calendar events; it opens the event modal without awaiting it
        /// so FullCalendar's click handling returns at once.
        /// </summary>
        internal static void OnEventClick(CalendarEventImported eventData)
        {
            _CalendarEventRenderer.ShowCalendarEventModal(eventData).FireAndForget();
        }

        /// <summary>
        /// Day view positioned on the given event's start, used to show an event in context. Like
        /// RenderToday, it renders empty when there are no calendars.
        /// </summary>
        public static IComponent RenderInlineEvent(CalendarEventImported calendarEventImported)
        {
            return UI.Defer(async () =>
            {
                await ExternalLibraries.LoadFullCalendarAsync();

                // Placeholder argument; the forEvent branch of FetchAndDrawCalendar does not use
                // the picker button.
                var btnSelectCalendars = UI.Button("").SetIcon(UIcons.Eye).Class("space-command-icon-only").NoMinSize();
                var c = await FetchAndDrawCalendar(btnSelectCalendars, forEvent: calendarEventImported);

                return c;
            }).S();
        }

        /// <summary>
        /// Computes the ISO-8601 week number in local time; the passed Date is changed in place by
        /// setHours and setDate. Example: a Sunday has getDay 0, so (0+6)%7 is 6 and the date moves
        /// 3-6 = -3 days, back to that week's Thursday.
        /// </summary>
        internal static int GetWeek(Date date)
        {
            // Clearing the time keeps the day difference below close to a whole number of days.
            date.setHours(0, 0, 0, 0);
            // Thursday in current week decides the year.
            date.setDate(date.getDate() + 3 - (date.getDay() + 6) % 7);
            // January 4 is always in week 1.
            Date jan4 = new Date(date.getFullYear(), 0, 4);
            // Adjust to Thursday in week 1 and count number of weeks from date to week1.
            return 1 + (int)H5.Core.es5.Math.round(((date.getTime() - jan4.getTime()) / 86400000
                              - 3 + (jan4.getDay() + 6) % 7) / 7);
        }

        /// <summary>
        /// Returns the Monday of an ISO week, working in UTC. Example: for week 1 with January 4 on
        /// a Wednesday, DayOfWeek is 3, (3+6)%7 is 2, and stepping back two days gives Monday.
        /// </summary>
        Date GetMondayFromWeek(int year, int week)
        {
            // January 4 is always in the ISO week 1
            DateTimeOffset jan4 = new DateTimeOffset(year, 1, 4, 0, 0, 0, TimeSpan.Zero);

            // Any day inside the target week is enough, since the next line snaps back to that
            // week's Monday.
            DateTimeOffset d = jan4.AddDays((week - 1) * 7);
            // (DayOfWeek+6)%7 counts days since Monday: Sunday (0) gives 6 and Monday (1) gives 0.
            return (d.AddDays(-(((int)d.DayOfWeek + 6) % 7))).ToJSDate();
        }

        /// <summary>
        /// Builds a refresh icon tied to the given data tasks. A click forces a server sync, runs
        /// the callback, and then subscribes the button to task status messages, so later status
        /// changes of these tasks run the callback again.
        /// </summary>
        private static IComponent CreateSyncShortcut(UID128[] taskUIDs, Action afterClickAction)
        {
            return SpaceView.SpaceCommandRefreshIcon(taskUIDs, async (b) =>
            {
                // The callback runs only after ForceSync completes, so the refreshed calendar
                // reflects the sync request.
                await Mosaik.API.Calendar.ForceSync();
                afterClickAction?.Invoke();

                // The subscription is tied to the button b. The message body is read as a task
                // UID, and only the listed tasks trigger a refresh.
                Mosaik.API.Websocket.Subscribe(b, SocketMsgType.DataTaskStatusChanged, (msg) =>
                {
                    if (taskUIDs.Contains(new UID128(msg)))
                        afterClickAction?.Invoke();
                });
            }, DataTaskStatus.DataTaskStatusUILocation.RefreshButton);
        }

        /// <summary>
        /// Settings shortcut that routes to the calendar section of the preferences page.
        /// </summary>
        private static IComponent CreateConfigAppShortcut()
        {
            return SpaceView.SpaceCommandIcon(UIcons.Settings, null, T.t("Manage"), () =>
            {
                Router.Navigate(DefaultRoutes.Preferences.Open("calendar"));
            });
        }

        /// <summary>
        /// Theme seen by the last AdaptColor call. It starts false, so the first call in a dark
        /// theme clears the still-empty caches.
        /// </summary>
        static bool WasDark = false;
        /// <summary>
        /// Caches shared by every calendar view: input color string to adapted background hex, and
        /// the same for text color below. Both are emptied when the theme changes.
        /// </summary>
        static Dictionary<string, string> _bgcolorMap = new Dictionary<string, string>();
        static Dictionary<string, string> _fgcolorMap = new Dictionary<string, string>();

        /// <summary>
        /// Picks a calendar's fill color. With no color, a light color is derived from the calendar
        /// UID. With a "**auto" prefix, a darker or lighter color is derived from the whole string
        /// depending on the theme. Any other value is an explicit color passed through AdaptColor.
        /// </summary>
        public static string GetCalendarBackgroundColor(CalendarData c)
        {
            if (String.IsNullOrWhiteSpace(c.Color))
            {
                return Colors.LighterFor((string)c.UID);
            }
            else if (c.Color.StartsWith("**auto"))
            {
                if (UI.Theme.IsDark)
                    return Colors.DarkerFor(c.Color);
                else
                    return Colors.LighterFor(c.Color);
            }
            else
            {
                return AdaptColor(c.Color, isForeground: false);
            }
        }

        /// <summary>
        /// Text color for a calendar, falling back to the theme's text color when none is set.
        /// Either value is adapted to the theme like the background.
        /// </summary>
        public static string GetCalendarTextColor(CalendarData calendar)
        {
            return AdaptColor(String.IsNullOrWhiteSpace(calendar.TextColor) ? ThemeHelper.TextColor : calendar.TextColor, isForeground: true);
        }

        /// <summary>
        /// Keeps the hue and saturation of a color but forces its HSL luminosity to a fixed value
        /// per theme and role. Dark theme gives 255 for text and 100 for fills; light theme gives 0
        /// and 200. Results are cached by the exact input string.
        /// </summary>
        private static string AdaptColor(string textColor, bool isForeground)
        {
            // we clear maps if it needs to swap the colors
            if (UI.Theme.IsDark != WasDark)
            {
                // Updating WasDark before clearing means the caches are emptied once per theme
                // flip, not on every call.
                WasDark = UI.Theme.IsDark;
                _fgcolorMap.Clear();
                _bgcolorMap.Clear();
            }

            // Foreground and background use separate maps because the same input string adapts to
            // different luminosities in each role.
            if (isForeground && _fgcolorMap.TryGetValue(textColor, out string colorCached))
                return colorCached;
            else if (!isForeground && _bgcolorMap.TryGetValue(textColor, out string colorCached2))
                return colorCached2;

            // The string is parsed on each cache miss; cached results skip the parse and
            // conversion entirely.
            Color icolor = Color.FromString(textColor);

            // Converting to HSL isolates luminosity, so the original hue survives the theme
            // adjustment.
            HSLColor hsl = icolor;
            hsl.Luminosity = UI.Theme.IsDark ? (isForeground ? 255 : 100) : (isForeground ? 0 : 200);

            // Computed once, then stored in the map for the role that was asked for.
            string resultHex = hsl.ToHex();

            if (isForeground)
                _fgcolorMap[textColor] = resultHex;
            else
                _bgcolorMap[textColor] = resultHex;

            // Calls made after a theme flip recompute and refill the cache against the new theme.
            return resultHex;
        }

        /// <summary>
        /// Shared builder for all three variants, where onlyToday and forEvent choose the layout.
        /// It fetches preferences and calendars and builds lazy event sources and the FullCalendar
        /// instance. It wires creation of new events, and only in the full-page case adds the
        /// header controls, the calendar picker and the websocket refetch.
        /// </summary>
        private static async Task<IComponent> FetchAndDrawCalendar(Button btnSelectCalendars, UID128 onlyThisApp = null, bool onlyToday = false, CalendarEventImported forEvent = null)
        {
            // Preferences supply the first day of the week and the default calendar per app, which
            // the new-event editor uses below.
            CalendarPreferences calendarPreferences = await Mosaik.API.Desktop.GetCalendarPreferences();

            var firstDayOfWeek = calendarPreferences.FirstDayOfWeek;

            // FullCalendar draws into this element's DOM node; ScrollToNow later searches the same
            // node.
            Raw calendarContainer = UI.Raw().S();

            CalendarData[] calendars = await Mosaik.API.Calendar.ListCalendar();
            if (!UID128.IsNull(onlyThisApp))
            {
                // Keeps only calendars whose owning task is the requested app.
                calendars = calendars.Where(c => onlyThisApp.Equals(c.TaskUID)).ToArray();
            }

            // With no calendars, the today and inline views render nothing, while the full page
            // shows the onboarding panel instead.
            if (calendars == null || !calendars.Any())
            {
                if (onlyToday)
                    return UI.Empty();

                if (forEvent != null)
                    return UI.Empty();

                return EmptyCalendars();
            }

            // Root returned to the caller; children are added per variant, and the websocket
            // subscription is tied to it.
            Stack container = UI.VStack().S();

            // Visible set, seeded from calendars not marked Hidden. The picker toggles it, and
            // OnSelect prefers it when choosing a default.
            HashSet<UID128> selectedCalendars = new HashSet<UID128>(calendars.Where(c => !c.Hidden).Select(c => c.UID));

            // One source is built for every calendar, hidden ones included, so the picker can
            // later add a prebuilt source without rebuilding it.
            FullCalendarEventSource[] eventSources = calendars.Select(c =>
            {
                // Colors are computed once per source build; events reuse them unless their own
                // color id overrides them.
                string color = GetCalendarBackgroundColor(c);
                string textColor = GetCalendarTextColor(c);

                // An empty map stands in for missing metadata, so the per-event lookups simply
                // miss.
                var meta = c.Metadata ?? new Dictionary<string, string>();

                return new FullCalendarEventSource()
                {
                    UID = c.UID,
                    id = (string)c.UID,
                    color = color,
                    textColor = textColor,
                    events = (fetchInfo, onSuccess, onFailure) =>
                    {
                        // FullCalendar expects a callback, so the async fetch runs detached and
                        // reports through onSuccess or onFailure.
                        Task.Run(async () =>
                        {
                            try
                            {
                                // Requests only the range FullCalendar is showing, converted to
                                // UTC, so navigating triggers a new fetch per calendar.
                                var events = await Mosaik.API.Calendar.ListCalendarEvents(
                                    c.UID,
                                    fetchInfo.start.ToUTCDateTimeOffset(),
                                    fetchInfo.end.ToUTCDateTimeOffset());

                                // Each API event becomes a FullCalendar event, with the original
                                // record kept in extendedProps for the click modal.
                                onSuccess(events.Select(e =>
                                {
                                    // These default to the calendar colors and are replaced only
                                    // when the metadata holds both a "BG." and an "FG." entry for
                                    // the event's color id. If either is missing, both keep the
                                    // calendar colors.
                                    var eventColor = color;
                                    var eventTextColor = textColor;

                                    // we may need to customize the visuals for each event depending on the customization made in the app side. E.g, specific color diff for each event.
                                    if (!string.IsNullOrEmpty(e.ColorId)
                                        && meta.TryGetValue("BG." + e.ColorId, out string eventBgColor)
                                        && meta.TryGetValue("FG." + e.ColorId, out string eventFgColor))
                                    {
                                        // Per-event colors go through the same theme adaptation
                                        // and caches as calendar colors.
                                        eventColor = AdaptColor(eventBgColor, isForeground: false);
                                        eventTextColor = AdaptColor(eventFgColor, isForeground: true);
                                    }

                                    // Events shown as free use the theme's secondary colors for
                                    // text and fill, but the border keeps the calendar or event
                                    // color so the source stays recognisable.
                                    return new FullCalendarEvent()
                                    {
                                        title = e.Name,
                                        id = (string)e.UID,
                                        start = e.StartUtc.ToJSDate(),
                                        end = e.EndUtc.ToJSDate(),
                                        extendedProps = e,
                                        allDay = e.IsAllDay,
                                        textColor = e.ShowAs == EventShowAs.FREE ? "var(--tss-secondary-foreground-color)" : eventTextColor,
                                        backgroundColor = e.ShowAs == EventShowAs.FREE ? "var(--tss-secondary-background-color)" : eventColor,
                                        borderColor = eventColor,
                                    };
                                }).ToArray());
                            }
                            catch (Exception ex)
                            {
                                // FullCalendar is told about the failure before the exception is
                                // rethrown inside the detached task.
                                onFailure(ex.Message);
                                throw;
                            }
                        }).FireAndForget();
                    }
                };
            }).ToArray();

            // The today and inline variants start in day mode, and the full page starts in week
            // mode. Only the full page can change it.
            SettableObservable<CalendarViewMode> viewMode = new SettableObservable<CalendarViewMode>(onlyToday || forEvent != null ? CalendarViewMode.Day : CalendarViewMode.Week);

            // Stays null except for the inline variant, so the other views use FullCalendar's
            // default scroll position.
            Date scrollTime = null;

            if (forEvent != null)
            {
                // Starts the scroll one hour before the event so some context above it is visible.
                scrollTime = forEvent.StartUtc.ToJSDate();
                scrollTime.setHours(scrollTime.getHours() - 1);
            }
            
            // Opens on now, or on the event's start in the inline case. Only sources of visible
            // calendars are passed initially; the others wait in eventSources for the picker.
            FullCalendar fullCalendar = new FullCalendar(
                    calendarContainer.Render(),
                    forEvent == null ? Date.now() : forEvent.StartUtc.ToJSDate().getTime(),
                    FullCalendar.FullCalendarViewType.timeGrid,
                    (onlyToday || forEvent != null) ? FullCalendar.FullCalendarViewScope.Day : FullCalendar.FullCalendarViewScope.Week,
                    eventSources.Where(e => selectedCalendars.Contains(e.UID)).ToArray(),
                     ((int)firstDayOfWeek),
                     onlyToday == false && forEvent == null,
                     scrollTime);

            // Holds the visible range title and feeds the title text in the header. It is set by
            // refreshText.
            SettableObservable<string> currentTitle = new SettableObservable<string>();

            // Event clicks open the details modal in every variant.
            fullCalendar.OnEventClick += OnEventClick;
            // Selecting an empty time range opens the new-event editor. Only calendars that allow
            // adding are offered.
            fullCalendar.OnSelect += data =>
            {
                UID128 selectedCalendarUID;
                // Only calendars that allow adding events are candidates for the default and for
                // the editor's list.
                CalendarData[] displayCalendars = calendars.Where(c => c.UserCanAdd).ToArray();
                CalendarData selectedCalendar = null;

                // First choice: the default calendar saved for this app, if the page is narrowed
                // to an app and that calendar is writable.
                if (!UID128.IsNull(onlyThisApp) && calendarPreferences.DefaultCalendar.TryGetValue(onlyThisApp, out selectedCalendarUID)
                    && displayCalendars.TryGetFirst(c => c.UID.Equals(selectedCalendarUID), out CalendarData foundCal))
                    selectedCalendar = foundCal;

                if (selectedCalendar == null)
                {
                    // Second choice: scans every saved default. There is no break, so a later
                    // match replaces an earlier one and the last writable default wins.
                    foreach (var defaultCalendarUID in calendarPreferences.DefaultCalendar.Values)
                    {
                        if (displayCalendars.TryGetFirst(c => c.UID.Equals(defaultCalendarUID), out CalendarData foundCal2))
                            selectedCalendar = foundCal2;
                    }
                }

                if (selectedCalendar == null)
                {
                    // Third choice: the first writable calendar that is currently visible. The
                    // last fallback is any writable calendar, or null when there are none.
                    selectedCalendar = displayCalendars.Where(c => selectedCalendars.Contains(c.UID) && c.UserCanAdd).TryGetFirst(out CalendarData firstSelectedCalendarCanAddEvents) ? firstSelectedCalendarCanAddEvents : null;
                    selectedCalendar = selectedCalendar ?? (displayCalendars.TryGetFirst(out CalendarData firstCalendarCanAddEvents) ? firstCalendarCanAddEvents : null);
                }

                CalendarEventEditor calendarEventEditor = new CalendarEventEditor();
                calendarEventEditor.ShowCreateNew(
                    data.start.ToUTCDateTimeOffset(), data.end.ToUTCDateTimeOffset(), data.allDay, displayCalendars, selectedCalendar, () =>
                    {
                        // After the editor saves, events are refetched so the new event appears
                        // without a full rebuild.
                        fullCalendar.RefetchEvents();
                    },
                    calendarPreferences.FirstDayOfWeek);
            };

            // The today panel gets the calendar only, with the column header hidden by CSS class.
            if (onlyToday)
            {
                container.Add(calendarContainer.PL(8).PR(8).Grow(1).WS().Class("fc-no-col-header"));

                // Scrolling has to wait for mounting, because the now-indicator element only
                // exists once the calendar is in the DOM.
                container.WhenMounted(() =>
                {
                    ScrollToNow(calendarContainer);
                });
            }
            else
            {
                // The inline event view uses the same bare layout as the today panel.
                if (forEvent != null)
                {
                    container.Add(calendarContainer.PL(8).PR(8).Grow(1).WS().Class("fc-no-col-header"));

                    container.WhenMounted(() =>
                    {
                        // ScrollToNow looks for the current-time indicator, so in this view it
                        // scrolls to now only if that indicator is rendered.
                        ScrollToNow(calendarContainer);
                    });
                }
                else
                {
                    // The today button icon shows the current day of the month as two digits. The
                    // two squares below are shown only when the view does not contain now.
                    HTMLDivElement todayDate = UI.Div(UI._("today-date", t: DateTimeOffset.Now.Day.ToString("00")));
                    HTMLDivElement todaySquare1 = UI.Div(UI._("today-square-1"));
                    HTMLDivElement todaySquare2 = UI.Div(UI._("today-square-2"));

                    HTMLDivElement todayIcon = UI.Div(UI._("today-icon"), todaySquare1, todaySquare2, todayDate);

                    // Updates the title and the today icon from the current FullCalendar view. It
                    // is run after rendering, navigation, view changes and mounting, so the icon
                    // state follows whichever range is shown.
                    Action refreshText = () =>
                    {
                        // With no view yet, the title becomes null.
                        currentTitle.Value = fullCalendar.View?.title;

                        var now = DateTimeOffset.Now;
                        if (fullCalendar.View != null)
                        {
                            // check if today is in the week range
                            var viewStart = fullCalendar.View.currentStart.ToUTCDateTimeOffset();
                            var viewEnd = fullCalendar.View.currentEnd.ToUTCDateTimeOffset();
                            // Strict comparisons: the icon counts as "in range" only strictly
                            // between the view's start and end.
                            if (now > viewStart && now < viewEnd)
                            {
                                // Inside the range, the icon is drawn flat with the stacked
                                // squares hidden.
                                todayDate.style.transform = "";
                                todaySquare1.style.display = "none";
                                todaySquare2.style.display = "none";
                            }
                            else
                            {
                                todaySquare1.style.display = "";
                                todaySquare2.style.display = "";
                                // Past the visible range the icon tilts one way and before it the
                                // other, which hints at which direction "today" lies.
                                if (now > viewEnd)
                                {
                                    todayDate.style.transform = "rotate(8deg)";
                                    todaySquare1.style.transform = "rotate(-2deg) translateX(-3px) translateY(-1px) scale(0.9)";
                                    todaySquare2.style.transform = "rotate(-5deg) translateX(-7px) scale(0.7)";
                                }
                                else
                                {
                                    todayDate.style.transform = "rotate(-8deg)";
                                    todaySquare1.style.transform = "rotate(2deg) translateX(3px) translateY(-1px) scale(0.9)";
                                    todaySquare2.style.transform = "rotate(5deg) translateX(7px) scale(0.7)";
                                }
                            }
                        }
                        else
                        {
                            todayDate.style.transform = "";
                            todaySquare1.style.display = "none";
                            todaySquare2.style.display = "none";
                        }
                    };

                    // Keeps the icon and title in step with every render FullCalendar reports.
                    fullCalendar.OnRendered += () => refreshText();

                    // Jumps back to today's range; refreshText is called directly so the icon
                    // updates right away.
                    Button today = UI.Button("").ReplaceContent(UI.Raw(todayIcon)).LessPadding().OnClick(() =>
                    {
                        fullCalendar.Today();
                        refreshText();
                    });

                    // Picker content: calendars are grouped by their source, each group under its
                    // source icon and name, with a row per calendar.
                    var calendarsSelectorContainer = UI.VStack().W(400).MaxHeight(400.px()).ScrollY().Children(calendars.GroupBy(c => c.Source).Select(cg =>
                    {
                        SourceDisplayData sourceDisplay = Sources.GetSourceDisplay(cg.Key, includeEmpty: true);

                        return UI.VStack().PB(8).Children(

                            UI.HStack().AlignItemsCenter().PT(4).PB(4).PL(4).WS().Children(
                                sourceDisplay.IconOrImageCompoinent(inSpaceCommand: true, showProfileImage: false).W(16).H(16),
                                UI.TextBlock(sourceDisplay.DisplayName).PL(8).W(10).Grow(1).Ellipsis()
                            ),

                            cg.Select(c =>
                            {
                                // Deferred so Refresh can redraw the circle after a toggle. It is
                                // filled when the calendar is in the visible set and hollow
                                // otherwise, tinted with the calendar's event source color.
                                var selectionCircle = UI.Defer(() =>
                                {
                                    return ((IComponent)UI.Icon(selectedCalendars.Contains(c.UID) ? "fas fa-circle" : "far fa-circle",
                                    TextSize.SmallPlus, eventSources.TryGetFirst(src => src.id.Equals((string)c.UID), out FullCalendarEventSource result) ? result.color : "var(--tss-default-background-color)")).AsTask();
                                });

                                return UI.HStack().PL(24).WS().PT(4).Children(
                                    UI.Button("").WS().LessPadding().ReplaceContent(
                                        UI.HStack().WS().AlignItemsCenter().Children(
                                         selectionCircle,
                                            
                                        UI.TextBlock(c.DisplayName).TextLeft().PL(8).W(10).Grow(1).Ellipsis()
                                        )
                                        ).OnClick((cb, e) =>
                                    {
                                        // Showing adds the prebuilt source to FullCalendar and
                                        // saves the calendar as not hidden. Hiding removes the
                                        // live source found by id and saves it as hidden.
                                        if (!selectedCalendars.Contains(c.UID))
                                        {
                                            // The prebuilt source is looked up by id; if none
                                            // exists, the calendar stays unselected.
                                            if (eventSources.TryGetFirst(src => src.id.Equals((string)c.UID), out var eventSource))
                                            {
                                                selectedCalendars.Add(c.UID);
                                                fullCalendar.AddEventSource(eventSource);
                                                // Visibility is persisted without awaiting, so the
                                                // picker reacts immediately.
                                                Mosaik.API.Calendar.ChangeVisibility(c.UID, false).FireAndForget();
                                            }
                                        }
                                        else
                                        {
                                            selectedCalendars.Remove(c.UID);
                                            // Gets the source instance currently inside
                                            // FullCalendar, which is the one that must be removed.
                                            var eventSource = fullCalendar.GetEventSourceById(c.UID);
                                            eventSource.remove();
                                            Mosaik.API.Calendar.ChangeVisibility(c.UID, true).FireAndForget();
                                        }

                                        // Redraws only this row's circle to reflect the new
                                        // selection.
                                        selectionCircle.Refresh();
                                    }, true)
                                );
                            })
                        );
                    }));

                    // The picker opens as an interactive tooltip under the eye button, so clicks
                    // inside it do not close it.
                    btnSelectCalendars.Tooltip(calendarsSelectorContainer, interactive: true, placement: TooltipPlacement.Bottom, delayHide: 250, maxWidth: 500);

                    // Each view button only sets viewMode; the observer below switches the
                    // calendar and the highlighting.
                    Button viewDay = UI.Button("").SetIcon(UIcons.CalendarDay).LessPadding().OnClick(() => viewMode.Value = CalendarViewMode.Day).Tooltip(T.t("Day View"));
                    Button viewWeek = UI.Button("").SetIcon(UIcons.CalendarWeek).LessPadding().OnClick(() => viewMode.Value = CalendarViewMode.Week).Tooltip(T.t("Week View"));
                    Button viewMonth = UI.Button("").SetIcon(UIcons.CalendarDays).LessPadding().OnClick(() => viewMode.Value = CalendarViewMode.Month).Tooltip(T.t("Month View"));
                    Button viewList = UI.Button("").SetIcon(UIcons.CalendarLines).LessPadding().OnClick(() => viewMode.Value = CalendarViewMode.List).Tooltip(T.t("Events List"));

                    // Matches the initial week view, since the observer below reacts only to later
                    // changes.
                    viewWeek.SemiBold();

                    Tutorial.RegisterTip(UserTips.SET_CAL_VIEW, viewList, TutorialItem.Tooltip(
                        T.t("Calendar View Options"),
                        T.t("Navigate your schedule efficiently with a range of view options. Choose between day, week, month, or list views to suit your preference and stay organized.")), false);

                    // Clears the bold style on all four buttons, switches FullCalendar to the
                    // matching type and scope, then bolds the chosen button. The list view covers
                    // a month.
                    viewMode.ObserveFutureChanges(vm =>
                    {
                        viewDay.Regular();
                        viewWeek.Regular();
                        viewMonth.Regular();
                        viewList.Regular();
                        switch (vm)
                        {
                            case CalendarViewMode.Day:
                                fullCalendar.ChangeView(FullCalendar.FullCalendarViewType.timeGrid, FullCalendar.FullCalendarViewScope.Day);
                                viewDay.SemiBold();
                                break;
                            case CalendarViewMode.Week:
                                fullCalendar.ChangeView(FullCalendar.FullCalendarViewType.timeGrid, FullCalendar.FullCalendarViewScope.Week);
                                viewWeek.SemiBold();
                                break;
                            case CalendarViewMode.Month:
                                fullCalendar.ChangeView(FullCalendar.FullCalendarViewType.dayGrid, FullCalendar.FullCalendarViewScope.Month);
                                viewMonth.SemiBold();
                                break;
                            case CalendarViewMode.List:
                                fullCalendar.ChangeView(FullCalendar.FullCalendarViewType.list, FullCalendar.FullCalendarViewScope.Month);
                                viewList.SemiBold();
                                break;
                        }

                        // A view change alters the visible range, so the title and icon are
                        // recomputed.
                        refreshText();
                    });

                    // Redraws the centred title whenever currentTitle changes.
                    var titleDefer = UI.Defer(currentTitle, (title) => ((IComponent)UI.TextBlock(title).TextCenter().NoWrap().SemiBold()).AsTask()).W(300.px());

                    // onlyToday is always false inside this branch, so the tip anchors to the
                    // title.
                    Tutorial.RegisterTip(UserTips.CREATE_CAL_EVENT, onlyToday ? (IComponent)calendarContainer : titleDefer, TutorialItem.Tooltip(
                        T.t("Effortless Event Creation"),
                        T.t("Create new events by clicking on the calendar grid. Plan your schedule with ease and precision.")), false);

                    // Header row of previous, today and next buttons, the title between flexible
                    // spacers, and the view buttons, with the calendar filling the remaining
                    // height.
                    container.Add(UI.VStack().S().Children(
                        UI.HStack().AlignItemsCenter().Children(
                            UI.Button("").SetIcon(UIcons.AngleLeft).LessPadding().OnClick(() =>
                            {
                                // Each navigation step is followed by refreshText so the title and
                                // icon match the new range.
                                fullCalendar.Prev();
                                refreshText();
                            }),
                            today,
                            UI.Button("").SetIcon(UIcons.AngleRight).LessPadding().OnClick(() =>
                            {
                                fullCalendar.Next();
                                refreshText();
                            }),
                            UI.Empty().Grow(1),
                            titleDefer,
                            UI.Empty().Grow(1),
                            viewDay,
                            viewWeek,
                            viewMonth,
                            viewList
                        ),
                           calendarContainer.PT(8).WS().H(1).Grow(1)
                    ));

                    // Any calendar update message makes every source refetch its events for the
                    // current range. The subscription is tied to the container.
                    Mosaik.API.Websocket.Subscribe(container, SocketMsgType.CalendarUpdated, (msg) =>
                    {
                        fullCalendar.RefetchEvents();
                    });

                    // On mount, the title and icon are set from the rendered view, and the page
                    // scrolls to the current time.
                    container.WhenMounted(() =>
                    {
                        refreshText();
                        ScrollToNow(calendarContainer);
                    });
                }
            }

            // The root returned for every non-empty case, whatever the layout.
            return container;
        }

        /// <summary>
        /// Scrolls the current-time arrow into view when one is rendered. Views without a time grid
        /// have no arrow, so nothing happens there.
        /// </summary>
        private static void ScrollToNow(Raw calendarContainer)
        {
            // Searches only inside this calendar's element, so several calendars on one page do
            // not interfere.
            object timeArrowObj = calendarContainer.Render().querySelector(".fc-timegrid-now-indicator-arrow");
            if (timeArrowObj != null)
            {
                ((HTMLElement)timeArrowObj).As<HTMLElement>().scrollIntoViewIfNeeded();
            }
        }

        /// <summary>
        /// Onboarding panel shown when the user has no calendars: four benefit lines with check
        /// icons and success colors, plus the connect-apps control.
        /// </summary>
        private static IComponent EmptyCalendars()
        {
            return UI.VStack().S().AlignItemsCenter().JustifyContent(ItemJustify.Center).Children(

                    Mosaik.UI.EmptyBenefits(T.t("Unify all your calendars"), "./assets/img/icons/calendar.svg",
                        T.t("Access your calendars across all accounts"),
                        T.t("See upcoming events from the command bar"),
                        T.t("Quickly join online meetings from the command bar"),
                        T.t("Connect also your emails for the best experience"), Mosaik.UI.ConnectApps(false),
                        UIcons.Check, UIcons.Check, UIcons.Check, UIcons.Check,
                         "var(--tss-success-background-color)",
                        "var(--tss-success-background-color)",
                        "var(--tss-success-background-color)",
                        "var(--tss-success-background-color)")
              );
        }

        /// <summary>
        /// Renders the deferred page built in the constructor.
        /// </summary>
        public HTMLElement Render() => _container.Render();
    }
}
