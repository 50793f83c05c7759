/*
 * Typed shapes for the option and callback objects exchanged with the FullCalendar JavaScript
 * library. Because every class carries the H5 object-literal attribute, instances become plain
 * JavaScript objects whose property names match the lowercase C# names. The library receives them
 * as options or passes them to callbacks. The main contract is on the event source: its events
 * delegate receives a fetch range and answers through one of two callbacks.
 */
using System;
using H5;
using static H5.Core.es5;
using UID;
using static H5.Core.dom;
using TNT;
using Tesserae;
using Mosaik.Components;
using static Mosaik.UI;
using Date = H5.Core.es5.Date;
using MouseEvent = H5.Core.dom.Literals.Types.MouseEvent;
using JSProps = H5.ObjectLiteralAttribute;

namespace Mosaik.FrontEnd.Desktop.FullCalendar
{
	/// <summary>
	/// An event source as the calendar sees it. Colours, editability flags and display rules apply
	/// to all events the source supplies.
	/// </summary>
	[JSProps]
	public class FullCalendarEventSource
	{
		/// <summary>
		/// A typed identifier kept next to the library's own string id.
		/// </summary>
		public UID128 UID { get; set; }

		public string id { get; set; }
		public string url { get; set; }
		public string color { get; set; }
		public string textColor { get; set; }
		public string borderColor { get; set; }
		public string backgroundColor { get; set; }
		public string format { get; set; }
		public string className { get; set; }

		public bool editable { get; set; }
		public bool startEditable { get; set; }
		public bool durationEditable { get; set; }
		public bool resourceEditable { get; set; }

		public string display { get; set; }
		public string constraint { get; set; }
		public string overlap { get; set; }
		public string allow { get; set; }

		public string defaultAllDay { get; set; }

		public string success { get; set; }
		public string failure { get; set; }
		public string eventDataTransform { get; set; }
		/// <summary>
		/// Held as a delegate rather than as data, so invoking it runs the supplied action.
		/// </summary>
		public Action remove { get; set; }

		/// <summary>
		/// Called with the range to load. It should call the second argument with the events for
		/// that range, or the third with an error message.
		/// </summary>
		public Action<FullCalendarFetchInfo, Action<FullCalendarEvent[]>, Action<string>> events { get; set; }
	}

	/// <summary>
	/// Describes the visible calendar view. The active range and the current range are kept as
	/// separate pairs of dates.
	/// </summary>
	[JSProps]
	public class FullCalendarView
	{
		public string type { get; set; }
		public string title { get; set; }
		public Date activeStart { get; set; }
		public Date activeEnd { get; set; }
		public Date currentStart { get; set; }
		public Date currentEnd { get; set; }
		public object calendar { get; set; }
	}

	/// <summary>
	/// The range handed to the events delegate, as Date objects, as strings and with its time zone.
	/// </summary>
	[JSProps]
	public class FullCalendarFetchInfo
	{
		public Date start { get; set; }
		public Date end { get; set; }
		public string startStr { get; set; }
		public string endStr { get; set; }
		public string timeZone { get; set; }
	}

	[JSProps]
	public class FullCalendarDateClickData
	{
		public Date date { get; set; }
		public string dateStr { get; set; }
		public bool allDay { get; set; }
		public HTMLElement dayEl { get; set; }
		public object jsEvent { get; set; }
		public object view { get; set; }
		public object resource { get; set; }
	}

	/// <summary>
	/// Data for a completed selection. Unlike the unselect shape, the mouse event and view are
	/// typed here.
	/// </summary>
	[JSProps]
	public class FullCalendarSelect
	{
		public Date start { get; set; }
		public Date end { get; set; }
		public string startStr { get; set; }
		public string endStr { get; set; }
		public bool allDay { get; set; }
		public MouseEvent jsEvent { get; set; }
		public FullCalendarView view { get; set; }
		public object resource { get; set; }
	}

	[JSProps]
	public class FullCalendarUnselect
	{
		public Date start { get; set; }
		public Date end { get; set; }
		public string startStr { get; set; }
		public string endStr { get; set; }
		public bool allDay { get; set; }
		public object jsEvent { get; set; }
		public object view { get; set; }
		public object resource { get; set; }
	}

	/// <summary>
	/// Passed when an event is clicked: the clicked event, its element, the browser mouse event and
	/// the view.
	/// </summary>
	[JSProps]
	public class FullCalendarClickEvent
	{
		public FullCalendarEvent @event { get; set; }
		public HTMLElement el { get; set; }
		public H5.Core.dom.MouseEvent jsEvent { get; set; }
		public object view { get; set; }
	}
}
