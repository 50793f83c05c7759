/*
 * Hosts a JavaScript FullCalendar instance inside a given container element and exposes it to C#
 * code. The calendar is built and rendered only once the container is mounted, and it is destroyed
 * when the container is removed. Clicks and selections arrive through JavaScript callbacks, which
 * the private handlers pass on to the public C# events. The navigation, view and event-source
 * methods forward to the live calendar object, so they depend on the container having been mounted
 * first; until then `View` returns null.
 */
using H5.Core;
using static H5.Core.dom;
using System;
using System.Linq;
using Tesserae;
using Mosaik.Schema;
using UID;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Desktop.FullCalendar;
using Date = H5.Core.es5.Date;

namespace Mosaik.Helpers.JS
{
	public class FullCalendar
	{
		/// <summary>
		/// The names are lower-case because `ToString` passes them through unchanged and they are
		/// joined with a scope to form FullCalendar view names. For example, `dayGrid` with `Month`
		/// gives "dayGridMonth", and `timeGrid` with `Week` gives "timeGridWeek".
		/// </summary>
		public enum FullCalendarViewType
		{
			dayGrid,
			list,
			timeGrid
		}

		public enum FullCalendarViewScope
		{
			Day,
			Week,
			Month,
			Year,
		}

		public delegate void OnRenderedEventHandler();
		public event OnRenderedEventHandler OnRendered;

		public delegate void OnEventClickEventHandler(CalendarEventImported @event);
		public event OnEventClickEventHandler OnEventClick;

		public delegate void OnDateClickEventHandler(FullCalendarDateClickData fullCalendarDateClickData);
		public event OnDateClickEventHandler OnDateClick;

		public delegate void OnSelectEventHandler(FullCalendarSelect fullCalendarDateClickData);
		public event OnSelectEventHandler OnSelect;

		public delegate void OnUnselectEventHandler(FullCalendarUnselect fullCalendarDateClickData);
		public event OnUnselectEventHandler OnUnselect;

		void _onEventClick(FullCalendarClickEvent fullCalendarEvent)
		{
			// Only the clicked event's `extendedProps` reach subscribers, read as a
			// `CalendarEventImported`, rather than the whole FullCalendar event object.
			OnEventClick?.Invoke(fullCalendarEvent.@event.extendedProps);
		}

		void _onDateClick(FullCalendarDateClickData fullCalendarDateClickData)
		{
			OnDateClick?.Invoke(fullCalendarDateClickData);
		}

		void _onSelect(FullCalendarSelect fullCalendarSelect)
		{
			OnSelect?.Invoke(fullCalendarSelect);
		}

		void _onUnselect(FullCalendarUnselect fullCalendarUnselect)
		{
			OnUnselect?.Invoke(fullCalendarUnselect);
		}

		readonly HTMLElement Container;
		object _calendar;

		public FullCalendar(
			HTMLElement container,
			double initialDate,
			FullCalendarViewType fullCalendarViewType,
			FullCalendarViewScope fullCalendarViewScope,
			FullCalendarEventSource[] eventSources,
			int firstDay,
			bool weekNumbers = true,
			Date scrollTime = null
		)
		{

			Container = container;

			// The calendar is built inside this callback, so `_calendar` stays null until the
			// container is mounted.
			DomObserver.WhenMounted(container, () =>
			{
				var viewTypes = string.Join(",", Enum.GetNames(typeof(FullCalendarViewType)));

				// The private handlers are wrapped as delegates so the options object can hand
				// them to FullCalendar as callbacks.
				var _eventClick = new Action<FullCalendarClickEvent>(_onEventClick);
				var _dateClick = new Action<FullCalendarDateClickData>(_onDateClick);
				var _select = new Action<FullCalendarSelect>(_onSelect);
				var _unselect = new Action<FullCalendarUnselect>(_onUnselect);

				// The anonymous object is passed to the JavaScript constructor as its options. For
				// example, `timeGrid` with `Day` gives `initialView` "timeGridDay". `slotDuration`
				// sets 15-minute time slots.
				var options = new
				{
					initialView = fullCalendarViewType.ToString() + fullCalendarViewScope.ToString(),
					initialDate,
					navLinks = false,
					eventSources,
					eventClick = _eventClick,
					dateClick = _dateClick,
					select = _select,
					unselect = _unselect,
					weekNumberCalculation = "ISO",
					weekNumbers,
					selectable = true,
					locale = "en-gb",
					firstDay = firstDay,
					unselectAuto = true,
					nowIndicator = true,
					dayMaxEvents = true,
					editable = true,
					expandRows = true,
					slotDuration = "00:15:00",
				};

				// `scrollTime` is added only when it is given, because the anonymous type has no
				// such member. It is formatted as 24-hour hours, minutes and seconds, such as
				// "08:30:00".
				if (scrollTime != null)
					H5.Script.Set(options, "scrollTime", scrollTime.toLocaleTimeString(new string[0], new H5.Core.es5.Intl.DateTimeFormatOptions() { hour = "2-digit", minute = "2-digit", second = "2-digit", hour12 = false }));

				// `_calendar` is assigned before `render`. `OnRendered` then fires synchronously,
				// so handlers attached after construction but before mounting still receive it.
				_calendar = H5.Script.Write<object>("new FullCalendar.Calendar({0}, {1})", container, options);
				H5.Script.Write("{0}.render()", _calendar);

				OnRendered ?.Invoke();

				// Teardown is registered only after the calendar exists. Any exception thrown by
				// `destroy` is swallowed, so removing the element never throws here.
				DomObserver.WhenRemoved(container, () =>
				{
					try
					{
						H5.Script.Write("{0}.destroy()", _calendar);
					}
					catch
					{

					}
				});
			});
		}

		public void AddEventSource(FullCalendarEventSource eventSource)
		{
			H5.Script.Write("{0}.addEventSource({1})", _calendar, eventSource);
		}

		public FullCalendarEventSource GetEventSourceById(UID128 uid)
		{
			// The UID is passed as its string form and matched against the event sources' ids.
			return H5.Script.Write<FullCalendarEventSource>("{0}.getEventSourceById({1})", _calendar, uid.ToString());
		}

		public void GoToDate(Date date)
		{
			H5.Script.Write("{0}.gotoDate({1})", _calendar, date);
		}

		public void Today()
		{
			H5.Script.Write("{0}.today()", _calendar);
		}

		public void Prev()
		{
			H5.Script.Write("{0}.prev()", _calendar);
		}

		public void Next()
		{
			H5.Script.Write("{0}.next()", _calendar);
		}

		public void ChangeView(FullCalendarViewType viewType, FullCalendarViewScope scope)
		{
			H5.Script.Write("{0}.changeView({1})", _calendar, viewType.ToString() + scope.ToString());
		}

		public void ChangeView(FullCalendarViewType viewType, FullCalendarViewScope scope, Date date)
		{
			H5.Script.Write("{0}.changeView({1}, {2})", _calendar, viewType.ToString() + scope.ToString(), date);
		}

		public void ChangeView(FullCalendarViewType viewType, FullCalendarViewScope scope, Date start, Date end)
		{
			// This overload passes an explicit visible range of `start` to `end` instead of a
			// single date.
			H5.Script.Write("{0}.changeView({1},{ start: {2}, end: {3}})", _calendar, viewType.ToString() + scope.ToString(), start, end);
		}

		public void RefetchEvents()
		{
			H5.Script.Write("{0}.refetchEvents()", _calendar);
		}

		public FullCalendarView View
		{
			// This returns null while `_calendar` has not been created, that is, before the
			// container is mounted.
			get => (_calendar != null) ? H5.Script.Write<FullCalendarView>("{0}.view", _calendar) : null;
		}
	}
}
