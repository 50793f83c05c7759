using System.Collections.Generic;

namespace Mosaik.Schema
{
    /// <summary>Where a calendar event takes place: a name (which may be a meeting link) and an address.</summary>
    public class EventLocation
    {
        public string DisplayName { get; set; }
        public string Address { get; set; }
        /// <summary>A link found in the location (e.g. a meeting link).</summary>
        public string Url { get; set; }
        /// <summary>Coordinates of the place; 0 when not known.</summary>
        public float LatitudeDegrees { get; set; }
        public float LongitudeDegrees { get; set; }

        /// <summary>The lines that describe the location: its name, then its address if it has one.</summary>
        public static IEnumerable<string> EventLocationToString(EventLocation location)
        {
            if (location is null) yield break;
            yield return location.DisplayName;
            if (!string.IsNullOrWhiteSpace(location.Address) && location.Address != location.DisplayName)
                yield return location.Address;
        }
    }
}
