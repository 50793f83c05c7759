// Stand-in for the H5 toolchain's event loop: as in the browser, an exception thrown by a callback
// (an async event handler, a timer) is logged to the console and the page goes on running.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace H5
{
    public sealed class BrowserSynchronizationContext : SynchronizationContext
    {
        private static readonly BrowserSynchronizationContext Instance = new BrowserSynchronizationContext();

        [ModuleInitializer]
        internal static void Install() => SetSynchronizationContext(Instance);

        // The runtime's thread pool clears the context after each job it runs on the page's one
        // thread: code entered from the page (callbacks, routes) sets it again, so that an async
        // void handler's exception is logged instead of ending the runtime.
        public static void EnsureCurrent() { if (Current != Instance) SetSynchronizationContext(Instance); }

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
