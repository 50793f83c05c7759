/*
 * Shows a modal when a license limit on users or data sources is reached. It offers the same two
 * actions as the feature-flag modal, drawn with a local tile helper. Each public method passes a
 * fixed title and an HTML-bearing message to one shared builder. That builder makes a new
 * instance, adds a Close footer and shows it.
 */
using System;
using Mosaik.FrontEnd.Core;
using Mosaik.FrontEnd.Desktop;
using Tesserae;
using TNT;

namespace Mosaik.FrontEnd.Helpers
{
    using UI = Tesserae.UI;

    public class LicenseFeatureLimitCheckModal : TutorialModal
    {
        public static void ShowUserLimitReached()
        {
            // The message holds a <b> tag, so it is passed as HTML help text.
            ShowLimitReachedModal(T.t("User Limit"), T.t("Maximum amount of users for this licence reached. <b>Delete</b> inactive users or upgrade your license to add more users."));
        }

        public static void ShowDataSourcesLimitReached()
        {
            ShowLimitReachedModal(T.t("Data Souces Limit"), T.t("Maximum amount of data sources for this licence reached."));

        }

        /// <summary>
        /// UI.Var binds the instance being built so the Close handler can hide that same modal.
        /// </summary>
        private static void ShowLimitReachedModal(string title, string descriptionHTML)
        {
            UI.Var(new LicenseFeatureLimitCheckModal(title, descriptionHTML, "./assets/img/warning.svg"), out LicenseFeatureLimitCheckModal modal)
                .SetFooterCommands(UI.Button("Close").Primary().OnClick((s, e) => modal.Hide()))
                .Show();
        }

        /// <summary>
        /// Same layout as the feature-flag modal, plus a 3px border in the primary colour.
        /// </summary>
        private LicenseFeatureLimitCheckModal(string title, string descriptionHTML, string imgSrc) : base()
        {
            SetTitle(title)
                .SetHelpText(descriptionHTML, true)
                .SetImageSrc(imgSrc, 5.px())
                .SetContent(UI.VStack().PT(16.px()).Children(

                    ImageButton
                    (
                        T.t("Manage Subscription"),
                        T.t("Upgrade your subscription to enable this feature."),
                        UI.Icon(UIcons.BilanceScale, UIconsWeight.Regular, TextSize.XXLarge, "var(--tss-primary-background-color)").W(32.px()).H(32.px()),
                        () => { Router.Navigate("#/admin/settings/subscriptions"); Hide(); }
                    ),

                    ImageButton
                    (
                        T.t("Contact Curiosity"),
                        T.t("Contact Curiosity to upgrade your subscription"),
                        UI.Icon(UIcons.EmailAt, UIconsWeight.Regular, TextSize.XXLarge, "var(--tss-default-foreground-color)").W(32.px()).H(32.px()),
                        () => { ElectronBridge.OpenNewWindow("mailto:sales@contoso.example", true); Hide(); }
                    )

                ))
                .Border("var(--tss-primary-background-color)", 3.px());
        }

        /// <summary>
        /// Builds a clickable tile from an icon beside a bold name and a wrapping description. It
        /// is at least 100px tall and left-aligned. The action is wrapped so it runs on each click.
        /// </summary>
        private IComponent ImageButton(string name, string description, IComponent icon, Action action)
        {
            var layout = UI.VStack().WS().AlignItems(ItemAlign.Stretch).Children(
                UI.HStack().WS().AlignItemsCenter().Children(
                    icon,
                    UI.VStack().PT(8).PB(8).Children(
                        UI.TextBlock(name).Medium().SemiBold().PL(16),
                        UI.TextBlock(description).Wrap().PL(16).PB(8)
                    )
                )
            );

            // The empty label is fine because ReplaceContent swaps the button's content for the
            // tile layout.
            return UI.Button("")
                .ReplaceContent(layout)
                .MinHeight(100.px())
                .TextLeft()
                .OnClick(() => action()).P(8);
        }
    }

}
