using System;

namespace Mosaik.Schema
{
    /// <summary>The signed-in user's preferences that the server keeps for every device.</summary>
    public class UserPreferencesShared
    {
        /// <summary>Index of a DayOfWeek (Sunday is 0).</summary>
        public int FirstDayOfWeek { get; set; } = (int)DayOfWeek.Monday;
        public bool ShowEmptyContactsAndOrganizations { get; set; }
        public bool AutoMarkEmailAsRead { get; set; }
        public string[] SidebarOrder { get; set; }
        /// <summary>Date of the newest changelog entry the user has seen.</summary>
        public DateTimeOffset? LastSeenChangelog { get; set; }

        /// <summary>A copy with the newest seen changelog entry set to <paramref name="latest"/>.</summary>
        public UserPreferencesShared With(DateTimeOffset? latest)
        {
            var copy = (UserPreferencesShared)MemberwiseClone();
            copy.LastSeenChangelog = latest;
            return copy;
        }
    }
}
