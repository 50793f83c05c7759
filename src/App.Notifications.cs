using static H5.Core.dom;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>Whether the server last said there are unseen workspace notifications.</summary>
        private static bool _hasGlobalNotification;

        /// <summary>What the page area holds before the first page is shown: an empty placeholder.</summary>
        private static HTMLElement CreatePageContent() => Tesserae.UI.Div(Tesserae.UI._("app-content app-content-placeholder"));

        /// <summary>Keeps the server's notification status; when it turns on, the notifications are fetched at once.</summary>
        private static void SetStatusAndMaybeSend(NotificationStatus status)
        {
            var turnedOn = status.Status && !_hasGlobalNotification;
            _hasGlobalNotification = status.Status;
            if (turnedOn) NotificationChecker?.CheckImmediately();
        }
    }
}
