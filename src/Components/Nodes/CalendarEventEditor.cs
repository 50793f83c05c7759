/*
 * Builds the modal used to create a new calendar event or edit an existing one, plus the
 * command-palette flows for changing attendance and deleting events. Show wires every control to
 * one mutable event object: change handlers write into it as the user edits. The footer button
 * sends that object to the calendar API through Create or Update. Recurrence can come from presets
 * in a dropdown or from a separate custom dialog, and the chosen pattern is also rendered as a
 * short sentence. The calendar's first day of week is looked up asynchronously and written back
 * into a local of Show through a callback.
 */
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components.Nodes;
using Mosaik.FrontEnd.Desktop;
using Mosaik.FrontEnd.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tesserae;
using UID;

namespace Mosaik.Components.Nodes
{
    /// <summary>
    /// Holds no instance state. Each call builds fresh controls and closures, so separate editors
    /// share only the static day-name table.
    /// </summary>
    public class CalendarEventEditor
    {
        /// <summary>
        /// Localized day names indexed by (int)DayOfWeek, so Sunday is at index 0, matching the
        /// enum's order. They are used for weekly summaries and for the single-letter day buttons
        /// in the custom recurrence dialog.
        /// </summary>
        private static string[] DayOfWeekNames = new string[]
        {
            TNT.T.t("Sunday"),
            TNT.T.t("Monday"),
            TNT.T.t("Tuesday"),
            TNT.T.t("Wednesday"),
            TNT.T.t("Thursday"),
            TNT.T.t("Friday"),
            TNT.T.t("Saturday"),
        };

        /// <summary>
        /// Opens the editor for a stored event. It fetches the event, then its calendar, then the
        /// user's calendar preferences, one after another, before any UI is shown.
        /// </summary>
        public async Task ShowEditAsync(UID128 eventUID, Action onUpdated, Action onDeleted)
        {
            var updatedEventData = await Mosaik.API.Calendar.GetEvent(eventUID, true);
            CalendarData calendar = await Mosaik.API.Calendar.GetCalendar(updatedEventData.CalendarUID);
            CalendarPreferences calendarPreferences = await Mosaik.API.Desktop.GetCalendarPreferences();
            // The calendar array holds only the event's own calendar, so the selector offers no
            // other target. Passing null for onAdded puts Show into edit mode. The preference's
            // first day of week is passed in, which skips the asynchronous lookup in Show.
            Show(updatedEventData, new[] { calendar }, calendar, null, onUpdated, onDeleted, calendarPreferences.FirstDayOfWeek);
        }

        /// <summary>
        /// Opens the editor for a new event covering the selected range. When no first day of week
        /// is given, Show resolves it from the pre-selected calendar.
        /// </summary>
        public void ShowCreateNew(DateTimeOffset selectedStart, DateTimeOffset selectedEnd, bool selectedAllDay, CalendarData[] calendars, CalendarData preSelectedCalendar, Action onAdded, DayOfWeek? prefilledirstDayOfWeek = null)
        {
            // A new event starts with both time zones set to the local IANA zone and no
            // recurrence. With those zones, the custom time zone selector stays hidden unless the
            // calendar's default zone differs.
            var eventData = new CalendarEventImported() 
            {
                StartUtc = selectedStart,
                EndUtc = selectedEnd,
                IANAStartTimeZone = DateTimeHelpers.LOCAL_TIMEZONE_IANA_CODE,
                IANAEndTimeZone = DateTimeHelpers.LOCAL_TIMEZONE_IANA_CODE,
                Recurrence = null,
                IsAllDay = selectedAllDay
            };
            // A non-null onAdded with null update and delete callbacks is what makes Show build
            // the create layout.
            Show(eventData, calendars, preSelectedCalendar, onAdded, null, null, prefilledirstDayOfWeek);
        }

        /// <summary>
        /// Builds and shows the editor modal. eventData is edited in place by every control, and
        /// the footer command sends it. The mode is chosen by whether onAdded is null.
        /// </summary>
        private void Show(CalendarEventImported eventData, CalendarData[] calendars, CalendarData preSelectedCalendar, Action onAdded, Action onUpdated, Action onDeleted, DayOfWeek? prefilledirstDayOfWeek = null)
        {
            // Without a calendar there is no target for the event and no pre-selected calendar to
            // read below, so the method stops with a warning before building anything.
            if (calendars == null || !calendars.Any())
            {
                UI.Toast().Warning(TNT.T.t("No calendars connected. Connect a calendar to create an event."));
                return;
            }

            // Create mode is signalled only by onAdded. ShowEditAsync passes null for it, so the
            // edit path always takes the update and delete footer.
            var isCreateEvent = onAdded != null;

            var showOnMore = new List<IComponent>();
            // In create mode this collapses the component and remembers it so "Show more..." can
            // reveal it later. In edit mode it returns the component untouched, so every field is
            // visible at once.
            IComponent more(IComponent component)
            {
                if (isCreateEvent)
                {
                    showOnMore.Add(component);
                    component.Collapse();
                }
                return component;
            }

            // Four equal columns. Spans such as GridColumn(1, 4) cover the first three and
            // GridColumn(4, 5) the last one, which is how the title sits beside the calendar
            // selector and the pickers sit beside the options and repeat controls.
            var grid = UI.Grid(1.fr(), 1.fr(), 1.fr(), 1.fr()).OverflowHidden().AlignItemsCenter();
            var attendeesAndDescGrid = UI.Grid(1.fr(), 1.fr(), 1.fr(), 1.fr()).OverflowHidden();
            // Create mode uses a short fixed minimum height because most fields start collapsed.
            // Edit mode shows everything, so its minimum height is relative to the viewport. Light
            // dismiss starts on, so an untouched modal closes on an outside click.
            var md = UI.Modal(grid.WS())
                       .NoPadding()
                       .MinWidth(60.vw()).MinHeight(isCreateEvent ? 370.px() : 60.vh())
                       .MaxWidth(90.vw()).MaxHeight(98.vh())
                       .LightDismiss();

            // Called from every input and change handler. After the first edit, an outside click
            // no longer closes the modal, so typed data is not lost. The CanLightDismiss check
            // makes repeated calls harmless.
            void TryToDisableOutsideClickToggle()
            {
                if (md.CanLightDismiss)
                    md.NoLightDismiss();
            }

            // Starts as the pre-selected calendar. The selector's callback below replaces it
            // whenever a calendar is chosen, including the automatic choice made while the
            // selector is built.
            var targetCalendarData = new TargetCalendarData()
            {
                Identifier = preSelectedCalendar.Identifier,
                UID = preSelectedCalendar.UID,
                TaskUID = preSelectedCalendar.TaskUID
            };


            // The attendees are split by type so each picker is seeded with its own group. A null
            // attendee list gives two empty arrays.
            var requiredAttendees = eventData.Attendees == null ? new CalendarEventAttendee[0] : eventData.Attendees.Where(a => a.Type == CalendarEventAttendee.AttendeeType.Required)
                .ToArray();

            // Attendees with no type are treated as optional, so every attendee lands in exactly
            // one of the two arrays.
            var optionalAttendees = eventData.Attendees == null ? new CalendarEventAttendee[0] : eventData.Attendees.Where(a => a.Type == CalendarEventAttendee.AttendeeType.Optional || a.Type == null)
                .ToArray();

            // Resolves the first day of week that is stored in new recurrence patterns and
            // compared by the preset checks.
            DayOfWeek firstDayOfWeek;
            if (prefilledirstDayOfWeek.HasValue)
            {
                firstDayOfWeek = prefilledirstDayOfWeek.Value;
            }
            else
            {
                // In this branch the parameter is null, so this assigns Monday as a placeholder
                // until the lookup below reports the calendar's value.
                firstDayOfWeek = prefilledirstDayOfWeek ?? DayOfWeek.Monday;
                // When the calendar's metadata already holds the value, the callback runs
                // synchronously before the first await, so firstDayOfWeek is set before the rest
                // of Show continues. Otherwise it is updated later, after the recurrence
                // dropdown's initial selection has already been evaluated.
                GetCalendarFirstDayIfWeek(preSelectedCalendar, fd => firstDayOfWeek = fd).FireAndForget();
            }

            // Only calendars whose identifier contains that marker are treated as Google-like. The
            // only consumer is the custom dialog, which then disables the relative yearly option.
            var calendarType = targetCalendarData.Identifier.Contains("GoogleCalendarTask") ? CalendarTypeForRecurrence.LikeGoogleCalendar : CalendarTypeForRecurrence.LikeOutlook;

            // Shared by the start picker, the end picker and the all-day toggle, so flipping it
            // switches both pickers at once.
            var allDayShown = new SettableObservable<bool>(eventData.IsAllDay);

            // The zone selector starts visible when any of the calendar default, start zone or end
            // zone is set and is not the local zone. For example, a calendar defaulting to a
            // non-local zone opens with the selector shown even for a new event.
            var showCustomTimeZoneSelector = new SettableObservable<bool>(
                (!string.IsNullOrEmpty(preSelectedCalendar.DefaultTimeZone) && preSelectedCalendar.DefaultTimeZone != DateTimeHelpers.LOCAL_TIMEZONE_IANA_CODE)
                || (!string.IsNullOrEmpty(eventData.IANAStartTimeZone) && eventData.IANAStartTimeZone != DateTimeHelpers.LOCAL_TIMEZONE_IANA_CODE)
                || (!string.IsNullOrEmpty(eventData.IANAEndTimeZone) && eventData.IANAEndTimeZone != DateTimeHelpers.LOCAL_TIMEZONE_IANA_CODE));

            // OnChange writes the title into eventData. OnInput only disables light dismiss, so
            // keystrokes protect the modal before the change event fires.
            var titleTextBox = UI.TextBox(eventData.Name).SetPlaceholder(TNT.T.t("Enter an event title...")).Medium().SemiBold().OnChange((tb, _) => eventData.Name = tb.Text).OnInput((tb, _) => TryToDisableOutsideClickToggle()).TabIndex(0).Focus();
            grid.Add(titleTextBox.GridColumn(1, 4));

            // CalendarSelectorSync invokes this callback synchronously for the initially matched
            // calendar while building the dropdown. The target data and calendar type are
            // therefore reset immediately, and the first-day lookup runs a second time for that
            // calendar.
            grid.Add(CalendarSelectorSync(preSelectedCalendar.UID, calendars, (targetCalendar) =>
            {
                GetCalendarFirstDayIfWeek(targetCalendar, fd => firstDayOfWeek = fd).FireAndForget();

                // A fresh object is assigned rather than mutating the old one. The save and update
                // closures read this variable when they run, so they always send the latest
                // selection.
                targetCalendarData = new TargetCalendarData()
                {
                    Identifier = targetCalendar.Identifier,
                    TaskUID = targetCalendar.TaskUID,
                    UID = targetCalendar.UID
                };
                calendarType = targetCalendar.Identifier.Contains("GoogleCalendarTask") ? CalendarTypeForRecurrence.LikeGoogleCalendar : CalendarTypeForRecurrence.LikeOutlook;
            }).GridColumn(4, 5));

            // The initial selection only seeds the pickers. The attendee arrays are rebuilt from
            // the pickers in the Changed handlers below.
            var requiredAttendeesPicker = new ContactPicker().TabIndex(1);
            var optionalAttendeesPicker = new ContactPicker().TabIndex(2);
            if (requiredAttendees.Any())
                requiredAttendeesPicker.SetInitialSelected(requiredAttendees.Select(a => a.ContactUID).ToArray());
            if (optionalAttendees.Any())
                optionalAttendeesPicker.SetInitialSelected(optionalAttendees.Select(a => a.ContactUID).ToArray());

            attendeesAndDescGrid.Add(UI.Label(TNT.T.t("Required Attendees")).SetContent(requiredAttendeesPicker).GridColumn(1, 5));
            // Optional attendees, location, options and description go through more(), so in
            // create mode only the title, calendar, required attendees, start, end and repeat are
            // visible at first.
            attendeesAndDescGrid.Add(more(UI.Label(TNT.T.t("Optional Attendees")).SetContent(optionalAttendeesPicker).GridColumn(1, 5)));

            // All existing locations are flattened into one comma-separated line, skipping blank
            // parts. For example, two locations "Room A" and "Online" show as "Room A, Online".
            var locationTextBox = UI.TextArea(eventData.Locations == null ? "" : string.Join(", ", eventData.Locations.SelectMany(l => EventLocation.EventLocationToString(l)).Where(l => !string.IsNullOrWhiteSpace(l)))).H(32).OnChange((ta, _) =>
            {
                // Any edit replaces all locations with a single one whose display name is the
                // whole text. Continuing the example, the field becomes one location named "Room
                // A, Online". Blank text clears the locations to null.
                eventData.Locations = string.IsNullOrWhiteSpace(ta.Text) ? null : new[]
                {
                    new EventLocation
                    {
                        DisplayName = ta.Text,
                    }
                };
            }).OnInput((ta, _) => TryToDisableOutsideClickToggle());

            attendeesAndDescGrid.Add(more(UI.Label(TNT.T.t("Location")).SetContent(locationTextBox).GridColumn(1, 5)));

            //Toggles
            var timeZoneToggle = UI.Button();
            // The toggle only flips the shared observable. The pickers observe the same value, and
            // the observer below updates the icon and tooltip.
            timeZoneToggle.OnClick(() => showCustomTimeZoneSelector.Value = !showCustomTimeZoneSelector.Value);
            // The highlighted icon and the "Reset" wording mark that a custom zone is in use.
            // Because the observer runs for the initial value too, the toggle starts in the right
            // state.
            showCustomTimeZoneSelector.Observe((v) =>
            {
                timeZoneToggle.Tooltip(v ? TNT.T.t("Reset event timezone") : TNT.T.t("Change event timezone"));
                timeZoneToggle.SetIcon(UIcons.MapMarker, v ? "var(--tss-primary-background-color)" : "");
            });

            // The whole required list is rebuilt from the picker's current emails on each change,
            // with no state or organizer flag. Any state read from the loaded event is not carried
            // over for these entries.
            requiredAttendeesPicker.Changed += items =>
            {
                // Only contacts with a node get a UID. An email without one produces an attendee
                // whose ContactUID is null.
                requiredAttendees = requiredAttendeesPicker.GetEmails().Select(e =>
                {
                    TryToDisableOutsideClickToggle();
                    return new CalendarEventAttendee()
                    {
                        ContactUID = e.Node?.UID,
                        Type = CalendarEventAttendee.AttendeeType.Required,
                        State = null,
                        IsOrganizer = false
                    };
                }).ToArray();
            };

            // Mirrors the required picker but tags the entries Optional. This array is also fully
            // replaced on each change.
            optionalAttendeesPicker.Changed += items =>
            {
                optionalAttendees = optionalAttendeesPicker.GetEmails().Select(e =>
                {
                    TryToDisableOutsideClickToggle();
                    return new CalendarEventAttendee()
                    {
                        ContactUID = e.Node?.UID,
                        Type = CalendarEventAttendee.AttendeeType.Optional,
                        State = null,
                        IsOrganizer = false
                    };
                }).ToArray();
            };

            // Start/End/Alldays

            var startPicker = new CalendarDateTimeTimeZoneSelector(
                    allDayShown,
                    showCustomTimeZoneSelector,
                    eventData.StartUtc,
                    eventData.IANAStartTimeZone);

            // The start time and zone are copied into eventData on every change. Edit mode copies
            // them again just before sending.
            startPicker.Changed += () =>
            {
                eventData.StartUtc = startPicker.SelectedDateTimeWithOffset;
                eventData.IANAStartTimeZone = startPicker.SelectedTimeZoneIANA;
                TryToDisableOutsideClickToggle();
            };

            attendeesAndDescGrid.Add(UI.Label(TNT.T.t("Start")).SetContent(startPicker).GridColumn(1, 4));

            var allDayToggle = UI.Button();
            // Keeps eventData.IsAllDay in step with the toggle and swaps the icon between a
            // calendar for all-day and a clock for timed.
            allDayShown.Observe(v =>
            {
                eventData.IsAllDay = v;
                allDayToggle.SetIcon(v ? UIcons.CalendarCircle : UIcons.ClockCircle, v ? "var(--tss-primary-background-color)" : "");
                allDayToggle.Tooltip(TNT.T.t("All Day"));
            });

            // Flipping the observable drives both pickers and the observer above, so the click
            // handler needs no other work.
            allDayToggle.OnClick(() =>
            {
                allDayShown.Value = !allDayShown.Value;
                TryToDisableOutsideClickToggle();
            });

            attendeesAndDescGrid.Add(more(UI.Label(TNT.T.t("Options")).SetContent(
                UI.HStack().WS().GridColumn(4, 5).Children
                (
                    allDayToggle.W(50.percent()), timeZoneToggle.W(50.percent())
                ))));

            // A time zone has no meaning for all-day events, so the zone toggle fades while
            // all-day is on and reappears when it is turned off.
            allDayShown.Observe((currentAllDayShown) =>
            {
                if (currentAllDayShown)
                {
                    timeZoneToggle.Fade();
                }
                else
                {
                    timeZoneToggle.Show();
                }

            });

            // The end picker shares the all-day and time zone observables with the start picker,
            // so both always show the same mode.
            var endPicker = new CalendarDateTimeTimeZoneSelector(
                    allDayShown,
                    showCustomTimeZoneSelector,
                    eventData.EndUtc,
                    eventData.IANAEndTimeZone);

            endPicker.Changed += () =>
            {
                eventData.EndUtc = endPicker.SelectedDateTimeWithOffset;
                eventData.IANAEndTimeZone = endPicker.SelectedTimeZoneIANA;

                TryToDisableOutsideClickToggle();
            };
            attendeesAndDescGrid.Add(UI.Label(TNT.T.t("End")).SetContent(endPicker).GridColumn(1, 4));

            // Recurrency

            var recurrenceStringyfied = UI.DeferSync(() => UI.TextBlock(HumanizeRecurrencePattern(eventData.Recurrence)).Tiny()).H(20);

            // Tracks whether any preset matches the current recurrence. It starts true when there
            // is none, so that "Don't Repeat" rather than "Custom" is shown selected.
            var anySelected = false;

            if (eventData.Recurrence == null)
            {
                anySelected = true;
            }

            // The arguments are evaluated left to right. Each preset check can set anySelected by
            // ref, so by the time the Custom item's SelectedIf runs, anySelected tells whether a
            // preset claimed the pattern.
            var recurrencyDropdown = UI.Dropdown().Items(
                UI.DropdownItem(TNT.T.t("Don't Repeat"), "").SelectedIf(eventData.Recurrence == null).OnSelected(_ =>
                {
                    eventData.Recurrence = null;
                    recurrenceStringyfied.Refresh();
                }),
                UI.DropdownItem(TNT.T.t("Daily"), "").SelectedIf(IsDefaultRecurrencePatterns(RecurrencePatternType.Daily, eventData.StartUtc, firstDayOfWeek, eventData.Recurrence, ref anySelected)).OnSelected(_ =>
                {
                    // Every preset builds its pattern from the current start converted to local
                    // time, with interval 1, no end and the first day of week resolved so far.
                    eventData.Recurrence = new RecurrencePattern
                    {
                        Start = DateTimeHelpers.ToLocalDateTime(eventData.StartUtc),
                        RepeatInterval = 1,
                        PatternType = RecurrencePatternType.Daily,
                        EndType = RecurrenceEndType.No,
                        FirstDayOfWeek = firstDayOfWeek
                    };
                    recurrenceStringyfied.Refresh();
                }),
                UI.DropdownItem(TNT.T.t("Weekly"), "").SelectedIf(IsDefaultRecurrencePatterns(RecurrencePatternType.Weekly, eventData.StartUtc, firstDayOfWeek, eventData.Recurrence, ref anySelected)).OnSelected(_ =>
                {
                    // Enum.GetNames yields the seven DayOfWeek names, so this is a seven-slot
                    // array, all false, indexed like the enum from Sunday at 0.
                    var weekDays = Enum.GetNames(typeof(DayOfWeek)).Select(_ => false).ToArray();

                    // Only the start's weekday is set. For example, an event starting on a
                    // Wednesday marks index 3, giving "Every Wednesday" in the summary.
                    weekDays[(int)eventData.StartUtc.DayOfWeek] = true;

                    eventData.Recurrence = new RecurrencePattern
                    {
                        Start = DateTimeHelpers.ToLocalDateTime(eventData.StartUtc),
                        WeekDays = weekDays,
                        RepeatInterval = 1,
                        PatternType = RecurrencePatternType.Weekly,
                        EndType = RecurrenceEndType.No,
                        FirstDayOfWeek = firstDayOfWeek
                    };

                    recurrenceStringyfied.Refresh();
                }),
                UI.DropdownItem(TNT.T.t("Monthly"), "").SelectedIf(IsDefaultRecurrencePatterns(RecurrencePatternType.Monthly, eventData.StartUtc, firstDayOfWeek, eventData.Recurrence, ref anySelected)).OnSelected(_ =>
                {
                    // Relative false makes this a fixed day-of-month pattern. For a start on the
                    // 15th, the summary reads "on day 15".
                    eventData.Recurrence = new RecurrencePattern
                    {
                        Start = DateTimeHelpers.ToLocalDateTime(eventData.StartUtc),
                        RepeatInterval = 1,
                        PatternType = RecurrencePatternType.Monthly,
                        EndType = RecurrenceEndType.No,
                        Relative = false,
                        FirstDayOfWeek = firstDayOfWeek
                    };
                    recurrenceStringyfied.Refresh();
                }),
                UI.DropdownItem(TNT.T.t("Yearly"), "").SelectedIf(IsDefaultRecurrencePatterns(RecurrencePatternType.Yearly, eventData.StartUtc, firstDayOfWeek, eventData.Recurrence, ref anySelected)).OnSelected(_ =>
                {
                    // Repeats on the start's day and month each year, for example day 15 of March.
                    eventData.Recurrence = new RecurrencePattern
                    {
                        Start = DateTimeHelpers.ToLocalDateTime(eventData.StartUtc),
                        RepeatInterval = 1,
                        PatternType = RecurrencePatternType.Yearly,
                        EndType = RecurrenceEndType.No,
                        Relative = false,
                        FirstDayOfWeek = firstDayOfWeek
                    };
                    recurrenceStringyfied.Refresh();
                }),
                UI.DropdownItem(TNT.T.t("Custom"), "").SelectedIf(!anySelected).OnSelected(_ =>
                {
                    // Reopening Custom edits a copy of the current pattern. A new default is every
                    // weekday, weekly, interval 1, never ending, with End one year after the local
                    // start so the "On" date picker has a value.
                    var init = eventData.Recurrence?.Clone() ?? new RecurrencePattern
                    {
                        Start = DateTimeHelpers.ToLocalDateTime(eventData.StartUtc),
                        PatternType = RecurrencePatternType.Weekly,
                        WeekDays = Enum.GetNames(typeof(DayOfWeek)).Select(_ => true).ToArray(),
                        FirstDayOfWeek = firstDayOfWeek,
                        RepeatInterval = 1,
                        End = DateTimeHelpers.ToLocalDateTime(eventData.StartUtc).AddYears(1),
                        EndType = RecurrenceEndType.No,
                        EndOccurrencesCount = 0,
                        Relative = false
                    };

                    // The result is only written back when the custom dialog is confirmed with
                    // Done. Cancel leaves eventData.Recurrence as it was.
                    RecurrenceCustomSelector(init, calendarType, async p =>
                    {
                        // Runs only when the custom dialog's Done is pressed. The pattern it
                        // receives replaces the event's recurrence, and the summary is rebuilt
                        // from it.
                        eventData.Recurrence = p;
                        recurrenceStringyfied.Refresh();
                    });
                })
            );

            // The repeat dropdown sits in the fourth column. The empty cell keeps the summary line
            // under it in the same column.
            attendeesAndDescGrid.Add(UI.Label(TNT.T.t("Repeat")).WithContentMargin().SetContent(recurrencyDropdown.WS()).GridColumn(4, 5));
            attendeesAndDescGrid.Add(UI.Empty().GridColumn(1, 4));
            attendeesAndDescGrid.Add(recurrenceStringyfied.GridColumn(4, 5));

            // The description is edited as HTML. Null is shown as an empty document, and each
            // change is written straight back to eventData.
            var descriptionEditorSquire = new SquireEditor(false).TabIndex(3);
            descriptionEditorSquire.HTML = eventData.DescriptionHTML ?? "";
            descriptionEditorSquire.MinHeight(200.px()).MaxHeight(400.px()).PL(8).PR(8).Changed += (SquireEditor changedEditor) =>
            {
                eventData.DescriptionHTML = changedEditor.HTML;
                TryToDisableOutsideClickToggle();
            };

            attendeesAndDescGrid.Add(more(descriptionEditorSquire.GridColumn(1, 5)));

            // The attendee and detail grid becomes the modal's body, while the title and calendar
            // grid was passed when the modal was created.
            md.Content(attendeesAndDescGrid.S());

            // Create mode gets "Show more..." and "Create Event". Edit mode gets "Send Update" and
            // "Delete".
            if (isCreateEvent)
            {
                Button btnMore = UI.Button(TNT.T.t("Show more...")).SetIcon(UIcons.World, size: TextSize.Small).AlignStart();

                // Reveals everything more() collapsed and then hides itself. Clearing the list
                // means a second call would find nothing left to show.
                btnMore.OnClick(() =>
                {
                    btnMore.Fade();

                    foreach (var item in showOnMore)
                    {
                        item.Show();
                    }
                    showOnMore.Clear();
                });

                // Validates the title, merges the attendee lists and creates the event. On success
                // it reports back and closes. Failures are caught here and shown as a toast, and
                // the modal stays open.
                async Task Save()
                {
                    try
                    {
                        // An empty or whitespace title blocks creation. A tooltip points at the
                        // title box instead of a toast, and the modal stays open.
                        if (string.IsNullOrWhiteSpace(eventData.Name))
                        {
                            Tippy.ShowFor(titleTextBox, UI.TextBlock(TNT.T.t("Enter a event name...")), out var hide, TooltipAnimation.ShiftToward, TooltipPlacement.Top, 0, 0, 350, true, null, true);
                            // The handle from ShowFor hides the tooltip after 5000 ms. The
                            // null-conditional call skips it if no handle was returned.
                            H5.Core.dom.window.setTimeout(_ => hide?.Invoke(), 5000);
                            return;
                        }

                        // The attendee list sent is the current optional entries followed by the
                        // current required ones, taken from the arrays the picker handlers
                        // rebuild.
                        eventData.Attendees = optionalAttendees.Concat(requiredAttendees).ToArray();

                        // The target calendar is read when Save runs, so it reflects the last
                        // selection in the calendar dropdown.
                        await Mosaik.API.Calendar.Create(new CalendarEventUpdateData
                        {
                            UpdatedEvent = eventData,
                            TargetCalenderData = targetCalendarData
                        });

                        // The caller is notified before the modal hides. If the API call throws,
                        // neither step runs.
                        onAdded?.Invoke();
                        md.Hide();
                    }
                    catch (Exception ex)
                    {
                        // The server message is appended only when it has text, giving either
                        // "Failed to create event" or "Failed to create event: <message>".
                        UI.Toast().Error(TNT.T.t("Failed to create event") + (string.IsNullOrWhiteSpace(ex.Message) ? "" : ": " + ex.Message));
                    }
                }

                md.SetFooterCommands(
                                        btnMore,
                                        UI.Button(TNT.T.t("Create Event")).Primary().SetIcon(UIcons.Apply, size: TextSize.Small).OnClickSpinWhile(Save)
                                    );
            }
            else
            {
                // The update button spans the first grid column and the delete button the last,
                // placing them at opposite ends of the footer.
                md.SetFooterCommands(
                    UI.Button().Primary().SetText(TNT.T.t("Send Update")).SetIcon(UIcons.Apply, size: TextSize.Small).GridColumn(1, 2).OnClickSpinWhile(async () =>
                    {
                        if (eventData != null)
                        {
                            // The start, end and zones are copied from the pickers just before
                            // sending, so the sent event matches what is shown even if no Changed
                            // event fired.
                            eventData.StartUtc = startPicker.SelectedDateTimeWithOffset;
                            eventData.IANAStartTimeZone = startPicker.SelectedTimeZoneIANA;
                            eventData.EndUtc = endPicker.SelectedDateTimeWithOffset;
                            eventData.IANAEndTimeZone = endPicker.SelectedTimeZoneIANA;
                        }

                        try
                        {
                            eventData.Attendees = optionalAttendees.Concat(requiredAttendees).ToArray();
                            // The update goes to the event's own UID with the possibly changed
                            // target calendar. Success notifies the caller and closes, and
                            // failures show a toast and leave the modal open.
                            await Mosaik.API.Calendar.Update(eventData.UID, new CalendarEventUpdateData
                            {
                                UpdatedEvent = eventData,
                                TargetCalenderData = targetCalendarData,
                            });

                            onUpdated?.Invoke();
                            md.Hide();
                        }
                        catch (Exception ex)
                        {
                            UI.Toast().Error(TNT.T.t("Failed to update event") + (string.IsNullOrWhiteSpace(ex.Message) ? "" : ": " + ex.Message));
                        }
                    }),
                    UI.Button().SetText(TNT.T.t("Delete")).SetIcon(UIcons.Trash, "var(--tss-danger-background-color)", size: TextSize.Small).GridColumn(-2, -1).OnClick(() => ShowDeleteEventCommands(eventData.IsRecurrent, eventData.UID, () =>
                    {
                        // Reached only after the delete API call succeeds in
                        // ShowDeleteEventCommands. It tells the caller and closes the editor.
                        onDeleted?.Invoke();
                        md.Hide();
                    }))
                );
            }

            // Nothing is visible until this call. Every handler above is already attached when the
            // modal opens.
            UI.ShowModalOverContentArea(md);
        }

        /// <summary>
        /// Asks whether an action applies to one occurrence or to the whole series by showing two
        /// commands in the command search, one running each callback.
        /// </summary>
        internal static void ShowChangeAttendanceEventCommandsRecurrenceEventSelection(Action onThisEvent, Action onEventSeries)
        {
            var commands = new[]
            {
                new CommandDefinition(
                    TNT.T.t("This event"),
                    "this",
                    UIcons.UserTime,
                    onThisEvent),
                new CommandDefinition(
                    TNT.T.t("All events in the series"),
                    "all",
                    UIcons.Repeat,
                    onEventSeries),
            };
            CommandManager.ShowCommandsSearch(commands);
        }

        /// <summary>
        /// Offers Yes, Maybe and No as commands. For a recurring event, a second command list then
        /// asks for the scope before the attendance API is called.
        /// </summary>
        internal static void ShowChangeAttendanceEventCommands(bool eventIsRecurrent, UID128 nodeUID, Action onAttendanceChange = null)
        {
            // Maps the chosen answer to an API call. Each call runs fire-and-forget inside
            // Task.Run, so the command closes at once and any result arrives later.
            void changeAttendance(CalendarEventAttendanceTypes attendanceType)
            {
                if (eventIsRecurrent)
                {
                    ShowChangeAttendanceEventCommandsRecurrenceEventSelection(
                        () => Task.Run(async () =>
                        {
                            try
                            {
                                // The callback runs only after the server accepts the change. A
                                // failure shows a toast and skips it.
                                await Mosaik.API.Calendar.ChangeAttendance(nodeUID, CalendarEventRecurrentEventEditType.JustThisEvent, attendanceType);
                                if (onAttendanceChange != null)
                                    onAttendanceChange();
                            }
                            catch (Exception ex)
                            {
                                UI.Toast().Error(TNT.T.t("Failed to change attendance: ") + ex.Message);
                            }
                        }).FireAndForget(),
                        () => Task.Run(async () =>
                        {
                            try
                            {
                                await Mosaik.API.Calendar.ChangeAttendance(nodeUID, CalendarEventRecurrentEventEditType.EntireSeries, attendanceType);
                                if (onAttendanceChange != null)
                                    onAttendanceChange();
                            }
                            catch (Exception ex)
                            {
                                UI.Toast().Error(TNT.T.t("Failed to change attendance: ") + ex.Message);
                            }
                        }).FireAndForget()
                    );
                }
                else
                {
                    // A single event has no scope question and is sent with the Single edit type.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await Mosaik.API.Calendar.ChangeAttendance(nodeUID, CalendarEventRecurrentEventEditType.Single, attendanceType);
                            if (onAttendanceChange != null)
                                onAttendanceChange();
                        }
                        catch (Exception ex)
                        {
                            UI.Toast().Error(TNT.T.t("Failed to change attendance: ") + ex.Message);
                        }
                    }).FireAndForget();
                }
            }

            // Yes, Maybe and No map to Accept, Tentative and Decline. The second argument of each
            // command is its short search key.
            var commands = new[]
            {
                new CommandDefinition(
                    TNT.T.t("Yes"),
                    "yes",
                    UIcons.User,
                    () => changeAttendance(CalendarEventAttendanceTypes.Accept)),
                new CommandDefinition(
                    TNT.T.t("Maybe"),
                    "mb",
                    UIcons.UserAstronaut,
                    () => changeAttendance(CalendarEventAttendanceTypes.Tentative)),
                new CommandDefinition(
                    TNT.T.t("No"),
                    "no",
                    UIcons.UserSlash,
                    () => changeAttendance(CalendarEventAttendanceTypes.Decline)),
            };
            CommandManager.ShowCommandsSearch(commands);
        }

        /// <summary>
        /// Shows the delete choices. Recurring events get three scopes, and single events get a
        /// delete-or-cancel pair. The API call runs in the background, and onDelete runs only after
        /// it succeeds.
        /// </summary>
        internal static void ShowDeleteEventCommands(bool eventIsRecurrent, UID128 nodeUID, Action onDelete = null)
        {
            // Shared success path for every scope: an informational toast, then the caller's
            // callback, which in the editor closes the modal.
            void del()
            {
                Tesserae.UI.Toast().Information(TNT.T.t("Deleting event..."));
                onDelete?.Invoke();
            }

            if (eventIsRecurrent)
            {
                // The three scopes map to Single, FollowingAndThisEvent and EntireSeries edit
                // types.
                var commands = new[]
                {
                    new CommandDefinition(
                        TNT.T.t("This event"),
                        "this",
                        UIcons.UserTime,
                        () => Task.Run(async () =>
                        {
                            try
                            {
                                await Mosaik.API.Calendar.Delete(nodeUID, CalendarEventRecurrentEventEditType.Single);
                                del();
                            }
                            catch (Exception ex)
                            {
                                UI.Toast().Error(TNT.T.t("Failed to delete:") + ex.Message);
                            }
                        }).FireAndForget()
                    ),
                    new CommandDefinition(
                        TNT.T.t("This and all following events"),
                        "follow",
                        UIcons.User,
                        () => Task.Run(async () =>
                        {
                            try
                            {
                                await Mosaik.API.Calendar.Delete(nodeUID, CalendarEventRecurrentEventEditType.FollowingAndThisEvent);
                                del();
                            }
                            catch (Exception ex)
                            {
                                UI.Toast().Error(TNT.T.t("Failed to delete:") + ex.Message);
                            }
                        }).FireAndForget()
                    ),
                    new CommandDefinition(
                        TNT.T.t("All events in the series"),
                        "all",
                        UIcons.Repeat,
                        () => Task.Run(async () =>
                        {
                            try
                            {
                                await Mosaik.API.Calendar.Delete(nodeUID, CalendarEventRecurrentEventEditType.EntireSeries);
                                del();
                            }
                            catch (Exception ex)
                            {
                                UI.Toast().Error(TNT.T.t("Failed to delete:") + ex.Message);
                            }
                        }).FireAndForget()
                    ),
                };
                CommandManager.ShowCommandsSearch(commands);
            }
            else
            {
                // Cancel does nothing. Choosing it just lets the command search close without
                // deleting.
                var commands = new[]
                {
                    new CommandDefinition(
                        TNT.T.t("Delete event"),
                        "d",
                        UIcons.Trash,
                        () => Task.Run(async () =>
                        {
                            try
                            {
                                await Mosaik.API.Calendar.Delete(nodeUID, CalendarEventRecurrentEventEditType.Single);
                                del();
                            }
                            catch (Exception ex)
                            {
                                UI.Toast().Error(TNT.T.t("Failed to delete:") + ex.Message);
                            }
                        }).FireAndForget()
                    ),
                    new CommandDefinition(
                        TNT.T.t("Cancel"),
                        "c",
                        UIcons.UserSlash,
                        () =>
                        {
                        }
                    ),
                };
                CommandManager.ShowCommandsSearch(commands);
            }
        }

        /// <summary>
        /// Tells whether an existing recurrence is exactly what the given preset item would create,
        /// so that item can be shown as selected. It also sets anySelected by ref when it is, so
        /// the Custom item can know that no preset matched.
        /// </summary>
        private static bool IsDefaultRecurrencePatterns(RecurrencePatternType patterType, DateTimeOffset start, DayOfWeek firstDayOfWeek, RecurrencePattern pattern, ref bool anySelected)
        {
            // A missing pattern, another type, another first day of week or another start all rule
            // out every preset.
            if (pattern == null)
                return false;

            if (patterType != pattern.PatternType)
                return false;

            if (firstDayOfWeek != pattern.FirstDayOfWeek)
                return false;

            // DateTimeOffset equality compares instants, so the stored start matches when it
            // denotes the same moment as the event start, whatever the offset.
            if ((DateTimeOffset)pattern.Start != start)
                return false;

            // Weekly, monthly and yearly presets share these checks: interval 1, no end, and
            // weekdays set to exactly the start's weekday. For a Tuesday start, that is a
            // seven-slot array with only index 2 true.
            bool commmon(RecurrencePattern pattern)
            {
                return pattern.RepeatInterval == 1 &&
                       pattern.EndType == RecurrenceEndType.No &&
                       pattern.WeekDays != null && pattern.WeekDays.SequenceEqual(Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().Select(d => start.DayOfWeek == d).ToArray());
            }

            // Daily matches on interval and end alone and ignores weekdays. The other three also
            // require a non-relative pattern that passes the shared checks.
            switch (patterType)
            {
                case RecurrencePatternType.Daily:
                    if (pattern.RepeatInterval == 1 && pattern.EndType == RecurrenceEndType.No)
                    {
                        anySelected = true;
                        return true;
                    }
                    return false;

                case RecurrencePatternType.Weekly:
                    if (!pattern.Relative && commmon(pattern))
                    {
                        anySelected = true;
                        return true;
                    }
                    return false;
                case RecurrencePatternType.Monthly:
                    if (!pattern.Relative && commmon(pattern))
                    {
                        anySelected = true;
                        return true;
                    }
                    return false;

                case RecurrencePatternType.Yearly:
                    if (!pattern.Relative && commmon(pattern))
                    {
                        anySelected = true;
                        return true;
                    }
                    return false;

                // Only the four pattern types above are handled. Any other value throws rather
                // than returning false.
                default:
                    throw new ArgumentOutOfRangeException(nameof(pattern), pattern, null);
            }
        }

        /// <summary>
        /// Chooses the English ordinal suffix from the trailing digits. Endings 11, 12 and 13 are
        /// tested first so that 11 gives "th", 21 gives "st", 112 gives "th" and 22 gives "nd".
        /// </summary>
        private static string GetOrdinalSuffix(int num)
        {
            var snum = num.ToString();
            if (snum.EndsWith("11")) return "th";
            if (snum.EndsWith("12")) return "th";
            if (snum.EndsWith("13")) return "th";
            if (snum.EndsWith("1")) return "st";
            if (snum.EndsWith("2")) return "nd";
            if (snum.EndsWith("3")) return "rd";
            return "th";
        }

        /// <summary>
        /// Localized month name for 1 to 12. Any other number gives an empty string instead of
        /// throwing.
        /// </summary>
        private static string GetMonthName(int month)
        {
            return month switch
            {
                1 => TNT.T.t("January"),
                2 => TNT.T.t("February"),
                3 => TNT.T.t("March"),
                4 => TNT.T.t("April"),
                5 => TNT.T.t("May"),
                6 => TNT.T.t("June"),
                7 => TNT.T.t("July"),
                8 => TNT.T.t("August"),
                9 => TNT.T.t("September"),
                10 => TNT.T.t("October"),
                11 => TNT.T.t("November"),
                12 => TNT.T.t("December"),
                _ => "",
            };
        }

        /// <summary>
        /// Joins with commas and puts " and " before the last element. ["Mon","Tue","Wed"] gives
        /// "Mon, Tue and Wed", a single element is returned alone, and an empty array gives "".
        /// </summary>
        private static string JoinCommaAnd(string[] elems)
        {
            var ret = new StringBuilder();

            for (int i = 0; i < elems.Length; i++)
            {
                if (i < elems.Length - 2)
                {
                    ret.Append(elems[i]);
                    ret.Append(", ");
                }
                else if (i < elems.Length - 1)
                {
                    ret.Append(elems[i]);
                    ret.Append(" and ");
                }
                else
                {
                    ret.Append(elems[i]);
                }
            }
            return ret.ToString();
        }

        /// <summary>
        /// Turns a recurrence pattern into the short summary shown under the repeat dropdown.
        /// Intervals 1 and 2 get special wording, and larger intervals print the number.
        /// </summary>
        private static string HumanizeRecurrencePattern(RecurrencePattern recurrencePattern)
        {
            // A null pattern makes the switch value null, which matches no case and falls through
            // to the empty string, so "Don't Repeat" shows no summary.
            switch (recurrencePattern?.PatternType)
            {
                case RecurrencePatternType.Daily:
                    switch (recurrencePattern.RepeatInterval)
                    {
                        case 1:
                            return TNT.T.t($"Every day");

                        case 2:
                            return TNT.T.t($"Every day other day");

                        default:
                            return TNT.T.t($"Every {recurrencePattern.RepeatInterval} days");
                    }

                case RecurrencePatternType.Weekly:
                    {
                        // The summary lists only the days the pattern marks. A pattern with Monday
                        // and Friday at interval 2 reads "Every other week on Monday and Friday".
                        var selectedDays = recurrencePattern.GetDaysOfWeek().ToArray();
                        switch (recurrencePattern.RepeatInterval)
                        {
                            case 1:
                                return TNT.T.t($"Every {JoinCommaAnd(selectedDays.Select(d => DayOfWeekNames[(int)d]).ToArray())}");

                            case 2:
                                return TNT.T.t($"Every other week on {JoinCommaAnd(selectedDays.Select(d => DayOfWeekNames[(int)d]).ToArray())}");

                            default:
                                return TNT.T.t($"Every {recurrencePattern.RepeatInterval} weeks on {JoinCommaAnd(selectedDays.Select(d => DayOfWeekNames[(int)d]).ToArray())}");
                        }
                    }

                case RecurrencePatternType.Monthly:

                    // Relative patterns name the weekday's position within the month, from
                    // DayOfWeekInMonth on the start. The weekday comes from Enum.GetName, so it
                    // stays the English enum name rather than a localized one.
                    if (recurrencePattern.Relative)
                    {
                        var weekdayCountInMonth = RecurrencePattern.DayOfWeekInMonth(recurrencePattern.Start);

                        var selectedDays = recurrencePattern.GetDaysOfWeek().ToArray();
                        switch (recurrencePattern.RepeatInterval)
                        {
                            case 1:
                                return TNT.T.t($"Every month on the {weekdayCountInMonth} {Enum.GetName(typeof(DayOfWeek), recurrencePattern.Start.DayOfWeek)}");

                            case 2:
                                return TNT.T.t($"Every other month on the {weekdayCountInMonth} {Enum.GetName(typeof(DayOfWeek), recurrencePattern.Start.DayOfWeek)}");

                            default:
                                return TNT.T.t($"Every {recurrencePattern.RepeatInterval} months on the {weekdayCountInMonth} {Enum.GetName(typeof(DayOfWeek), recurrencePattern.Start.DayOfWeek)}");
                        }
                    }
                    else
                    {
                        // Absolute monthly patterns repeat on the start's day of month. For a
                        // start on the 31st with interval 3, the text is "Every 3 months on day
                        // 31".
                        switch (recurrencePattern.RepeatInterval)
                        {
                            case 1:
                                return TNT.T.t($"Every  month on day {recurrencePattern.Start.Day}");

                            case 2:
                                return TNT.T.t($"Every other month on day {recurrencePattern.Start.Day}");

                            default:
                                return TNT.T.t($"Every {recurrencePattern.RepeatInterval} months on day {recurrencePattern.Start.Day}");
                        }
                    }

                case RecurrencePatternType.Yearly:

                    // Yearly relative patterns add the start month's localized name to the monthly
                    // wording, for example "Every year on the Second Tuesday of March".
                    if (recurrencePattern.Relative)
                    {
                        var weekdayCountInMonth = RecurrencePattern.DayOfWeekInMonth(recurrencePattern.Start);

                        var selectedDays = recurrencePattern.GetDaysOfWeek().ToArray();
                        switch (recurrencePattern.RepeatInterval)
                        {
                            case 1:
                                return TNT.T.t($"Every year on the {weekdayCountInMonth} {Enum.GetName(typeof(DayOfWeek), recurrencePattern.Start.DayOfWeek)} of {GetMonthName(recurrencePattern.Start.Month)}");

                            case 2:
                                return TNT.T.t($"Every other year on the {weekdayCountInMonth} {Enum.GetName(typeof(DayOfWeek), recurrencePattern.Start.DayOfWeek)} of {GetMonthName(recurrencePattern.Start.Month)}");

                            default:
                                return TNT.T.t($"Every {recurrencePattern.RepeatInterval} years on the {weekdayCountInMonth} {Enum.GetName(typeof(DayOfWeek), recurrencePattern.Start.DayOfWeek)} of {GetMonthName((int)recurrencePattern.Start.Month)}");
                        }
                    }
                    else
                    {
                        switch (recurrencePattern.RepeatInterval)
                        {
                            case 1:
                                return TNT.T.t($"Every  year on day {recurrencePattern.Start.Day} of {GetMonthName(recurrencePattern.Start.Month)}");

                            case 2:
                                return TNT.T.t($"Every other year on day {recurrencePattern.Start.Day} of {GetMonthName(recurrencePattern.Start.Month)}");

                            default:
                                return TNT.T.t($"Every {recurrencePattern.RepeatInterval} years on day {recurrencePattern.Start.Day} of {GetMonthName(recurrencePattern.Start.Month)}");
                        }
                    }
            }
            // Reached for a null pattern or for a type with no case above.
            return "";
        }

        /// <summary>
        /// Opens a separate modal for editing a recurrence pattern. Every control mutates the
        /// pattern through one observable, and the sections built with DeferSync re-render when it
        /// changes. Only Done passes the result to onSubmit. Cancel just hides the modal.
        /// </summary>
        private static void RecurrenceCustomSelector(RecurrencePattern init, CalendarTypeForRecurrence calendarType, Func<RecurrencePattern, Task> onSubmit)
        {
            var md = UI.Modal(TNT.T.t("Custom recurrence"));
            var grid = UI.VStack().MinWidth(350.px());

            // Every control edits this shared instance through Update, which is what triggers the
            // DeferSync sections below to rebuild from the new state.
            var pattern = new SettableObservable<RecurrencePattern>(init);

            // The start picker is built once, outside any DeferSync, so it keeps its own state.
            // Its changes still flow into the pattern.
            grid.Add(UI.Label(TNT.T.t("Start")).P(8).Inline().SetContent(
                UI.DatePicker(pattern.Value.Start).OnChange((dp, e) => pattern.Update(p => p.Start = dp.Date))));

            // Rebuilt on each pattern change, so the selected interval and unit always reflect the
            // current pattern.
            grid.Add(UI.DeferSync(pattern, (currentPattern) =>
            {
                return UI.Label(TNT.T.t("Repeat every")).P(8).Inline().SetContent
                (
                    UI.HStack().Children
                    (
                        UI.Dropdown().Items
                        (
                            Enumerable.Range(1, 99).Select((n) =>
                            {
                                // Offers intervals 1 through 99. Each item's closure captures its
                                // own n, so selecting "7" writes 7.
                                var item = UI.DropdownItem(n.ToString());
                                if (n == currentPattern.RepeatInterval)
                                    item.Selected();
                                item.OnSelected(i => pattern.Update(p => p.RepeatInterval = n));
                                return item;
                            }).ToArray()
                        ),
                        UI.Dropdown().Items
                        (
                            UI.DropdownItem(TNT.T.t("day")).SelectedIf(currentPattern.PatternType == RecurrencePatternType.Daily).OnSelected(i =>
                            {
                                // Switching to days also marks all seven weekdays. Daily mode then
                                // starts from a full week, and its buttons show every day as
                                // active.
                                pattern.Update(p =>
                                {
                                    p.PatternType = RecurrencePatternType.Daily;
                                    p.WeekDays = Enum.GetNames(typeof(DayOfWeek)).Select(_ => true).ToArray();
                                });
                            }),
                            UI.DropdownItem(TNT.T.t("week")).SelectedIf(currentPattern.PatternType == RecurrencePatternType.Weekly).OnSelected(i => pattern.Update(p => p.PatternType = RecurrencePatternType.Weekly)),
                            UI.DropdownItem(TNT.T.t("month")).SelectedIf(currentPattern.PatternType == RecurrencePatternType.Monthly).OnSelected(i => pattern.Update(p => p.PatternType = RecurrencePatternType.Monthly)),
                            UI.DropdownItem(TNT.T.t("year")).SelectedIf(currentPattern.PatternType == RecurrencePatternType.Yearly).OnSelected(i => pattern.Update(p => p.PatternType = RecurrencePatternType.Yearly))
                        )
                    )
                );
            }));

            // Renders the mode-specific part: day buttons for daily and weekly, and a day-of-month
            // or weekday-position choice for monthly and yearly.
            grid.Add(UI.DeferSync(pattern, (currentPattern) =>
            {
                // Makes a factory for the day buttons. Each button toggles its weekday slot and
                // then runs onUpdate through Update, so the section re-renders. alwaysPrimary lets
                // daily mode show every button as active.
                Func<bool, int, Button> buttonFactory(Action<RecurrencePattern> onUpdate, bool alwaysPrimary)
                {
                    return (dayEnabled, dayIndex) =>
                    {
                        var btn = UI.Button(DayOfWeekNames[dayIndex].Substring(0, 1)).OnClick(() =>
                        {
                            // dayEnabled is the state at render time, so a click always flips that
                            // slot. For example, clicking an active Monday clears index 1.
                            currentPattern.WeekDays[dayIndex] = !dayEnabled;
                            pattern.Update(onUpdate);
                        }).NoPadding().H(35).W(35).MinWidth(30.px());

                        if (dayEnabled || alwaysPrimary)
                        {
                            btn.Primary();
                        }

                        return btn;
                    };
                }

                // Daily and weekly modes need a seven-slot array to draw buttons, so a missing one
                // is filled with all days enabled.
                if (currentPattern.WeekDays == null && (currentPattern.PatternType == RecurrencePatternType.Daily || currentPattern.PatternType == RecurrencePatternType.Weekly))
                    currentPattern.WeekDays = Enum.GetNames(typeof(DayOfWeek)).Select(_ => true).ToArray();

                switch (currentPattern.PatternType)
                {
                    // In daily mode, clicking a day both clears it and switches the pattern to
                    // weekly. For example, clicking Sunday on a daily pattern leaves a weekly
                    // pattern on Monday through Saturday.
                    case RecurrencePatternType.Daily:
                        return UI.Label(TNT.T.t("Repeat on")).P(8).SetContent(
                             UI.HStack().Children(Enumerable.Select(currentPattern.WeekDays, buttonFactory(p => p.PatternType = RecurrencePatternType.Weekly, true)).ToArray()));

                    // In weekly mode, the update assigns the already toggled array back to
                    // WeekDays, which only serves to push the change through the observable.
                    case RecurrencePatternType.Weekly:
                        return UI.Label(TNT.T.t("Repeat on")).P(8).SetContent(
                             UI.HStack().Children(Enumerable.Select(currentPattern.WeekDays, buttonFactory(p => p.WeekDays = currentPattern.WeekDays, false)).ToArray()));

                    // The choice is between a fixed day of month (Relative false) and the start
                    // weekday's position in the month (Relative true). For example, the 9th of a
                    // month that falls on a Tuesday offers "On day 9" or "On the Second Tuesday".
                    case RecurrencePatternType.Monthly:
                        var weekdayCountInMonth = RecurrencePattern.DayOfWeekInMonth(currentPattern.Start);

                        return UI.VStack().Children(
                            UI.ChoiceGroup("").Choices
                            (
                                UI.Choice(TNT.T.t($"On day {currentPattern.Start.Day}")).SelectedIf(!currentPattern.Relative).OnSelected(c =>
                                {
                                    pattern.Update(p =>
                                    {
                                        p.Relative = false;
                                    });
                                }),
                                UI.Choice(TNT.T.t($"On the {HumanizeCount(weekdayCountInMonth)} {currentPattern.Start.DayOfWeek.ToString()}")).SelectedIf(currentPattern.Relative).OnSelected(c =>
                                {
                                    pattern.Update(p =>
                                    {
                                        p.Relative = true;
                                    });
                                })
                            )
                        );

                    // The position within the month is also used for yearly patterns. For
                    // Google-like calendars the relative choice is disabled and the fixed-day
                    // choice is always shown selected, whatever Relative holds.
                    case RecurrencePatternType.Yearly:
                        var weekdayCountInYear = RecurrencePattern.DayOfWeekInMonth(currentPattern.Start);

                        return UI.VStack().Children(
                            UI.ChoiceGroup("").Choices
                            (
                                UI.Choice(TNT.T.t($"On day {currentPattern.Start.Day}")).SelectedIf(!currentPattern.Relative || calendarType == CalendarTypeForRecurrence.LikeGoogleCalendar).OnSelected(c =>
                                {
                                    pattern.Update(p =>
                                    {
                                        p.Relative = false;
                                    });
                                }),
                                UI.Choice(TNT.T.t($"On the {HumanizeCount(weekdayCountInYear)} {currentPattern.Start.DayOfWeek.ToString()}")).SelectedIf(currentPattern.Relative && calendarType != CalendarTypeForRecurrence.LikeGoogleCalendar).Disabled(calendarType == CalendarTypeForRecurrence.LikeGoogleCalendar).OnSelected(c =>
                                {
                                    pattern.Update(p =>
                                    {
                                        p.Relative = true;
                                    });
                                })
                            )
                        );

                    // Only the four pattern types have a layout. Any other type throws while the
                    // section renders.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(currentPattern.PatternType), currentPattern.PatternType, null);
                }
            }));

            // The end choice is rebuilt on each change, so only the input for the chosen end type
            // is enabled: the date for "On" and the count for "After".
            grid.Add(UI.Label(TNT.T.t("Ends")).P(8).SetContent(UI.DeferSync(pattern, (currentPattern) =>
            {
                return UI.HStack().Children
                (
                    UI.ChoiceGroup("").Choices
                    (
                        UI.Choice(TNT.T.t("Never")).H(40).SelectedIf(currentPattern.EndType == RecurrenceEndType.No).OnSelected((c) => pattern.Update(p => p.EndType = RecurrenceEndType.No)),
                        UI.Choice(TNT.T.t("On")).H(40).SelectedIf(currentPattern.EndType == RecurrenceEndType.DateUntill).OnSelected((c) => pattern.Update(p => p.EndType = RecurrenceEndType.DateUntill)),
                        UI.Choice(TNT.T.t("After")).H(40).SelectedIf(currentPattern.EndType == RecurrenceEndType.NumberOfOccurrences).OnSelected((c) => pattern.Update(p => p.EndType = RecurrenceEndType.NumberOfOccurrences))
                    ),
                    UI.VStack().Children
                    (
                        UI.Empty().H(40),
                        UI.DatePicker(pattern.Value.End).Disabled(!(currentPattern.EndType == RecurrenceEndType.DateUntill)).H(40).OnChange((dp, e) => pattern.Update(p => p.End = dp.Date)),
                        UI.HStack().H(40).AlignItemsCenter().Children
                        (
                            UI.TextBox(pattern.Value.EndOccurrencesCount.ToString()).Disabled(!(currentPattern.EndType == RecurrenceEndType.NumberOfOccurrences)).OnChange((tb, e) =>
                            {
                                // Text that does not parse leaves the stored count unchanged. The
                                // validation rule separately flags zero, negative or non-numeric
                                // input on the text box.
                                int occurences;
                                if (int.TryParse(tb.Text, out occurences))
                                {
                                    pattern.Update(p => p.EndOccurrencesCount = occurences);
                                }
                            }).MaxWidth(40.px()).Validation(tb => Validation.NonZeroPositiveInteger(tb)),
                            UI.TextBlock(TNT.T.t("occurrences"))
                        )
                    )
                );
            }
            )));

            // Done waits for onSubmit before hiding. The caller receives the edited pattern
            // instance itself, not a copy.
            md.SetFooterCommands(
                UI.Button("Done").Primary().OnClickSpinWhile(async () =>
                {
                    await onSubmit(pattern.Value);
                    md.Hide();
                }),
                UI.Button("Cancel").OnClick(() => md.Hide())
            );

            md.Content(grid);
            md.Show();
        }

        /// <summary>
        /// Localized words for a weekday's position in the month. Any unlisted value gives an empty
        /// string.
        /// </summary>
        private static string HumanizeCount(IndexInMonthOrYear weekdayCountInMonth)
        {
            return weekdayCountInMonth switch
            {
                IndexInMonthOrYear.First => TNT.T.t("First"),
                IndexInMonthOrYear.Second => TNT.T.t("Second"),
                IndexInMonthOrYear.Third => TNT.T.t("Third"),
                IndexInMonthOrYear.Fourth => TNT.T.t("Fourth"),
                IndexInMonthOrYear.Last => TNT.T.t("Last"),
                _ => ""
            };
        }

        /// <summary>
        /// Looks for the first day of week in three places, in order: the calendar's metadata, the
        /// calendar API, and the user's preferences. The winner is delivered through OnResult
        /// rather than a return value.
        /// </summary>
        private static async Task GetCalendarFirstDayIfWeek(CalendarData calendar, Action<DayOfWeek> OnResult)
        {
            // The metadata value is parsed as a DayOfWeek name or number. OnResult runs
            // synchronously here because nothing has been awaited yet.
            if (calendar.Metadata.TryGetValue(_CalendarRenderer.FirstDayOfWeekKey, out var calendarFirstDayOfWeek))
            {
                OnResult((DayOfWeek)Enum.Parse(typeof(DayOfWeek), calendarFirstDayOfWeek));
            }
            else
            {
                // Only a null, empty or whitespace answer falls back to the user preference. Any
                // other string is parsed, and Enum.Parse throws if it names no weekday.
                var fetchedCalendarFirstDayOfWeek = await Mosaik.API.Calendar.GetFirstDayOfWeek(calendar.UID);
                if (string.IsNullOrWhiteSpace(fetchedCalendarFirstDayOfWeek))
                {
                    // The preference's numeric value is cast straight to DayOfWeek, where 0 is
                    // Sunday.
                    OnResult((DayOfWeek)(await Mosaik.API.User.GetPreferences()).FirstDayOfWeek);
                }
                else
                {
                    OnResult((DayOfWeek)Enum.Parse(typeof(DayOfWeek), fetchedCalendarFirstDayOfWeek));
                }
            }
        }

        /// <summary>
        /// Builds the calendar dropdown. Each item carries its CalendarData, and selecting it calls
        /// onCalendarSelected. The matching calendar is also reported once while the dropdown is
        /// built.
        /// </summary>
        private static IComponent CalendarSelectorSync(UID128 calendarUID, CalendarData[] calendars, Action<CalendarData> onCalendarSelected)
        {
            bool anySelected = false;
            string selectedCalendarText = "";
            var items = new List<Dropdown.Item>();


            foreach (var cal in calendars)
            {
                // Each item shows the source's icon, the calendar name and a dot in the calendar's
                // colour. The selected view has extra right padding on the dot.
                var sourceDisplay = Sources.GetSourceDisplay(cal.Source);
                var icon = sourceDisplay.IconOrImageCompoinent(true, false).W(16).H(16);
                // The unselected and selected views each get their own icon component, so the two
                // views never share one element.
                var iconSelected = sourceDisplay.IconOrImageCompoinent(true, false).W(16).H(16);

                string backgroundColor = CalendarsView.GetCalendarBackgroundColor(cal);
                string textColor = CalendarsView.GetCalendarTextColor(cal);

                var btn = UI.HStack().WS().Padding("4px 8px 4px 8px").Children
                (
                    icon,
                    UI.TextBlock(cal.DisplayName).W(10).TextLeft().Ellipsis().Grow(1).PL(8),
                    UI.Icon("fas fa-circle", TextSize.Small, backgroundColor).PL(8)
                );

                var btnSelected = UI.HStack().WS().Padding("4px 8px 4px 8px").Children
                (

                    iconSelected,
                    UI.TextBlock(cal.DisplayName).W(10).TextLeft().Ellipsis().Grow(1).PL(8),
                    UI.Icon("fas fa-circle", TextSize.Small, backgroundColor).PL(8).PR(12)
                );

                // The calendar is attached as item data, so the selection handler can recover it
                // by casting selectedItem.Data.
                var item = new Dropdown.Item(btn, btnSelected).WS();
                item.SetData(cal);

                // Only the first match is selected. A null UID selects the first calendar, and a
                // UID that matches nothing leaves no item selected and never calls the callback.
                if (!anySelected && (UID128.IsNull(calendarUID) || calendarUID == cal.UID))
                {
                    anySelected = true;
                    item.Selected();
                    // The dropdown's tooltip uses the source's display name, not the calendar's
                    // own name.
                    selectedCalendarText = sourceDisplay.DisplayName;

                    // Called synchronously while the list is still being built, so callers see
                    // their selection handler run before the dropdown is returned.
                    onCalendarSelected(cal);
                }

                item.OnSelected(selectedItem =>
                {
                    CalendarData targetCalendar = (CalendarData)selectedItem.Data;
                    onCalendarSelected(targetCalendar);
                });
                item.Tooltip(cal.DisplayName);
                items.Add(item);
            }

            // The tooltip is fixed at build time. Later selections do not change it.
            var dropdown = UI.Dropdown().WS().Tooltip(selectedCalendarText)
              .Items(items.ToArray()).TabIndex(2);

            // The inner element is stretched to full width in addition to WS() on the component,
            // so the selector fills its grid cell.
            dropdown.InnerElement.SetStyle(s => s.width = "100%");
            return dropdown;
        }

        /// <summary>
        /// Loads all calendars from the API before rendering and then delegates to
        /// CalendarSelectorSync. Until the list arrives, the deferred component stands in for the
        /// dropdown.
        /// </summary>
        private static IComponent CalendarSelector(UID128 calendarUID, Action<CalendarData> onCalendarSelected)
        {
            return UI.Defer(async () =>
            {
                var calendars = await Mosaik.API.Calendar.ListCalendar();
                return CalendarSelectorSync(calendarUID, calendars, onCalendarSelected);
            }).WS().Class("tss-default-component-margin");
        }

        /// <summary>
        /// Tells which recurrence options to offer. Google-like calendars cannot pick a relative
        /// yearly pattern in the custom dialog, and Outlook-like calendars can.
        /// </summary>
        private enum CalendarTypeForRecurrence
        {
            LikeGoogleCalendar,
            LikeOutlook
        }
    }
}
