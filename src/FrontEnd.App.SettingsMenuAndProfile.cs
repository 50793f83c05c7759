/*
 * Starts two background loads when the profile and menu settings are set up: the user info, and
 * the changelog check that highlights the help buttons when unseen entries exist.
 */
using Mosaik.FrontEnd.AppSystem;
using Mosaik.FrontEnd.Components;
using Mosaik.Helpers;
using Tesserae;
using TNT;
using Mosaik.API;
using Mosaik.Core.Shared;
using static H5.Core.dom;
using Mosaik.Schema;

namespace Mosaik
{
    public static partial class App
    {
        public static partial class Sidebar
        {
            /// <summary>
            /// Profiles, changelog, and keyboard settings
            /// </summary>
            static void SettingsMenuAndProfile(SettingSaver<UserPreferencesShared> settingSaver)
            {
                // The tasks are discarded so both requests run without holding up sidebar setup;
                // nothing here waits for them or sees their exceptions.
                _ = LoadUserInfoOnce();
                _ = HasNewChangelogEntries();
            }
        }
    }
}
