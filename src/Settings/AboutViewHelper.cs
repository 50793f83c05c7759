/*
 * Builds three modal dialogs: a legal-text viewer that loads HTML from a server endpoint, a list
 * of external package licenses loaded on demand, and a feedback form. Each method is independent,
 * builds its UI with fluent builder calls and shows the modal itself, so no state is shared
 * between calls. In the feedback form, one validator links the two text fields, the thumbs buttons
 * and the send button, and each validation result decides whether sending is allowed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.Settings
{
    public static class AboutViewHelper
    {
        /// <summary>
        /// A spinning progress modal covers the wait while the HTML is fetched from the given
        /// endpoint on the "graph" service. That modal is then hidden, and a second modal shows the
        /// returned markup.
        /// </summary>
        public static async Task ShowLegalAsModal(string title, string endpoint)
        {
            var pm = UI.ProgressModal()
                        .Title(title)
                        .Message(T.t("Loading..."))
                        .ProgressSpin()
                        .Show();

            // The progress modal is already visible before this await, so the user sees feedback
            // for the whole request.
            var html = await REQ.New("graph", endpoint).GetAsync();

            pm.Hide();

            // The fetched HTML is placed on a white background in a modal at least half the
            // viewport wide and 60% of its height, and clicking outside it closes it.
            UI.Modal(
                UI.TextBlock(title)
                    .Primary()
                    .SemiBold())
                .Content(UI.Raw(UI.Raw(html, true))
                    .Background("white"))
                .LightDismiss()
                .MinWidth(50.vw()).Height(60.vh())
                .Show();
        }
        
        /// <summary>
        /// The modal opens at once, and UI.Defer supplies its content once the Graph.GetLicenses
        /// request completes.
        /// </summary>
        public static void ShowCreditsModal()
        {
            UI.Modal(
                UI.TextBlock(T.t("External Licenses"))
                       .Primary()
                       .SemiBold())
                .Content(UI.Defer(async () =>
                {
                    var licenses = await Graph.GetLicenses();

                    // A short note sits above a fixed-size list that scrolls vertically.
                    return UI.VStack().Children(
                        UI.TextBlock(T.t("This software uses source-code and libraries covered by the following licenses."))
                            .Secondary()
                            .Tiny()
                            .PB(16),
                        UI.VStack().Children(licenses.Select(l => UI.HStack().WS().AlignItemsCenter().Children(
                            UI.TextBlock(l.PackageName)
                                .Ellipsis()
                                .SemiBold()
                                .Tooltip(l.Description),
                            UI.Link(l.PackageUrl, 
                               UI.Button("")
                                    .XSmall()
                                    .SetIcon(UIcons.Earth)
                                    .NoWrap()
                            ),
                            UI.Raw()
                                .Width(10.px())
                                .Grow(1),
                            UI.Link(l.LicenseUrl,
                              UI.Button(T.t($"License ({l.LicenseType})"))
                                   .XSmall()
                                   .SetIcon(UIcons.Earth)
                                   .NoWrap()
                            )
                        )))
                            .W(600.px())
                            .H(70.vh())
                            .ScrollY());
                })
                    .S()
                ).LightDismiss().Show();
        }

        public static void ShowSendFeedback()
        {
            var md = UI.Modal(T.t("Send a suggestion or feedback ✨"))
                       .W(500.px());

            // Stays null until a thumbs button is clicked. The validator callback, both click
            // handlers and the send handler all read this value.
            bool? isPositive = null;

            var validator = UI.Validator();

            var tb = UI.TextArea("")
                       .WS()
                       .H(300.px())
                       .SetPlaceholder(T.t("Type your suggestion or feedback here..."))
                       .Validation(Validation.NotEmpty, validator, false);

            // The title starts out holding the current page URL, so the feedback records where it
            // came from. Like the message, it must not be empty.
            var tbTitle = UI.TextBox(T.t($"Feedback from page {H5.Core.dom.window.location.href}"))
                            .WS()
                            .Validation(Validation.NotEmpty, validator, false);

            // The button starts out disabled and is enabled only through the validation handler
            // below.
            var saveBtn = UI.Button(T.t("Send"))
                            .SetIcon(UIcons.Smile)
                            .Primary()
                            .Disabled();

            var selectPosNeg = UI.TextBlock(T.t("Select one!"))
                                  .Fade().Danger()
                                  .Tiny();


            // Adds the thumbs choice as a check: the "Select one!" hint is shown while nothing is
            // chosen and faded once a choice exists. The callback returns true exactly when no
            // choice has been made.
            validator.RegisterFromCallback(
                () =>
                {
                    if (isPositive.HasValue)
                        selectPosNeg.Fade();
                    else
                        selectPosNeg.Show();

                    return !isPositive.HasValue;
                },
                () => { }
            );

            // A ShouldRevalidate result starts another validation pass rather than changing the
            // outcome.
            validator.OnValidation((isValid) =>
            {
                saveBtn.IsEnabled = (isValid == ValidationState.Success);

                if (isValid == ValidationState.ShouldRevalidate)
                    validator.Revalidate();
            });

            // The button spins until SendSuggestion finishes, and only then is the modal closed.
            // The choice, title and message are read at click time.
            saveBtn.OnClickSpinWhile(async () =>
            {
                var text = tb.Text;

                await Notifications.SendSuggestion(new SuggestionData()
                {
                    Positive = isPositive.Value,
                    Text = tb.Text,
                    Title = tbTitle.Text
                });

                md.Hide();
            });

            // The two buttons act as a pair: at most one carries a highlight style at a time.
            Button positive = UI.Button("")
                                .SetIcon(UIcons.ThumbsUp),
                   negative = UI.Button("")
                                .SetIcon(UIcons.ThumbsDown);

            // Records a positive choice, styles this button as success and clears the danger style
            // on the other one. Revalidating right away updates the hint and the send button.
            positive.OnClick(() =>
            {
                positive.IsSuccess = true;
                negative.IsDanger  = false;
                isPositive         = true;

                validator.Revalidate();
            });

            // Mirrors the positive handler: records a negative choice, highlights this button as
            // danger, clears the success style and revalidates.
            negative.OnClick(() =>
            {
                positive.IsSuccess = false;
                negative.IsDanger  = true;
                isPositive         = false;

                validator.Revalidate();
            });

            // Lays out the intro text, the title and message fields, and the thumbs row with its
            // hint, with the send button last.
            md.Content(UI.VStack()
                         .WS()
                         .Children(UI.TextBlock(T.t($"Your feedback is highly appreciated and will help us to improve {App.Name}."))
                                     .PB(16),
                                   UI.Label(T.t("Title:"))
                                     .SetContent(tbTitle),
                                   UI.Label(T.t("Message:"))
                                     .SetContent(tb),
                                   UI.Label(T.t("Feedback:"))
                                     .Inline()
                                     .SetContent(UI.HStack()
                                                   .AlignItemsCenter()
                                                   .WS()
                                                   .Children(positive,
                                                             negative,
                                                             selectPosNeg)
                                                   .PB(16)
                                                   .PT(16)
                                     ),
                                   saveBtn
                         )
            );

            md.Show();
        }
    }
}
