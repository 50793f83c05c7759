// Stand-in for the H5 toolchain's event loop: as in the browser, an exception thrown by a callback
// (an async event handler, a timer) is logged to the console and the page goes on running.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace H5
{
    internal sealed class BrowserSynchronizationContext : SynchronizationContext
    {
        private static readonly BrowserSynchronizationContext Instance = new BrowserSynchronizationContext();

        [ModuleInitializer]
        internal static void Install() => SetSynchronizationContext(Instance);

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ => Run(d, state));

        public override void Send(SendOrPostCallback d, object state) => Run(d, state);

        private static void Run(SendOrPostCallback d, object state)
        {
            var previous = Current;
            SetSynchronizationContext(Instance);
            try { d(state); }
            catch (Exception e) { Core.dom.console.error("Uncaught " + e); }
            finally { SetSynchronizationContext(previous); }
        }
    }
}
