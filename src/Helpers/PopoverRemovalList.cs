using System;
using System.Collections.Generic;

namespace Mosaik.Helpers
{
    /// <summary>The tidy-ups that close open popovers (previews, cards) when the page content changes.</summary>
    public static class PopoverRemovalList
    {
        private static readonly List<Action> _tidyups = new List<Action>();

        public static void RegisterPopoverTidyup(Action tidyup)
        {
            if (tidyup != null && !_tidyups.Contains(tidyup)) _tidyups.Add(tidyup);
        }

        /// <summary>Runs every registered tidy-up; one that fails does not stop the others.</summary>
        public static void DestroyAll()
        {
            foreach (var tidyup in _tidyups.ToArray())
            {
                try { tidyup(); }
                catch (Exception e) { H5.Core.dom.console.log("Popover tidy-up failed", e.ToString()); }
            }
        }
    }
}
