using System;
using System.Threading.Tasks;
using Tesserae;
using TNT;

namespace Mosaik.Views
{
    /// <summary>
    /// Used by the desktop app when a request finds the session expired: keeps the page as it is, shows a
    /// spinner while the user signs in again, then carries on with <c>continueWith</c>.
    /// </summary>
    public static class SaveProgressSpinnerView
    {
        private static bool _inProgress;

        public static void LoginAndContinue(Func<Task> continueWith)
        {
            // Several failing requests trigger this at once: one sign-in serves them all.
            if (_inProgress) return;
            _inProgress = true;

            var pm = Tesserae.UI.ProgressModal().Title(T.t("Signing you in again...")).ProgressSpin();
            pm.Show();

            LoginView.LoginIfNecessary(async () =>
            {
                pm.Hide();
                _inProgress = false;
                if (continueWith != null) await continueWith();
            }, true).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    pm.Hide();
                    _inProgress = false;
                }
            }).FireAndForget();
        }
    }
}
