/*
 * Asks the user once for consent in a yes/no dialog, then runs the accept or reject callback
 * according to the stored answer. Two local-storage flags work together: "has-consent" records
 * that a choice was made and "consent" records the choice, so later calls skip the dialog.
 */
using System;
using Mosaik.Components;
using Mosaik.Helpers;
using Tesserae;
using TNT;

namespace Mosaik.External
{
    public static class ConsentHelper
    {
        /// <summary>
        /// Kept so CheckConsentAgain can replay the most recent request.
        /// </summary>
        static Action _onAccept;
        static Action _onReject;
        static string _title;
        static IComponent _message;

        public static bool HasConsentOptions => _onAccept != null;

        public static bool HasConsent => LocalStorage.GetBool("consent");

        public static void CheckConsentAgain()
        {
            // Clearing the answered flag makes the dialog show again; the old choice stays in
            // "consent" until the user answers.
            LocalStorage.SetBool("has-consent", false);
            IfUserConsents(_onAccept, _onReject, _title, _message);
        }

        public static void IfUserConsents(Action onAccept, Action onReject, string title, IComponent message)
        {
            _onAccept = onAccept;
            _onReject = onReject;
            _title = title;
            _message = message;

            var hasCookieConsent = LocalStorage.GetBool("has-consent");

            void execute()
            {
                // Reads the stored answer at run time, so the immediate path and both dialog
                // buttons decide the same way.
                var consent = LocalStorage.GetBool("consent");

                if (consent)
                {
                    onAccept();
                }
                else
                {
                    onReject();
                }
            }

            if (hasCookieConsent)
            {
                execute();
                return;
            }

            Tesserae.UI.Dialog(title)
                .Content(message)
                .YesNo(
                    () =>
                    {
                        LocalStorage.SetBool("has-consent", true);
                        LocalStorage.SetBool("consent", true);
                        execute();
                    },
                    () =>
                    {
                        LocalStorage.SetBool("has-consent", true);
                        LocalStorage.SetBool("consent", false);
                        execute();
                    },
                    b => b.SetText(T.t("Sure!")).Primary().SetIcon(UIcons.Thumbs_Up),
                    b => b.SetText(T.t("No"))
                );
        }
    }
}
