using Mosaik.Helpers;
using Tesserae;
using TNT;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>Whether the server last said there are unseen workspace notifications.</summary>
        private static bool _hasGlobalNotification;

        /// <summary>Keeps the server's notification status; when it turns on, the notifications are fetched at once.</summary>
        private static void SetStatusAndMaybeSend(NotificationStatus status)
        {
            var turnedOn = status.Status && !_hasGlobalNotification;
            _hasGlobalNotification = status.Status;
            if (turnedOn) NotificationChecker?.CheckImmediately();
        }

        /// <summary>After the front end was updated, tells the user once per version.</summary>
        private static void CheckHasShownWhatsNew()
        {
            const string key = "whats-new-shown-for";
            var shownFor = UserStorage.Get(key);
            if (shownFor == FrontEndHash) return;
            if (shownFor != null) Tesserae.UI.Toast().Information(T.t("The app was updated to a new version."));
            UserStorage.Set(key, FrontEndHash);
        }
    }
}
