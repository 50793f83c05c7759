/*
 * Declares the sidebar's three modes; MainControls checks the mode so that only App mode saves
 * changes to the automatic sidebar order into the user's preferences.
 */
using Newtonsoft.Json;
using Tesserae;
using H5;
using static H5.Core.dom;
using Mosaik.API;
using Mosaik.Core.Shared;
using Mosaik.FrontEnd.Components;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Workspaces;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>Code for the left sidebar used in the web UI</summary>
        public static partial class Sidebar
        {
            public enum Mode
            {
                App,
                Settings,
                Preferences
            }
        }
    }
}
