/*
 * Polls the notification list on a browser timer: each check cancels any pending timeout, fetches
 * in the background, passes the result or exception to an optional one-time callback and then to
 * Updated subscribers, and schedules the next check. The timeout handle doubles as state, with
 * zero meaning a fetch is running.
 */
using H5;
using static H5.Core.dom;
using Mosaik.API;
using Mosaik.Schema;
using System;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.Helpers
{
    public sealed class NotificationChecker
    {
        public NotificationChecker(TimeSpan interval)
        {
            _interval = interval;
            // A non-zero value lets the first call run a check; zero is kept for a fetch in progress.
            _timeoutID = -1;
        }

        public void CheckImmediately(Action<(NotificationList notifications, Exception error)> oneTimeOnlyCallback = null)
        {
            // A call made while a fetch is running returns at once, so its callback is never
            // invoked.
            if (_timeoutID == 0) return;
            window.clearTimeout(_timeoutID);
            _timeoutID = 0;

            Task.Run(async () =>
            {
                try
                {
                    var notifications = await Notifications.ListNotifications();
                    oneTimeOnlyCallback?.Invoke((notifications, null));
                    OnUpdated((notifications, null));
                }
                catch (Exception ex)
                {
                    oneTimeOnlyCallback?.Invoke((null, ex));
                    OnUpdated((null, ex));
                }

                // Reached after success or failure, so errors do not stop the polling.
                Start();
            }
            ).FireAndForget();
        }

        public event EventHandler<(NotificationList notifications, Exception error)> Updated;

        void OnUpdated((NotificationList notifications, Exception error) result) => Updated?.Invoke(this, result);

        /// <summary>
        /// The timer reenters CheckImmediately, which clears this handle before fetching.
        /// </summary>
        void Start() => _timeoutID = window.setTimeout(args => CheckImmediately(), _interval.TotalMilliseconds);

        readonly TimeSpan _interval;
        double _timeoutID;
    }
}
