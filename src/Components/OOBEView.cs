/*
 * Runs a step-by-step onboarding wizard inside an embedded modal. The left pane shows the current
 * step's title and content, the right pane shows an animated grid of app images, and a row of
 * progress markers sits along the bottom. A single observable holds the current step, and every
 * change re-renders the title, the markers and the content. Next and Previous move the step by one
 * enum value and skip steps that do not apply to this user or workspace. Each step view calls Next
 * once its own server work is finished, and the last step marks onboarding as completed on the
 * server.
 */
using H5;
using Newtonsoft.Json;
using Tesserae;
using UID;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Schema;
using Mosaik.Helpers;
using Mosaik.Views;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Desktop;
using TNT;
using System.Text.RegularExpressions;
using static H5.Core.dom;
using static Mosaik.UI;

namespace Mosaik.Components {
    using UI = Tesserae.UI;

    public class OOBEView : IComponent {
        /// <summary>
        /// The declaration order matters. Next and Previous do arithmetic on these values, and
        /// RenderProgress compares (int)step against 0 to 7, so reordering or inserting a member
        /// changes both navigation and which markers show as done.
        /// </summary>
        private enum Step {
            Welcome,
            AboutYou,
            Account,
            Brand,
            InviteUsers,
            AI_Assistant,
            Upgrade,
            GetStarted
        }
        readonly Modal _modal;
        readonly Stack _modalContent;
        readonly Stack _progress;
        readonly TextBlock _title;
        readonly IComponent _container;
        /// <summary>
        /// Holds the one source of truth for the wizard position; assigning Value triggers the
        /// observer set up in the constructor, which calls ShowStep.
        /// </summary>
        SettableObservable<Step> _currentStep;

        // New user info
        class NewUserInfo {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Email { get; set; }
        }

        public OOBEView(Parameters state) {
            // Light dismiss, header and footer are all turned off, so the user can only move
            // through the wizard with the buttons each step provides.
            _modal = UI.Class(UI.Modal().NoLightDismiss().NoFooter().NoHeader().Dark().NoContentPadding().NoAnimation(), "onboarding-workspace");
            _modalContent = UI.Stack();
            _progress = UI.Class(UI.HStack().JustifyContent(ItemJustify.Center), "onboarding-progress");
            _title = UI.TextBlock("").XLarge().Bold().TextLeft().WS();
            // Each pane uses a small fixed height plus Grow, so the split view and content stack
            // fill the remaining modal space instead of sizing to their content.
            _modal.Content(
                UI.VStack().S().Children(
                    UI.SplitView()
                        .RightIsSmaller(400.px(), 40.vw())
                        .NotResizable()
                        .Left(UI.VStack().S().PT(24).PL(32).Children(
                            _title,
                            _modalContent.H(10).Grow()
                        ), "")
                        .Right(AppsBackgroundGrid(), "")
                        .WS().H(10).Grow(),
                    _progress
                )
            );

            // Starts at Welcome; Observe (unlike ObserveFutureChanges, used elsewhere here) also
            // runs for the current value, so the first step is rendered during construction.
            _currentStep = new(Step.Welcome);
            _currentStep.Observe((step) => {
                ShowStep(step);
            });

            // The outer container centres a title bar above the embedded modal and hides overflow
            // so the animated grid cannot add scrollbars.
            _container = UI.Stack()
                .S()
                .AlignItemsCenter()
                .JustifyContent(ItemJustify.Center)
                .OverflowHidden()
                .Children(
                    GetTitle().PL(18).PR(18),
                    _modal.ShowEmbedded().WS().H(10).Grow(1).PB(8).PL(16).PT(16).PR(16)
                );
        }

        /// <summary>
        /// Builds the top bar: the product name text on the left and the logo on the right,
        /// separated by a growing spacer.
        /// </summary>
        IComponent GetTitle() {
            return UI.HStack()
                .AlignItemsCenter()
                .WS()
                .Children(
                    UI.TextBlock("curiosity").SemiBold().Medium(),
                    UI.Empty().Grow(),
                    new Logo(32, false, false)
                );
        }

        /// <summary>
        /// Clears the apps redirect confirmation on every step change. It then updates the title
        /// and progress markers before swapping in the step view, and each case returns right away.
        /// Only a value outside the eight named steps, such as one produced by incrementing past
        /// GetStarted, reaches the throw.
        /// </summary>
        void ShowStep(Step step) {
            App.DefaultRouting.RedirectAppsConfirmation = null;
            RenderProgress(step);
            switch (step) {
                case Step.Welcome: _modalContent.Children(ShowWelcome().S()); return;
                case Step.AboutYou: _modalContent.Children(ShowAboutYou().S()); return;
                case Step.Account: _modalContent.Children(ShowAccount().S()); return;
                case Step.Brand: _modalContent.Children(ShowBrand().S()); return;
                case Step.InviteUsers: _modalContent.Children(ShowInviteUsers().S()); return;
                case Step.AI_Assistant: _modalContent.Children(ShowAI_Assistant().S()); return;
                case Step.Upgrade: _modalContent.Children(ShowUpgrade().S()); return;
                case Step.GetStarted: _modalContent.Children(ShowGetStarted().S()); return;
            }
            throw new NotImplementedException();
        }


        void RenderProgress(Step step) {
            // The user is greeted by first name unless that name is "admin". The translation
            // lookup receives the already-interpolated text.
            var msg_hi = CurrentUser.FirstName == "admin" ? TNT.T.t("Hi there!") : TNT.T.t($"Hi, {CurrentUser.FirstName} !");
            var msg_tell_more = TNT.T.t("Tell us more about you");
            var msg_change_your_password = TNT.T.t("Change your Password");
            var msg_personalize_your_workspace = TNT.T.t("Personalize your Workspace");
            var msg_invite_teammates = TNT.T.t("Invite your teammates");
            var msg_enable_AI_Assistant = TNT.T.t("Enable AI Assistant");
            var msg_activate_license = TNT.T.t("Activate your license");
            var msg_get_started = TNT.T.t("Get Started");

            var i_welcome = TNT.T.t("Welcome");
            var i_about_you = TNT.T.t("About you");
            var i_password = TNT.T.t("Password");
            var i_workspace_name = TNT.T.t("Workspace Name");
            var i_users = TNT.T.t("Users");
            var i_ai_assistant = TNT.T.t("AI Assistant");
            var i_license = TNT.T.t("License");
            var i_get_start = TNT.T.t("Get Started");

            switch (step) {
                case Step.Welcome: _title.Text = msg_hi; break;
                case Step.AboutYou: _title.Text = msg_tell_more; break;
                case Step.Account: _title.Text = msg_change_your_password; break;
                case Step.Brand: _title.Text = msg_personalize_your_workspace; break;
                case Step.InviteUsers: _title.Text = msg_invite_teammates; break;
                case Step.AI_Assistant: _title.Text = msg_enable_AI_Assistant; break;
                case Step.Upgrade: _title.Text = msg_activate_license; break;
                case Step.GetStarted: _title.Text = msg_get_started; break;
            }

            // The markers are rebuilt from scratch each time. A marker counts as done when the
            // current step index is greater than that marker's step index. For example, at Brand
            // (3) the Welcome, About you and Password markers are done, while Workspace Name and
            // later ones are still to do.
            _progress.Clear();
            int s = 1;
            _progress.Add(OnboardingStepPointer((int)step > 0, i_welcome, s++));
            _progress.Add(OnboardingStepPointer((int)step > 1, i_about_you, s++));

            // The password marker is only shown when the initial password is still in use, which
            // matches the condition under which Next skips the Account step.
            if (LoginView.StillInitialPassword) {
                _progress.Add(OnboardingStepPointer((int)step > 2, i_password, s++));
            }

            _progress.Add(OnboardingStepPointer((int)step > 3, i_workspace_name, s++));
            _progress.Add(OnboardingStepPointer((int)step > 4, i_users, s++));
            _progress.Add(OnboardingStepPointer((int)step > 5, i_ai_assistant, s++));

            // The license marker only appears for an unlicensed workspace, which mirrors the skip
            // of the Upgrade step in Next.
            if (App.LicensedTo == "UNLICENSED") {
                _progress.Add(OnboardingStepPointer((int)step > 6, i_license, s++));
            }

            _progress.Add(OnboardingStepPointer((int)step > 7, i_get_start, s++));
        }


        /// <summary>
        /// Advances by one enum value and then recurses over steps that do not apply. For example,
        /// from AboutYou (1) with the initial password already changed, the value becomes Account
        /// (2) and the recursive call moves it on to Brand (3). Upgrade is skipped the same way
        /// whenever the workspace is licensed.
        /// </summary>
        void Next() {
            _currentStep.Value = _currentStep.Value + 1;
            if (_currentStep.Value == Step.Account && !LoginView.StillInitialPassword) {
                Next(); // Skip if password won't be changed
            }
            if (_currentStep.Value == Step.Upgrade && App.LicensedTo != "UNLICENSED") {
                Next(); // Skip upgrade step
            }
        }

        /// <summary>
        /// Steps back by one enum value, and skips Account under the same password condition that
        /// Next uses.
        /// </summary>
        void Previous() {
            _currentStep.Value = _currentStep.Value - 1;
            if (_currentStep.Value == Step.Account && !LoginView.StillInitialPassword) {
                Previous(); // Skip if password won't be changed
            }
        }


        /// <summary>
        /// Each marker is an empty element styled by a done or to-do class. Its tooltip shows the
        /// step title after 250 ms and hides 350 ms after the pointer leaves.
        /// </summary>
        static IComponent OnboardingStepPointer(bool completed, string title, int number, bool final = false) {
            return UI.Empty()
                .Class(completed ? "onboarding-step-done" : "onboarding-step-todo")
                .Tooltip(
                    title,
                    showDelay: 250,
                    placement: TooltipPlacement.Top,
                    hideDelay: 350
                );
        }

        /// <summary>
        /// The column count comes from the window width divided by 192, rounded up. For example, a
        /// width of 1000 gives 5.2, which rounds up to 6 columns. With 7 rows, that makes 42 cells.
        /// </summary>
        IComponent AppsBackgroundGrid() {
            var columns = (int)Math.Ceiling(H5.Core.dom.window.innerWidth / 192f);
            var rows = 7;
            var grid =
                UI.Grid(Enumerable.Repeat(1.fr(), columns).ToArray())
                .Class("apps-background-grid")
                .S()
                .PT(16)
                .PR(16)
                .PB(16);

            // The card pool holds one image card per distinct non-empty image source among the
            // placeholder tasks, plus ten empty cards.
            var cards = ConnectedApps.PlaceholderTasks().Where((c) => !string.IsNullOrEmpty(c.ImageSrc)).DistinctBy((c) => c.ImageSrc).Select((a) => ImageApp(a))
                .Concat(Enumerable.Repeat(1, 10).Select((_) => EmptyApp()))
                .ToArray();
            // About 60% of the cells get a visible card. For 6 columns this is 0.6 × 7 × 6 = 25.2,
            // truncated to 25. Because the target is below the total cell count, a free cell
            // always exists while placing cards.
            var target = (int)(0.6f * rows * columns);
            // Maps a "column x row" key to the card occupying that cell. The initial fill and the
            // animation loop share this map to avoid placing two cards in one cell.
            var taken = new Dictionary<string, IComponent>();
            var rng = new Random();
            // Layout work waits until the grid is in the DOM. On mount the grid is cleared and
            // every cell gets a transparent placeholder first, so the grid keeps its full shape
            // while visible cards are layered on top of it.
            grid.WhenMounted(() => Task.Run(async () => {
                Shuffle(cards);
                grid.Clear();
                taken.Clear();
                for (var r = 1; r <= rows; r++) {
                    for (var c = 1; c <= columns; c++) {
                        var card = TransparentApp();
                        grid.Add(
                            card
                                .GridColumn(c, c)
                                .GridRow(r, r)
                        );
                    }
                }

                // Cards are taken in shuffled order. For each one, random cells are tried until a
                // free one is found, and cards are placed only while the occupied count is below
                // the target, so any extra cards stay off the grid.
                foreach (var card in cards) {
                    while (taken.Count < target) {
                        var c = rng.Next(columns) + 1;
                        var r = rng.Next(rows) + 1;
                        var k = $"{c}x{r}";
                        if (!taken.ContainsKey(k)) {
                            taken[k] = card;
                            grid.Add(card);
                            card.GridColumn(c, c).GridRow(r, r);
                            break;
                        }
                    }
                    if (taken.Count > target) { break; }
                }

                // The animation runs only while the grid stays mounted. Each round waits a random
                // 0 to 5000 ms, then picks a random occupied cell to hide.
                while (Tesserae.UI.IsMounted(grid)) {
                    Shuffle(cards);
                    await Task.Delay(rng.Next(5000));

                    var replaceId = rng.Next(taken.Count);
                    var replaceKey = taken.Keys.ToArray()[replaceId];
                    var replace = taken[replaceKey];
                    // Removing the key from the map first frees the cell for reuse. The card then
                    // stays visible with the hiding class for 500 ms if it is an empty card or
                    // 2500 ms otherwise, before it leaves the grid. Stripping the class afterwards
                    // lets the same card be placed again later.
                    replace.Class("app-hiding");
                    taken.Remove(replaceKey);
                    if (replace.Render().classList.contains("app-on-grid-empty")) {
                        await Task.Delay(500);
                    } else {
                        await Task.Delay(2500);
                    }
                    grid.Remove(replace);
                    replace.RemoveClass("app-hiding");

                    // Refills the grid from cards that are not currently mounted. It never uses
                    // the cell that was just vacated, so a new card does not appear in the same
                    // spot.
                    foreach (var card in cards) {
                        if (UI.IsMounted(card)) { continue; }
                        while (taken.Count < target) {
                            var c = rng.Next(columns) + 1;
                            var r = rng.Next(rows) + 1;
                            var k = $"{c}x{r}";
                            if (!taken.ContainsKey(k) && k != replaceKey) {
                                taken[k] = card;
                                // The card is added with the hiding class, and the class is
                                // removed 50 ms later, so the class change happens after the
                                // element is already in the grid.
                                card.Class("app-hiding");
                                H5.Core.dom.window.setTimeout((_) =>
                                    card.RemoveClass("app-hiding"), 50
                                );
                                grid.Add(card);
                                card.GridColumn(c, c).GridRow(r, r);
                                break;
                            }
                        }
                        if (taken.Count > target) { break; }
                    }
                }
            }));

            return grid;

            // Shuffles the array in place with a Fisher-Yates pass that uses the shared random
            // generator. For a length of 3, the first pass picks k from 0 to 2 and swaps it into
            // index 2, and the second pass picks k from 0 to 1 and swaps it into index 1.
            void Shuffle(IComponent[] array) {
                int n = array.Length;
                while (n > 1) {
                    int k = rng.Next(n--);
                    var temp = array[n];
                    array[n] = array[k];
                    array[k] = temp;
                }
            }
        }

        /// <summary>
        /// The extra app-on-grid-empty class is what the animation loop checks to choose the
        /// shorter 500 ms hiding delay.
        /// </summary>
        static IComponent EmptyApp() {
            return UI.Empty()
                .Class("app-on-grid")
                .Class("app-on-grid-empty")
                .Class("tss-image");
        }
        /// <summary>
        /// Fills every cell as a base layer beneath the visible cards.
        /// </summary>
        static IComponent TransparentApp() {
            return UI.Empty()
                .Class("app-on-grid")
                .Class("app-on-grid-transparent")
                .Class("tss-image");
        }
        /// <summary>
        /// Shows the task's image scaled with Contain so the whole image fits inside its cell.
        /// </summary>
        static IComponent ImageApp(UserDataConnectorTaskComponent a) {
            return UI.Image(a.ImageSrc).Class("app-on-grid").Contain();
        }

        /// <summary>
        /// The start button takes focus so that pressing Enter moves straight to the next step.
        /// </summary>
        IComponent ShowWelcome() {
            var button = UI.Button(T.t("Let's start")).SetIcon(UIcons.AngleSmallRight, "", TextSize.Small, UIconsWeight.Regular, true).Class("btn-get-started").Primary().OnClick(() => Next()).Focus();

            return UI.VStack().S().Children(
                UI.TextBlock(T.t("Welcome to your Curiosity Workspace!\nNow let's personalize things for you with a few short questions.")).BreakSpaces().PB(40).PT(22).SmallPlus().Secondary(),
                button
            );
        }

        /// <summary>
        /// Continue stays collapsed until an area is chosen. ObserveFutureChanges ignores the
        /// initial empty value, so the button appears only after the first click.
        /// </summary>
        IComponent ShowAboutYou() {
            var selectedArea = new SettableObservable<string>();
            var btnGetStarted = UI.Button(T.t("Continue")).SetIcon(UIcons.AngleSmallRight, "", TextSize.Small, UIconsWeight.Regular, true).Collapse().Class("btn-get-started").Primary().Focus();

            var allButtons = new List<Button>();
            allButtons.AddRange(new[] { T.t("Design"), T.t("Human Resources"), T.t("Operations"), T.t("Engineering"), T.t("Finance"), T.t("IT & Support"), T.t("Legal"), T.t("Manufacturing"), T.t("Customer Service"), T.t("Sales"), T.t("Software Development"), T.t("Others") }.Select(a => Button(a)));

            var row = UI.HStack().Wrap().WS().Children(allButtons);
            var column = UI.VStack().S().Children(
                UI.TextBlock(T.t("What's your area of expertise?\nThis will help us personalize your experience and give you a head start.")).BreakSpaces().PB(40).PT(22).SmallPlus().Secondary(),
                row.PB(16),
                btnGetStarted
            );

            // The chosen area is sent with the sign-up analytics event before the wizard advances.
            btnGetStarted.OnClick(() => {
                Analytics.Track(Analytics.EventType.UserSignupComplete, selectedArea.Value);
                Next();
            });

            selectedArea.ObserveFutureChanges((v) => {
                btnGetStarted.Show();
            });
            // Clicking an area makes only that button primary, which gives single-choice
            // behaviour, and stores its name in the shared observable.
            Button Button(string name) {
                return UI.Button(name).Class("onboarding-about-you-area").OnClick(((Button b, MouseEvent _) => {
                    allButtons.ForEach(bt => bt.IsPrimary = bt == b);
                    selectedArea.Value = name;
                }), true);
            }
            return column;
        }



        /// <summary>
        /// Both password boxes report to one validator. The first box fails when empty, and the
        /// second fails when empty or when it differs from the first.
        /// </summary>
        IComponent ShowAccount() {
            var pwd1 = UI.TextBox("").SetPlaceholder(T.t("New password")).Password().UnlockHeight().H(48).Medium();
            var pwd2 = UI.TextBox("").SetPlaceholder(T.t("Repeat your new password")).Password().UnlockHeight().H(48).Medium();
            TextBlock error = UI.TextBlock("").Danger().PB(16);
            Validator validator = new Validator();
            pwd1.Validation((tb) => tb.Text.Length == 0 ? T.t("Enter your new password") : null, validator);
            pwd2.Validation((tb) => tb.Text.Length == 0 ? T.t("Enter your new password again") : tb.Text != pwd1.Text ? T.t("New password does not match") : null, validator);
            var pwdScore = UI.ProgressIndicator().H(16).W(128);
            TextBlock textScore = UI.TextBlock("").Secondary().PL(8);
            var btnGetStarted = UI.Button(T.t("Continue")).SetIcon(UIcons.AngleSmallRight, "", TextSize.Small, UIconsWeight.Regular, true).Fade().Class("btn-get-started");

            // The strength meter and label update as the first password is typed, and the label
            // fades out when the box is emptied.
            pwd1.OnInput((tb, _) => {
                if (string.IsNullOrEmpty(tb.Text)) {
                    textScore.Fade();
                } else {
                    textScore.Show();
                    var score = PasswordRules.Score(tb.Text);
                    pwdScore.Progress(score, PasswordRules.MaximumScore);
                    string color = "var(--tss-danger-background-color)";
                    // Scores 0 and 1 read "Very Weak" and 2 reads "Weak", both shown in the danger
                    // color. A score of 3 uses the primary color and 4 the success color. Any
                    // other score keeps the previous label text, with the danger color as the
                    // default.
                    switch (score) {
                        case 0:
                        case 1:
                            textScore.Text = T.t("Very Weak");
                            color = "var(--tss-danger-background-color)";
                            break;
                        case 2:
                            textScore.Text = T.t("Weak");
                            color = "var(--tss-danger-background-color)";
                            break;
                        case 3:
                            textScore.Text = T.t("Good");
                            color = "var(--tss-primary-background-color)";
                            break;
                        case 4:
                            textScore.Text = T.t("Strong");
                            color = "var(--tss-success-background-color)";
                            break;
                    }
                    textScore.Foreground = color;
                    pwdScore.Foreground = color;
                }
            });

            // Continue is shown only when both fields are valid and the score is above 1, so a
            // "Weak" password (2) is accepted but "Very Weak" is not.
            validator.OnValidation((validity) => {
                if (validity == ValidationState.Invalid) {
                    btnGetStarted.Fade();
                    return;
                }

                var score = PasswordRules.Score(pwd1.Text);
                if (score > 1) {
                    btnGetStarted.Show();
                } else {
                    btnGetStarted.Fade();
                }
            });

            // Running validation on the empty boxes marks the form invalid, so Continue starts out
            // faded.
            validator.Revalidate(); // validate initial input

            // The new password is sent with the initial password as the previous one, and the user
            // is then logged in again with the new one, with Next passed in to run after login.
            // Because the re-login is inside the try, its failures are reported too: bad-request
            // messages appear as they are, and other errors get a generic warning.
            btnGetStarted.OnClickSpinWhile(async () => {
                if (!validator.IsValid) {
                    return;
                }

                try {
                    var passwordCredentials = new {
                        UserName = CurrentUser.UserName,
                        Previous = LoginView.InitialPassword,
                        Password = pwd1.Text
                    };

                    await REQ
                       .New("users", "password")
                       .WithBody(passwordCredentials)
                       .PutAsync();
                    await LoginView.DoLoginAsync(CurrentUser.UserName, pwd1.Text, error, async () => Next());
                } catch (Exception e) {
                    UI.Toast().Warning(e is REQ.BadRequestException ? e.Message : T.t("Error changing password"));
                }
            });

            return UI.VStack().S().Children(
                UI.TextBlock(T.t("Let's secure your workspace with a strong password.")).BreakSpaces().PB(40).PT(22).SmallPlus().Secondary(),
                 UI.Label(T.t("New Password:")).PB(16).Inline().AutoWidth().SetContent(pwd1.WS().MaxWidth(400.px())),
                 UI.Label(T.t("Confirm:")).PB(16).Inline().AutoWidth().SetContent(pwd2.WS().MaxWidth(400.px())),
                 UI.Label(T.t("Strength")).PB(16).Inline().AutoWidth().SetContent(UI.HStack().WS().NoWrap().AlignItemsCenter().Children(
                     pwdScore,
                     textScore
                 )),
                 error,
                btnGetStarted
            );
        }

        IComponent ShowBrand() {
            // The name box is prefilled with the current workspace name, so continuing without
            // edits makes no request.
            var txtName = UI.TextBox(App.Name).SetPlaceholder(T.t("Workspace Name")).UnlockHeight().H(48).Medium().SemiBold().Focus();
            // Serializes name updates, so repeated clicks cannot post overlapping renames.
            var oneCall = new SingleSemaphoreSlim();

            var btnGetStarted = UI.Button(T.t("Continue")).SetIcon(UIcons.AngleSmallRight, "", TextSize.Small, UIconsWeight.Regular, true)
                .Class("btn-get-started")
                .Primary()
                .OnClickSpinWhile(async () => {
                    // A blank or whitespace-only name does nothing and keeps the user on this
                    // step.
                    if (!string.IsNullOrWhiteSpace(txtName.Text)) {
                        await SetAppName(txtName.Text);
                        Next();
                    }
                });

            // Returns early when the name is unchanged. App.Name is updated only after the server
            // accepts the change, and the semaphore is released in finally even if the request
            // fails.
            async Task SetAppName(string appName) {
                if (appName == App.Name) { return; } // No change
                await oneCall.WaitAsync();
                try {
                    await REQ
                        .New("graph", "app-name")
                        .WithParameter("name", appName)
                        .PostAsync();
                    App.Name = appName;
                } finally {
                    oneCall.Release();
                }
            }

            // Loaded lazily through Defer, because the current emoji must be fetched first; if
            // none is found, the picker starts at Smile. Picking an emoji uploads it as the logo,
            // and choosing an SVG file uploads that file instead.
            async Task<IComponent> EmojiSelector() {
                var iconPicker = Mosaik.UI.IconPicker(await LoadCurrentEmoji() ?? Emoji.Smile,
                    (v) => EmojiToSvg(v).FireAndForget()
                ).Large();
                return UI.HStack()
                    .WS()
                    .AlignItemsCenter()
                    .NoWrap()
                    .Children(
                        iconPicker,
                        UI.Class(UI.FileSelector(), "file-selector-without-textbox")
                            .WS()
                            .SetAccepts("image/svg+xml")
                            .OnFileSelected((fs, file) => UploadSvg(file, iconPicker, fs).FireAndForget())
                    );
            };

            return UI.VStack().S().Children(
                UI.TextBlock(T.t("Make your workspace easily recognizable with a custom name and icon")).BreakSpaces().PB(40).PT(22).SmallPlus().Secondary(),
                UI.Label(T.t("Name")).Inline().SetContent(txtName.WS().MaxWidth(400.px())).AutoWidth(),
                UI.Label(T.t("Icon")).Inline().SetContent(UI.Defer(EmojiSelector).WS()).AutoWidth().PB(18),
                btnGetStarted
            );
        }
        /// <summary>
        /// Converts the emoji to SVG markup and posts it as an image/svg+xml blob in the "file"
        /// field. It then bumps the logo observable so that components watching it reload the logo.
        /// </summary>
        static async Task EmojiToSvg(Emoji emoji) {
            string svg = EmojiSelector.EmojiToSvg(emoji);
            var data = new Blob(new object[] { svg }, new BlobPropertyBag { type = "image/svg+xml" });
            await REQ
                .New("graph", "logo")
                .WithBlob(data, "file")
                .PostAsync();
            App.LogoObservable.Value++;
        }
        /// <summary>
        /// After the upload, the picker shows the stored logo URL with the current tick count as a
        /// query value, which makes the browser fetch the new image instead of a cached one. The
        /// file selector is then reset.
        /// </summary>
        static async Task UploadSvg(H5.Core.dom.File file, Mosaik.FrontEnd.Components.IconPicker iconPicker, FileSelector fs) {
            await REQ
                .New("graph", "logo")
                .WithBlob(file, "file")
                .PostAsync();
            App.LogoObservable.Value++;
            iconPicker.ReplaceWithImage(
                REQ.New("graph", "logo").GetURL() + $"?t={DateTimeOffset.UtcNow.Ticks}"
            );
            fs.Reset();
        }
        /// <summary>
        /// Reads the stored logo as text and looks for a class attribute of the form "emoji X". X
        /// is parsed into Emoji ignoring case. The method returns null when there is no match or X
        /// names no enum member.
        /// </summary>
        static async Task<Emoji?> LoadCurrentEmoji() {
            var logo = await REQ.New("graph", "logo").GetAsync();
            var match = Regex.Match(logo, "class=\"emoji ([^\"]*?)\"");
            if (match.Success && Enum.TryParse<Emoji>(match.Groups[1].Value, true, out var emoji)) {
                return emoji;
            }
            return null;
        }

        IComponent ShowInviteUsers() {
            // Deferred because the number of free seats must be fetched before the rows can be
            // built. When no seats are free, the step advances immediately and renders nothing.
            return UI.Defer(async () => {
                var usersToAdd = new ObservableList<UserToInvite>(Array.Empty<UserToInvite>());
                int availableSeats = await API.UserManagement.AvailableUserSeats();

                if (availableSeats <= 0) {
                    Next(); // skip step
                    return UI.Empty();
                }

                var btnSendInvites = UI.Button(T.t("Send invites")).SetIcon(UIcons.AngleSmallRight, "", TextSize.Small, UIconsWeight.Regular, true)
                .Class("btn-get-started")
                .Primary()
                .OnClickSpinWhile(async () => {
                    // Only non-empty rows are checked. When all of them are valid the whole list
                    // is sent and the wizard advances; otherwise a warning asks for valid emails.
                    if (usersToAdd.Where(u => !u.IsEmpty).All(u => u.IsValid)) {
                        await UsersHub.SendInvites(usersToAdd.Value);
                        Next();
                    } else if (usersToAdd.Where(u => !u.IsEmpty).Any(u => !u.IsValid)) {
                        UI.Toast().Warning("Please enter a valid email for each users");
                    }
                });

                var btnSkip = UI.Button(T.t("Not now")).Class("btn-get-started").OnClick(() => Next());

                var addButton = UI.Button("").SetIcon(UIcons.MenuBurger).WS();
                // Send is shown only when at least one row has content. The add-row button is
                // hidden once the row count reaches the number of free seats.
                void UpdateButtonsEnabled() {
                    var userToInvite = usersToAdd.Value;
                    if (userToInvite.Any(u => !u.IsEmpty)) {
                        btnSendInvites.Show();
                    } else {
                        btnSendInvites.Fade();
                    };

                    if (userToInvite.Count >= availableSeats) {
                        addButton.Fade();
                    } else {
                        addButton.Show();
                    };
                }
                addButton.OnClick(() => usersToAdd.Add(
                    new UserToInvite(usersToAdd, availableSeats, UpdateButtonsEnabled, true)
                ));

                // Starts with one focused row plus more, up to a total of the smaller of the free
                // seats and 5. For example, 3 seats give 3 rows and 100 seats give 5.
                usersToAdd.Add(
                    new UserToInvite(usersToAdd, availableSeats, UpdateButtonsEnabled)
                        .Focus()
                );
                for (int index = 1; index < Math.Min(availableSeats, 5); index++) {
                    usersToAdd.Add(
                        new UserToInvite(usersToAdd, availableSeats, UpdateButtonsEnabled)
                    );
                }

                var stack = UI.VStack().ScrollY();
                // Every list change rebuilds the stack from the rows, a spacer and the add button,
                // then updates button visibility. Observe also runs for the initial list.
                usersToAdd.Observe((l) => {
                    stack.Children(l.Append(UI.Empty().Grow()).Append(addButton));
                    UpdateButtonsEnabled();
                });

                // Seat counts of 1,000,000 or more use wording without a number.
                return UI.VStack().S().Children(
                    UI.TextBlock(availableSeats < 1000000 ? T.t($"Bring your team together to colaborate and search. You can invite up to {availableSeats} users now, or leave it for later.") : T.t("Bring your team together to colaborate and search. You can invite users now, or leave it for later.")).BreakSpaces().PB(40).PT(22).SmallPlus().Secondary(),
                    stack.WS().Grow().H(10),
                    UI.HStack().WS().AlignItemsCenter().JustifyContent(ItemJustify.Around).Children(btnSendInvites, btnSkip).PB(16)
                );
            }).S();
        }

        /// <summary>
        /// Enabling connects the assistant data source and refreshes the UI settings before
        /// advancing. Skipping advances without any server call.
        /// </summary>
        IComponent ShowAI_Assistant() {
            var btnEnableChatGPT = UI.Button(T.t("Enable AI Assistant")).Class("btn-get-started").Primary();
            var btnSkip = UI.Button(T.t("Not now...")).Class("btn-get-started");
            btnEnableChatGPT.OnClickSpinWhile(async () => {
                await API.DataSources.SimpleConnect(ScheduledTaskType.ChatGPT);
                await App.RefreshUISettings(true, false, true);
                Next();
            });
            btnSkip.OnClick(() => Next());
            btnEnableChatGPT.Focus();

            return UI.VStack().AlignItemsCenter().S().Children(
                UI.Empty().Grow(),
                EmptyBenefits(
                    T.t("AI Assistant"),
                    "./assets/img/icons/ai.svg",
                    T.t("Instant access to ChatGPT, anytime"),
                    T.t("Ask questions, translate text"),
                    T.t("Interact with files, write posts and more"),
                    T.t("Create your own AI assistants"),
                    UI.Button(T.t("Learn More")).OnClick(() => ElectronBridge.OpenNewWindow("https://www.vendor.example/ai-assistant", true)),
                    UIcons.Check,
                    UIcons.Check,
                    UIcons.Check,
                    UIcons.Check,
                    "var(--tss-success-background-color)",
                    "var(--tss-success-background-color)",
                    "var(--tss-success-background-color)",
                    "var(--tss-success-background-color)"
                ),
                UI.Empty().Grow(),

                UI.TextBlock(T.t("This feature leverages OpenAI models to generate text in response to your questions. To do so, the workspace will send some of your data to OpenAI, which may retain it for up to 30 days for abuse monitoring. Your data won't be used to train AI models. For more information, check out their the <a href='https://openai.com/policies/api-data-usage-policies'>OpenAI data usage policies</a>."), true).Wrap().Secondary().TextCenter().Class("onboarding-note")
                        .MaxWidth(600.px()),
                UI.Empty().Grow(),
                UI.HStack().WS().AlignItemsCenter().JustifyContent(ItemJustify.Around).Children(btnEnableChatGPT, btnSkip).PB(16)
            );
        }
        /// <summary>
        /// Reached only for unlicensed workspaces. Continue starts collapsed and Skip has focus,
        /// and both simply advance.
        /// </summary>
        IComponent ShowUpgrade() {

            var btnActivate = UI.Button(T.t("Continue")).Class("btn-get-started").Primary();
            var btnSkip = UI.Button(T.t("Not now...")).Class("btn-get-started");

            btnActivate.OnClick(() => Next()).Collapse();
            btnSkip.OnClick(() => Next());
            btnSkip.Focus();

            var content = UI.VStack().S().Children(

                UI.TextBlock("TODO").WS().H(10).Grow(1).PT(8),
                UI.HStack().JustifyContent(ItemJustify.Center).AlignItemsCenter().PT(8).Children(

                    btnActivate.AlignCenter(),
                    btnSkip.AlignEnd()
                )
            );

            return content.S();
        }

        /// <summary>
        /// The button navigates to the home route, which leaves the wizard.
        /// </summary>
        IComponent ShowGetStarted() {
            var btnGetStarted = UI.Button(T.t("Go to my workspace")).SetIcon(UIcons.AngleSmallRight, "", TextSize.Small, UIconsWeight.Regular, true)
                .Class("btn-get-started")
                .Primary()
                .OnClick(() => Router.Navigate("#/home"))
                .Focus();

            // Mark as completed
            API.OOBE.MarkAsCompleted().FireAndForget();

            return UI.VStack().S().PB(16).Children(
                UI.TextBlock(T.t("Your workspace is now ready for you!")).BreakSpaces().PB(40).PT(22).SmallPlus().Secondary(),
                btnGetStarted,
                UI.Empty().Grow(),
                UI.Button(T.t("Open documentation")).SetIcon(UIcons.Book).OnClick(() => ElectronBridge.OpenNewWindow("https://docs.vendor.example", true)),
                UI.Button(T.t("Open developer documentation")).SetIcon(UIcons.Book).OnClick(() => ElectronBridge.OpenNewWindow("https://dev.vendor.example/", true))
            );
        }

        /// <summary>
        /// Rendering delegates to the outer container, which holds the title bar and the embedded
        /// modal.
        /// </summary>
        public HTMLElement Render() => _container.Render();
    }
}
