using System;
using static H5.Core.dom;

namespace Mosaik.Helpers
{
    /// <summary>Runs work on the browser's event loop (the page's one UI thread), after the current task.</summary>
    public static class MainThread
    {
        public static void Dispatch(Action action) => window.setTimeout(_ => action(), 0);
    }
}
