/*
 * A date-and-time input with an optional time-zone dropdown, whose result is read back as a
 * DateTimeOffset. Its content is deferred and rebuilt whenever the all-day or show-time-zones
 * observables change. The first build loads the time-zone list and turns the initial moment into a
 * wall-clock time for the selected zone. The picker and dropdown handlers then update
 * SelectedDateTime or SelectedTimeZoneIANA and raise Changed.
 */
using H5;
using H5.Core;
using Mosaik.API;
using Mosaik.Components.Nodes;
using Mosaik.Core;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Helpers;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using Tesserae;
using dom = H5.Core.dom;

namespace Mosaik.Components.Nodes
{
    public class CalendarDateTimeTimeZoneSelector : IComponent
	{
        private IComponent _content;
        /// <summary>
        /// Stays null until the deferred builder first runs, since the list is only fetched there.
        /// </summary>
        private Dictionary<string, TimeZoneInfoData> _timezones;

        public DateTimeOffset SelectedDateTimeWithOffset
        {
            get
            {
                // Reading this before the first render has loaded the zones throws, so callers
                // must wait for content to build.
                if (_timezones is null)
                {
                    throw new Exception("Timezone info not yet loaded");
                }

                // Zones are matched by their IANA identifier on the value; the dictionary keys are
                // not consulted.
                if(!string.IsNullOrWhiteSpace(SelectedTimeZoneIANA) && _timezones.TryGetFirst(tz => SelectedTimeZoneIANA == tz.Value.IANATimeZoneIdentifier, out var timezone))
                {
                    return SelectedDateTime.ToTimeZone(timezone.Value);
                }
                else
                {
                    // With no matching zone, the wall-clock time is treated as the local zone's
                    // time.
                    return SelectedDateTime.ToDateTimeOffsetWithLocalTimezone();
                }
            }
        }

        public DateTime SelectedDateTime { get; private set; }
        public string SelectedTimeZoneIANA { get; private set; }

        /// <summary>
        /// Keeps later rebuilds, such as toggling all-day, from reloading the zone list or
        /// resetting the user's chosen time to the initial one.
        /// </summary>
        private bool _initialized;
        public event Action Changed;

        public CalendarDateTimeTimeZoneSelector(SettableObservable<bool> allDayShown, ReadOnlyObservable<bool> timeZonesShown, DateTimeOffset initDateTime, string initTimeZoneIANA)
        {
            // A null or empty initial zone becomes the local zone code, so a zone is normally set
            // before the list loads.
            SelectedTimeZoneIANA = string.IsNullOrEmpty(initTimeZoneIANA) ? DateTimeHelpers.LOCAL_TIMEZONE_IANA_CODE : initTimeZoneIANA;
            _content = UI.Defer(allDayShown, timeZonesShown, async (currentAllDay, currentTimeZonesShown) =>
            {
                if (!_initialized)
                {
                    _timezones = await Calendar.ListTimeZones();
                    _initialized = true;

                    DateTime selectedDateTime;
                    if(!string.IsNullOrWhiteSpace(SelectedTimeZoneIANA) 
                            && _timezones.TryGetFirst(tz => SelectedTimeZoneIANA == tz.Value.IANATimeZoneIdentifier, out var timezone))
					{
                        // When the incoming offset already equals the zone's UTCOffset,
                        // the wall-clock time is kept as is; otherwise the moment is first
                        // converted into the selected zone.
                        if (initDateTime.Offset != timezone.Value.UTCOffset)
                        {
                            selectedDateTime = initDateTime.ToTimeZone(timezone.Value);
                        }
                        else
                        {
                            selectedDateTime = initDateTime.ToLocalDateTimeSkipOffset();
                        }
					}
                    else
                    {
                        // This applies only when the selection is blank and the loaded list
                        // contains the local zone code.
                        if(string.IsNullOrWhiteSpace(SelectedTimeZoneIANA) && _timezones.Any(tz => tz.Value.IANATimeZoneIdentifier == DateTimeHelpers.LOCAL_TIMEZONE_IANA_CODE))
						{
                            selectedDateTime = initDateTime.ToLocalDateTime();
                        }
                        else
						{
                            // Otherwise the offset is dropped and the wall-clock part of the
                            // initial value is kept unchanged.
                            selectedDateTime = initDateTime.DateTime;
                        }
					}

                    SelectedDateTime = selectedDateTime;
                }

                return UI.HStack().AlignItemsCenter().WS().NoWrap().Children(
                        !currentAllDay ? UI.DateTimePicker(SelectedDateTime).OnChange((p, e) => {
                            SelectedDateTime = p.DateTime;
                            Changed?.Invoke();
                        }).W(10).Grow(1) :
                        UI.DatePicker(SelectedDateTime).OnChange((p, e) => {
                            // The date-only picker keeps the previous time of day. For example,
                            // 14:30 on one day moved to another day stays 14:30, so leaving
                            // all-day mode restores the time. Sub-second parts are dropped.
                            SelectedDateTime = new DateTime(p.Date.Year, p.Date.Month, p.Date.Day, SelectedDateTime.Hour, SelectedDateTime.Minute, SelectedDateTime.Second);
                            Changed?.Invoke();
                        }).W(10).Grow(1),
                        !currentTimeZonesShown || currentAllDay ? UI.Empty() :
                        UI.Dropdown().W(50.percent()).Items(_timezones.Values.Select(tz =>
                                UI.DropdownItem(tz.DisplayName, "")
                                .SelectedIf((!string.IsNullOrWhiteSpace(SelectedTimeZoneIANA) && SelectedTimeZoneIANA == tz.IANATimeZoneIdentifier) ||
                                            (string.IsNullOrWhiteSpace(SelectedTimeZoneIANA) && tz.IANATimeZoneIdentifier == DateTimeHelpers.LOCAL_TIMEZONE_IANA_CODE))
                                .OnSelected(_ => {
                                    SelectedTimeZoneIANA = tz.IANATimeZoneIdentifier;
                                    Changed?.Invoke();
                                })
                            ).ToArray())
                );
            }).WS();
        }

        /// <summary>
        /// Returns the deferred content, which builds itself asynchronously once the zone list has
        /// loaded.
        /// </summary>
        public dom.HTMLElement Render()
        {
            return _content.Render();
        }
    }
}
