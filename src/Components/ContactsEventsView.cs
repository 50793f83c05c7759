/*
 * Shows a calendar of the events linked to one contact or organization. Construction only sets up
 * a deferred build, which loads the FullCalendar library and then draws a toolbar (previous,
 * today, next, a title, and Day/Week/Month/List buttons) above a FullCalendar host. Events come
 * from a single event source that asks the server for the visible date range and hands the results
 * back through FullCalendar's callbacks. The chosen view mode is kept in an observable, and the
 * local RefreshTitle updates the shared title and tilts the today icon after renders, navigation,
 * view changes and mounting. A websocket subscription refetches events when the server reports
 * contact calendar updates.
 */
namespace Mosaik.Components
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using H5;
    using H5.Core;
    using static H5.Core.es5;
    using static H5.Core.dom;
    using Helpers.JS;
    using Schema;
    using Tesserae;
    using UI = Tesserae.UI;
    using UID;
    using API;
    using static FrontEnd.Helpers.DateTimeHelpers;

    public class ContactsEventsView : IComponent
    {
        /// <summary>
        /// Holds the deferred component built in the constructor; Render hands it on, so the
        /// calendar content appears only once the async build finishes.
        /// </summary>
        private readonly IComponent _container;

        public dom.HTMLElement Render()
            {
                return _container.Render();
            }

        public ContactsEventsView(UID128 contactOrOrganizationUID)
        {
            // The async build is wrapped in a deferred component so the constructor returns at
            // once, before the library load and data fetch complete.
            _container = UI.Defer(() => CreateAsync(contactOrOrganizationUID)).S();
        }

        private async Task<IComponent> CreateAsync(UID128 contactOrOrganizationUID)
        {
            // The library has to be loaded before the FullCalendar wrapper is created in
            // FetchAndDrawCalendar.
            await Helpers.ExternalLibraries.LoadFullCalendarAsync();

            return (await FetchAndDrawCalendar(contactOrOrganizationUID)).S();

        }

        private async Task<IComponent> FetchAndDrawCalendar(UID128 contactOrOrganizationUID)
        {
            // The stored first-day preference is passed to FullCalendar one higher, so a stored 0
            // is passed as 1.
            var firstDay = (await User.GetPreferences()).FirstDayOfWeek + 1;

            var calendarContainer = UI.Raw().S().PT(16);

            var container = UI.VStack().S();

            var eventSources = new[]
            {
                new FrontEnd.Desktop.FullCalendar.FullCalendarEventSource
                {
                    UID = contactOrOrganizationUID,
                    id = contactOrOrganizationUID.ToString(),
                    color = "#BDD3FA",
                    textColor = Color.EvalVar("var(--tss-default-foreground-active-color)"),
                    events = (fetchInfo, onSuccess, onFailure) =>
                    {
                        // FullCalendar's events callback is synchronous, so the fetch runs as a
                        // fire-and-forget task and reports back only through onSuccess or
                        // onFailure.
                        TaskEx.FireAndForget(Task.Run(async delegate
                            {
                                try
                                {
                                    // FullCalendar supplies the visible range as JS dates; they
                                    // are converted to UTC so the server query covers that range.
                                    var events = await Calendar.ListCalendarEventsForContactOrOrganization(
                                        contactOrOrganizationUID,
                                        fetchInfo.start.ToUTCDateTimeOffset(),
                                        fetchInfo.end.ToUTCDateTimeOffset());

                                    // extendedProps carries the whole server record, so the
                                    // event-click modal gets the original event data and not just
                                    // the display fields.
                                    onSuccess(events.Select(e => new FrontEnd.Desktop.FullCalendar.FullCalendarEvent
                                    {
                                        title = e.Name,
                                        id = e.UID,
                                        start = e.StartUtc.ToJSDate(),
                                        end = e.EndUtc.ToJSDate(),
                                        extendedProps = e,
                                        allDay = e.IsAllDay
                                    })
                                        .ToArray());
                                }
                                catch (Exception exception)
                                {
                                    // FullCalendar is told of the failure first; the rethrow then
                                    // also faults the fire-and-forget task.
                                    onFailure(exception.Message);
                                    throw;
                                }
                            }));
                    }
                }
            };

            // Starts as List to match the list view the calendar is created with below.
            var viewMode = new SettableObservable<CalendarViewMode>(CalendarViewMode.List);

            var fullCalendar = new FullCalendar(calendarContainer.Render(),
                Date.now(),
                FullCalendar.FullCalendarViewType.list,
                FullCalendar.FullCalendarViewScope.Month,
                eventSources,
                firstDay);

            // Bound to the toolbar title through UI.Defer, so setting Value redraws the title
            // text.
            var currentTitle = new SettableObservable<string>();

            // Today's day of the month is formatted with two digits, so the 5th shows "05"; it is
            // read once, when the view is built.
            var todayDate = UI.Div(UI._("today-date", text: DateTimeOffset.Now.Day.ToString("00")));

            var todaySquare1 = UI.Div(UI._("today-square-1"));

            var todaySquare2 = UI.Div(UI._("today-square-2"));

            var todayIcon = UI.Div(UI._("today-icon"),
                todaySquare1,
                todaySquare2,
                todayDate
                );

            var today = UI.Button("").ReplaceContent(UI.Raw(todayIcon)).LessPadding();

            today.OnClick(() =>
                {
                    fullCalendar.Today();
                    RefreshTitle();
                });

            // Sets the title from the current view, then tilts the today icon when today lies
            // outside the visible range, so the user can see which way to go.
            void RefreshTitle()
            {
                currentTitle.Value = fullCalendar.View?.title;

                var now = DateTimeOffset.Now;

                // Before a view exists, the icon is reset to its upright form with the extra
                // squares hidden.
                if (fullCalendar.View == null)
                {
                    todayDate.style.transform = "";
                    todaySquare1.style.display = "none";
                    todaySquare2.style.display = "none";

                    return;
                }

                var start = fullCalendar.View.currentStart.ToUTCDateTimeOffset();
                var end = fullCalendar.View.currentEnd.ToUTCDateTimeOffset();

                // The comparisons are strict: if now equals start exactly, this test fails, and
                // the code falls through to the "range is ahead" branch at the end.
                if (now > start && now < end)
                {
                    todayDate.style.transform = "";
                    todaySquare1.style.display = "none";
                    todaySquare2.style.display = "none";

                    return;
                }

                todaySquare1.style.display = "";
                todaySquare2.style.display = "";

                // The visible range is already in the past: the date tilts clockwise and the
                // squares shift left.
                if (now > end)
                {
                    todayDate.style.transform = "rotate(8deg)";
                    todaySquare1.style.transform = "rotate(-2deg) translateX(-3px) translateY(-1px) scale(0.9)";
                    todaySquare2.style.transform = "rotate(-5deg) translateX(-7px) scale(0.7)";

                    return;
                }

                // Reached when the range starts after now: the mirror transforms tilt the other
                // way.
                todayDate.style.transform = "rotate(-8deg)";
                todaySquare1.style.transform = "rotate(2deg) translateX(3px) translateY(-1px) scale(0.9)";
                todaySquare2.style.transform = "rotate(5deg) translateX(7px) scale(0.7)";
            }

            // Refreshes after each render, so titles changed by FullCalendar itself are also
            // picked up.
            fullCalendar.OnRendered += RefreshTitle;

            fullCalendar.OnEventClick += eventData =>
            {
                Nodes._CalendarEventRenderer.ShowCalendarEventModal(eventData).FireAndForget();
            };

            var viewDay = UI.Button(TNT.T.t("Day")).LessPadding().OnClick(() => viewMode.Value = CalendarViewMode.Day);

            var viewWeek = UI.Button(TNT.T.t("Week")).LessPadding().OnClick(() => viewMode.Value = CalendarViewMode.Week);

            var viewMonth = UI.Button(TNT.T.t("Month")).LessPadding().OnClick(() => viewMode.Value = CalendarViewMode.Month);

            var viewList = UI.Button(TNT.T.t("List")).LessPadding().OnClick(() => viewMode.Value = CalendarViewMode.List);

            // Bolded by hand because the observer below reacts only to future changes, not to the
            // initial List value.
            viewList.SemiBold();

            // All four buttons are reset to regular first so that only the selected mode ends up
            // bold.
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
                            // The list view is scoped to a month, the same as the calendar's
                            // initial view.
                            fullCalendar.ChangeView(FullCalendar.FullCalendarViewType.list, FullCalendar.FullCalendarViewScope.Month);
                            viewList.SemiBold();
                            break;
                    }

                    // Changing the view changes the visible range and title, so the icon and title
                    // are recomputed.
                    RefreshTitle();
                });

            container.Add(UI.VStack()
                .S()
                .Children(UI.HStack().AlignItemsCenter().Children(
                        UI.Button("").SetIcon(UIcons.Left).LessPadding().OnClick(() =>
                            {
                                // Navigation changes the range without a view-mode change, so the
                                // title is refreshed by hand here and in Next.
                                fullCalendar.Prev();
                                RefreshTitle();
                            }),

                        today,

                        UI.Button("").SetIcon(UIcons.Right).LessPadding().OnClick(() =>
                            {
                                fullCalendar.Next();
                                RefreshTitle();
                            }),

                        UI.Empty().Grow(),

                        UI.Defer(currentTitle,
                                title => UI.TextBlock(title)
                                        .TextCenter()
                                        .NoWrap()
                                        .SemiBold()
                                        .AsTask())
                            .W(300.px()),

                        UI.Empty().Grow(),

                        viewDay,
                        viewWeek,
                        viewMonth,
                        viewList
                    ),

                    calendarContainer.WS().H(1).Grow()));

            // The subscription is tied to the container; each contact calendar update makes
            // FullCalendar ask the event source again for the current range.
            Websocket.Subscribe(container, SocketMsgType.ContactCalendarEventsUpdate,
                _ => fullCalendar.RefetchEvents());

            // Runs once the container is in the DOM, so the title and icon reflect the initial
            // view.
            container.Render().WhenMounted(RefreshTitle);

            return container;
        }
    }
}
