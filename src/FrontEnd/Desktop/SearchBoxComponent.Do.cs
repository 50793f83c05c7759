/*
 * Gives the search box a shorthand for running an action once after a delay through
 * window.setTimeout, plus a no-op action.
 */
using System;
using static H5.Core.dom;

namespace Mosaik.FrontEnd.Desktop
{
    public partial class SearchBoxComponent
    {
        /// <summary>Small timing helpers.</summary>
        private static class Do
        {
            public static void After(int milliseconds, Action action) => window.setTimeout(_ => action(), milliseconds);

            public static void Nothing() { }
        }
    }
}
