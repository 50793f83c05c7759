/*
 * Builds the modal shown when the license lacks a feature. It has a title derived from the feature
 * name, a fixed not-available message and an exclamation image. Two large buttons follow: one
 * routes to the subscription settings page and the other opens a mail window. The static entry
 * points create a fresh modal on each call. It is either shown as an overlay with a Close footer
 * or returned embedded as a component. The constructor is private, so these entry points are the
 * only way in.
 */
using System;
using Mosaik.FrontEnd.Core;
using Mosaik.FrontEnd.Desktop;
using Tesserae;
using TNT;

namespace Mosaik.FrontEnd.Helpers
{
    using UI = Tesserae.UI;

    public class LicenseFeatureFlagCheckModal : TutorialModal
    {
        private const string _featureNotAvailable = "Your license does not include this feature.";

        /// <summary>
        /// Unknown names fall through to a generic label. Three machine-learning flags share one
        /// label, so "Classification", "Similarity" and "ExternalEmbeddings" all give "Machine
        /// Learning Models".
        /// </summary>
        public static string DisplayFeatureFlagName(string featureName)
        {
            switch (featureName)
            {
                case "SSO":
                    return T.t("Single Sign-on");

                case "Auditing":
                    return T.t("Auditing");

                case "CustomFrontEnd":
                    return T.t("Custom Interface");

                case "CustomAPI":
                    return T.t("Endpoints");

                case "Similarity":
                case "Classification":
                case "ExternalEmbeddings":
                    return T.t("Machine Learning Models");

                case "FileContentExtraction":
                    return T.t("Content Search");

                default:
                    return T.t("Feature disabled");
            }
        }

        private static (string title, string content, string imgSrc) DisplayFeatureFlagContent(string featureName) =>
            (DisplayFeatureFlagName(featureName), T.t(_featureNotAvailable), "./assets/img/icons/exclamation.svg");

        private static TutorialModal GetModalFromFeatureName(string featureName)
        {
            (string title, string content, string imgSrc) = DisplayFeatureFlagContent(featureName);

            return new LicenseFeatureFlagCheckModal(title, content, imgSrc);
        }

        /// <summary>
        /// Returns the modal's content as a component to place inside another view. No Close footer
        /// is added on this path.
        /// </summary>
        public static IComponent LicenseCheckEmbedded(string featureName) => GetModalFromFeatureName(featureName).ShowEmbedded();

        public static void ShowLicenseCheck(string featureName)
        {
            // UI.Var captures the new modal in a local before Show. This lets the Close handler
            // hide that same instance.
            UI.Var(GetModalFromFeatureName(featureName), out TutorialModal modal)
                .SetFooterCommands(UI.Button("Close").Primary().OnClick((s, e) => modal.Hide()))
                .Show();
        }

        private LicenseFeatureFlagCheckModal(string title, string descriptionHTML, string imgSrc) : base()
        {
            // Both tiles call Hide after their action, so the modal closes once navigation starts
            // or the mail window is opened.
            SetTitle(title)
                .SetHelpText(descriptionHTML, true)
                .SetImageSrc(imgSrc, 5.px())
                .SetContent(UI.VStack().PT(16.px()).Children(

                    Mosaik.UI.ImageButton
                    (
                        T.t("Manage Subscription"),
                        T.t("Upgrade your workspace subscription to enable this feature."),
                        UI.Icon(UIcons.BilanceScale, UIconsWeight.Regular, TextSize.XXLarge, "var(--tss-primary-background-color)").W(32.px()).H(32.px()),
                        () => { Router.Navigate("#/admin/settings/subscriptions"); Hide(); }
                    ),

                    Mosaik.UI.ImageButton
                    (
                        T.t("Contact Curiosity"),
                        T.t("Contact Curiosity to upgrade your subscription"),
                        UI.Icon(UIcons.EmailAt, UIconsWeight.Regular, TextSize.XXLarge, "var(--tss-default-foreground-color)").W(32.px()).H(32.px()),
                        () => { ElectronBridge.OpenNewWindow("mailto:sales@contoso.example", true); Hide(); }
                    )
                ));
        }
    }
}
