using System;
using System.Collections.Generic;
using static H5.Core.dom;

namespace Mosaik.Core.Shared
{
    /// <summary>Runs an action once calls stop coming: each new call within the delay restarts the wait.</summary>
    public sealed class Debouncer
    {
        private static readonly Dictionary<string, double> _timeouts = new Dictionary<string, double>();
        private double _timeout;

        /// <summary>Debounces the calls made with the same <paramref name="key"/>.</summary>
        public static void Debounce(string key, Action action, int delayMs)
        {
            if (_timeouts.TryGetValue(key, out var pending)) window.clearTimeout(pending);
            _timeouts[key] = window.setTimeout(_ =>
            {
                _timeouts.Remove(key);
                action();
            }, delayMs);
        }

        /// <summary>Debounces the calls made through this instance.</summary>
        public void Debounce(Action action, int delayMs)
        {
            window.clearTimeout(_timeout);
            _timeout = window.setTimeout(_ => action(), delayMs);
        }
    }
}
