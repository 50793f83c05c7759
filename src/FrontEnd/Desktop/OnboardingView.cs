/*
 * Runs the desktop onboarding flow inside one outer stack, and moves between screens by replacing
 * that stack's children. The screens are a welcome page, sign-in and sign-up choices, the email
 * forms and a six-box confirmation-code screen. The constructor resolves the desktop token once,
 * and every later account, OAuth and confirm request closes over it. The email forms send a
 * create-account request and then swap in the confirmation screen, which gathers the digits and
 * passes them to CheckCodeAsync. Two static fields, shared by every instance, keep stale or
 * already-accepted code checks from showing errors.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using H5;
using H5.Core;
using Mosaik;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.FrontEnd.Core;
using Mosaik.Schema;
using Mosaik.Settings;
using Tesserae;
using TNT;
using static H5.Core.dom;
using static Mosaik.API.Desktop;

namespace Mosaik.FrontEnd.Desktop
{
    /// <summary>
    /// Render delegates to the outer stack, so _content must be assigned before anything renders
    /// this component; the constructor does that.
    /// </summary>
    internal class OnboardingView : IComponent
    {
        /// <summary>
        /// Kept from construction; the only shown read is the optional "theme" key in the
        /// constructor.
        /// </summary>
        private readonly Parameters _state;

        /// <summary>
        /// Sent with every create, confirm and OAuth request made from any screen; it is either the
        /// desktop-provided token or the development fallback.
        /// </summary>
        string _token;
        /// <summary>
        /// The single container for the visible screen; each navigation handler calls Children on
        /// it, which replaces the current screen with a freshly built one.
        /// </summary>
        Stack _content;

        /// <summary>
        /// Incremented by each CheckCodeAsync call, which keeps its own copy as an id; a reply may
        /// show errors only if its id still equals this counter, so replies that arrive after a
        /// newer check started stay quiet. Because it is static, all view instances share it.
        /// </summary>
        private static int lastCheckedCode;
        /// <summary>
        /// The last code the server accepted. A later failure for this same code shows no error,
        /// for example when a silent check and a button check of the same digits finish in either
        /// order.
        /// </summary>
        private static string lastValidCode;

        public HTMLElement Render() => _content.Render();

        public OnboardingView (Parameters state)
        {
            _state = state;

            // A null, empty or whitespace desktop token falls back to GetDevTestTokenOrThrow, and
            // that call throws outside a desktop non-Electron run, so construction itself fails in
            // that case.
            _token = string.IsNullOrWhiteSpace (DesktopToken)
                ? GetDevTestTokenOrThrow ()
                : DesktopToken;

            ElectronBridge.OpaqueFrameless (true);

            // The theme changes only when the key is present; "dark" selects dark and any other
            // value selects light, while a missing key leaves the current theme as it is.
            if (state.TryGetValue ("theme", out var theme)) {
                if (theme == "dark") {
                    UI.Theme.Dark ();
                } else {
                    UI.Theme.Light ();
                }
            }

            // The welcome screen is the first child; every later screen replaces it through
            // _content.Children.
            _content = UI.Stack ()
                .Children (
                    WelcomeAction ().S ()
                ).S ();

            // The info box is hidden now and hidden again once the stack is mounted, so the None
            // state holds at the moment the view is actually attached, not only when it is built.
            CommandManager.UpdateInfoBox (InfoBoxMode.None);
            _content.WhenMounted (() => CommandManager.UpdateInfoBox (InfoBoxMode.None));
        }

        /// <summary>
        /// Returns the fixed development token only for a desktop build that is not running inside
        /// Electron; in every other case it throws, so a real Electron session without a token
        /// cannot reach the onboarding screens.
        /// </summary>
        internal static string GetDevTestTokenOrThrow ()
        {
            if (App.IsDesktopApp && !ElectronBridge.IsRunningOnElectron ()) {
                return "DEVELOPMENT-TOKEN";
            } else {
                throw new Exception ("Missing token");
            }
        }

        IComponent WelcomeAction ()
        {
            // WelcomeAction is called only from the constructor, so this event is recorded once
            // per view instance.
            Analytics.Track (Analytics.EventType.OnboardingView);

            var btnGetStarted = UI.Button (T.t ("Get started")).Primary ().Class ("btn-get-started");
            var btnHaveAccount = UI.Button (T.t ("I already have an account")).Class ("btn-get-started");

            // Focus is deferred until the button's element is in the DOM, because focusing a
            // detached element has no effect.
            DomObserver.WhenMounted (btnGetStarted.Render (), () => btnGetStarted.Focus ());

            var content = UI.VStack ()
                .P (32)
                .S ()
                .Children (
                    UI.Raw ().Grow (),
                    UI.TextBlock (T.t ("Welcome to Curiosity")).Bold ().XLarge ().TextCenter ().AlignCenter (),
                    PreferencesView.HookClickToOpenDevTools (
                        UI.Image ("./assets/img/curiosity-logo.svg").MT (32).MB (18).AlignCenter ()
                            .H (96)),
                    UI.TextBlock (T.t ("Connect your apps, documents and emails in one superpowered search.")).Medium ().TextCenter ().AlignCenter ()
                        .Wrap ().Secondary ().WS ().PT (16),
                    btnGetStarted.AlignCenter ().PT (32),
                    btnHaveAccount.AlignCenter ().PT (16),
                    UI.Raw ().Grow ()
                );

            // Each click builds a new sign-up choice screen rather than reusing one, so its
            // buttons and handlers start fresh every time.
            btnGetStarted.OnClick (() => {
                _content.Children (
                    CreateAccountView ().S ()
                );
            });

            btnHaveAccount.OnClick (() => {
                _content.Children (
                    HaveAccountView ().S ()
                );
            });

            return content;
        }

        /// <summary>
        /// Builds the sign-in choices: two OAuth buttons, email sign-in, and a link to sign-up. It
        /// mirrors CreateAccountView and differs only in labels, in the email target and in the
        /// missing offer note.
        /// </summary>
        IComponent HaveAccountView ()
        {
            var btnHaveAccount = UI.Button (T.t ("Sign in with email"))
                .Class ("btn-get-started")
                .W (300);

            // Built with an empty label and then given a logo-plus-text row as content, so the
            // icon sits to the left of the label while the button keeps its primary styling.
            var btnGoogle = new Button ("")
                .Primary ()
                .Class ("btn-get-started")
                .W (300)
                .ReplaceContent (
                        UI.HStack ()
                            .AlignItemsCenter ()
                            .Children (
                                    UI.Image ("./assets/img/icons/logos/google.svg").H (24).W (24).Contain (),
                                    UI.TextBlock (T.t ("Sign in with Google")).Foreground ("var(--tss-default-background-color)").SemiBold ().Primary ().PL (12)
                                    )
                        );

            var btnMicrosoft = new Button ("")
                .Primary ()
                .Class ("btn-get-started")
                .W (300)
                .ReplaceContent (
                        UI.HStack ()
                            .AlignItemsCenter ()
                            .Children (
                                    UI.Image ("./assets/img/icons/logos/microsoft.svg").H (24).W (24).Contain (),
                                    UI.TextBlock (T.t ("Sign in with Microsoft")).Foreground ("var(--tss-default-background-color)").SemiBold ().Primary ().PL (12)
                                    )
                        );


            // The sign-in and sign-up screens link to each other, and each switch builds a new
            // instance of the other screen.
            var btnCreateAccount = UI.Button (T.t ("I don't have an account")).Class ("btn-get-started-small");

            btnCreateAccount.OnClick (
                () => _content.Children (
                    CreateAccountView ().S ()
                )
            );

            // OnClickSpinWhile shows a busy state while the async handler runs. The OAuth start
            // call returns a URL that opens in a new window, and nothing here waits for the
            // sign-in to finish. Any failure is logged and shown as a generic toast, and the
            // current screen stays.
            btnGoogle.OnClickSpinWhile (
                async () => {
                    try {
                        var url = await StartGoogleOAuth (_token);
                        ElectronBridge.OpenNewWindow (url);
                    } catch (Exception ex) {
                        console.log (ex.ToString ());
                        UI.Toast ().Error (T.t ("Sorry, there was an issue. Check your internet and try again later..."));
                    }
                }
            );

            // Same flow as the button above, using the other provider's start call.
            btnMicrosoft.OnClickSpinWhile (
                async () => {
                    try {
                        var url = await StartMicrosoftOAuth (_token);
                        ElectronBridge.OpenNewWindow (url);
                    } catch (Exception ex) {
                        console.log (ex.ToString ());
                        UI.Toast ().Error (T.t ("Sorry, there was an issue. Check your internet and try again later..."));
                    }
                }
            );

            // Replaces the choice screen with the email sign-in form.
            btnHaveAccount.OnClick (
                () => _content.Children (
                    HaveAccountWithEmailView ()
                )
            );

            var content = UI.VStack ()
                .P (32)
                .S ()
                .Children (
                    UI.Raw ().Grow (),
                    UI.TextBlock (T.t ("Login to your account")).Bold ().Large ().TextCenter ().AlignCenter ()
                        .PB (32),
                    btnGoogle.AlignCenter ().PT (32),
                    btnMicrosoft.AlignCenter ().PT (32),
                    btnHaveAccount.AlignCenter ().PT (32),
                    btnCreateAccount.AlignCenter ().PT (48),
                    UI.Raw ().Grow ()
                );

            return content;
        }

        /// <summary>
        /// Builds the sign-up choices. The OAuth handlers call the same start methods as the
        /// sign-in screen, so provider sign-up and provider sign-in take the same path from here;
        /// only the email button leads to a different form.
        /// </summary>
        IComponent CreateAccountView ()
        {
            var btnHaveAccount = UI.Button (T.t ("Sign up with email"))
                .Class ("btn-get-started")
                .W (300);

            var btnGoogle = new Button ("")
                .Primary ()
                .Class ("btn-get-started")
                .W (300)
                .ReplaceContent (
                        UI.HStack ()
                            .AlignItemsCenter ()
                            .Children (
                                    UI.Image ("./assets/img/icons/logos/google.svg").H (24).W (24).Contain (),
                                    UI.TextBlock (T.t ("Sign up with Google")).Foreground ("var(--tss-default-background-color)").SemiBold ().Primary ().PL (12)
                            )
                        );

            var btnMicrosoft = new Button ("")
                .Primary ()
                .Class ("btn-get-started")
                .W (300)
                .ReplaceContent (
                        UI.HStack ()
                            .AlignItemsCenter ()
                            .Children (
                                    UI.Image ("./assets/img/icons/logos/microsoft.svg").H (24).W (24).Contain (),
                                    UI.TextBlock (T.t ("Sign up with Microsoft")).Foreground ("var(--tss-default-background-color)").SemiBold ().Primary ().PL (12)
                                    )
                        );


            // Leads back to the sign-in choices, built fresh on each click.
            var btnCreateAccount = UI.Button (T.t ("I already have an account")).Class ("btn-get-started-small");

            btnCreateAccount.OnClick (
                () => _content.Children (
                    HaveAccountView ().S ()
                )
            );

            btnGoogle.OnClickSpinWhile (
                async () => {
                    try {
                        var url = await StartGoogleOAuth (_token);
                        ElectronBridge.OpenNewWindow (url);
                    } catch (Exception ex) {
                        console.log (ex.ToString ());
                        UI.Toast ().Error (T.t ("Sorry, there was an issue. Check your internet and try again later..."));
                    }
                }
            );

            btnMicrosoft.OnClickSpinWhile (
                async () => {
                    try {
                        var url = await StartMicrosoftOAuth (_token);
                        ElectronBridge.OpenNewWindow (url);
                    } catch (Exception ex) {
                        console.log (ex.ToString ());
                        UI.Toast ().Error (T.t ("Sorry, there was an issue. Check your internet and try again later..."));
                    }
                }
            );

            btnHaveAccount.OnClick (
                () => _content.Children (
                    CreateAccountWithEmailView ()
                )
            );

            // The offer hint is fixed on this screen; it changes only on the email form, where the
            // university lookup runs.
            var emptyUniversityText = T.t ("If you are a student or professor, use your university email and get a special offer.");
            var universityText = UI.TextBlock (emptyUniversityText)
                .Wrap ().Secondary ().WS ().PT (32).TextCenter ();

            var content =
                UI.VStack ()
                .P (32)
                .S ()
                .Children (
                    UI.Raw ().Grow (),
                    UI.TextBlock (T.t ("Create your account")).Bold ().Large ().TextCenter ().AlignCenter ()
                                .PB (32),
                    btnGoogle.AlignCenter ().PT (32),
                    btnMicrosoft.AlignCenter ().PT (32),
                    btnHaveAccount.AlignCenter ().PT (32),
                    btnCreateAccount.AlignCenter ().PT (48),
                    UI.Raw ().Grow (),
                    universityText
                );

            return content;
        }

        /// <summary>
        /// Builds the sign-up form. One validator covers the first name, last name and email, and
        /// its state alone enables Continue. Typing in the email field also starts a debounced
        /// university lookup. Continue sends a create request and, on success, moves to the
        /// confirmation screen.
        /// </summary>
        IComponent CreateAccountWithEmailView ()
        {
            // The single validator aggregates all three fields, so Continue is enabled only when
            // every field passes.
            var validator = UI.Validator ();

            // With triggerOnInit set to false, empty fields show no error before the user
            // interacts with them.
            var txtFirstName =
                UI.TextBox ("")
                    .SetPlaceholder (T.t ("Your first name"))
                    .Validation (Validation.NotEmpty, validator, triggerOnInit: false);

            var txtLastName =
                UI.TextBox ("")
                    .SetPlaceholder (T.t ("Your last name"))
                    .Validation (Validation.NotEmpty, validator, triggerOnInit: false);

            // Returns an error text or null for valid: blank gives "must not be blank" and a
            // missing "@" gives "must be a valid email". The only format check is the "@", so
            // "a@b" passes and "ab" fails.
            var txtEmail =
                UI.TextBox ("")
                    .SetPlaceholder (T.t ("Your email"))
                    .Validation (
                            (tb) => string.IsNullOrWhiteSpace (tb.Text) ? T.t ("must not be blank") : tb.Text.Contains ("@") ? null : T.t ("must be a valid email"),
                            validator,
                            triggerOnInit: false);

            // Starts disabled; only the validation callback below enables it.
            var btnGetStarted = UI.Button (T.t ("Continue")).Primary ().Class ("btn-get-started").Disabled ();

            var emptyUniversityText = T.t ("If you are a student or professor, use your university email and get a special offer.");
            var universityText = UI.TextBlock (emptyUniversityText)
                .Wrap ().Secondary ().WS ().PT (32).TextLeft ();

            // Enter (key code 13) clicks the rendered button element instead of calling the
            // handler, so it runs the same spin-while path as a mouse click; nothing happens while
            // any field is invalid.
            txtFirstName.OnKeyDown ((tb, ke) => {
                if (ke.keyCode == 13 && validator.IsValid)
                    btnGetStarted.Render ().click ();
            });

            txtLastName.OnKeyDown ((tb, ke) => {
                if (ke.keyCode == 13 && validator.IsValid)
                    btnGetStarted.Render ().click ();
            });

            // emailCheck holds the pending timer handle and lastChecked the last email whose
            // lookup result was applied. Both are locals captured by the closures, so each form
            // instance keeps its own.
            double emailCheck = 0;
            var lastChecked = "";

            // Enter submits as in the name fields. Every key, Enter included, also restarts the
            // lookup debounce.
            txtEmail.OnKeyDown ((tb, ke) => {
                if (ke.keyCode == 13 && validator.IsValid)
                    btnGetStarted.Render ().click ();

                // Clearing the previous timer first means a burst of keys produces one lookup, 500
                // ms after the last key.
                window.clearTimeout (emailCheck);
                emailCheck = window.setTimeout (
                    _ => {
                        // The text is read when the timer fires, not when the key goes down, so it
                        // includes the characters typed since that keydown.
                        var email = tb.Text;
                        GetUniversityNameFromEmail (new CreateAccountRequest () { Email = email, DesktopToken = _token })
                            .ContinueWith (
                                ts => {
                                    // A result is applied only if the lookup succeeded, the field
                                    // still holds the email that was looked up, and that email
                                    // differs from the last applied one. Stale replies are
                                    // therefore dropped, and confetti does not fire again for the
                                    // same address.
                                    if (!ts.IsFaulted && tb.Text == email && ts.IsCompleted && lastChecked != email) {
                                        var universityName = ts.Result;
                                        // A non-blank name gives the success text, success style
                                        // and confetti at the field. A blank name restores the
                                        // default hint and the secondary style.
                                        if (!string.IsNullOrWhiteSpace (universityName)) {
                                            universityText.Text = T.t ($"Awesome, your '{universityName}' university email qualifies for our special offer.");

                                            universityText.Success ();

                                            Confetti.FireAt (tb);
                                        } else {
                                            universityText.Text = emptyUniversityText;
                                            universityText.Secondary ();
                                        }
                                        // Updated only when a result is applied; dropped replies
                                        // leave it unchanged.
                                        lastChecked = email;
                                    }
                                }).FireAndForget ();
                    }, 500);
            });

            // Continue is enabled exactly when the overall state is Ok, and any failing field
            // disables it again.
            validator.OnValidation (v => btnGetStarted.IsEnabled = v == ValidationState.Ok);

            DomObserver.WhenMounted (txtFirstName.Render (), () => txtFirstName.Focus ());

            // Returns to the sign-up choices. The same button instance is also handed to
            // ConfirmAccountView.
            var btnBack = UI.Button (T.t ("Back"))
                .OnClick (
                    () => _content.Children (
                        CreateAccountView ()
                    )
                ).Class ("btn-get-started")
                .W (130)
                .SetIcon (Icons.Left, size: TextSize.Small, weight: UIconsWeight.regular);

            var content = UI.VStack ()
                .P (32)
                .S ()
                .Children (
                    UI.Raw ().Grow (),
                    UI.TextBlock (T.t ("Create your account")).Bold ().Large ().TextCenter ().AlignCenter ()
                        .PB (32),
                    UI.VStack ()
                    .W (400)
                    .AlignCenter ()
                    .Children (
                        UI.HStack ()
                            .WS ()
                            .AlignItemsCenter ()
                            .Children (
                                UI.Label (T.t ("First Name")).SetContent (txtFirstName).W (10).Grow (1).PR (8),
                                UI.Label (T.t ("Last Name")).SetContent (txtLastName).W (10).Grow (1)
                            ),
                        UI.Label (T.t ("Email")).SetContent (txtEmail).W (400),
                        universityText,
                        UI.TextBlock (T.t ("If you're already registered, you will get a new access code."))
                        .Wrap ().Secondary ().WS ().PT (32).TextLeft ()
                    ),

                    UI.HStack ()
                    .AlignCenter ()
                    .W (400)
                    .PT (32)
                    .Children (
                        btnBack,
                        UI.Raw ().Grow (),
                        btnGetStarted
                    ),
                    UI.Raw ().Grow ()
                );

            // The trimmed name and email values are sent with the token. Whitespace around the
            // email is removed here even though validation ran on the untrimmed text.
            btnGetStarted.OnClickSpinWhile (
                async () => {
                    // send register request
                    var email = txtEmail.Text.Trim ();
                    var firstName = txtFirstName.Text.Trim ();
                    var lastName = txtLastName.Text.Trim ();

                    // The source cancels after 20 seconds. A canceled request surfaces as
                    // OperationCanceledException and lands in the connection-warning catch below.
                    var cancellationTokenSource = new System.Threading.CancellationTokenSource ();
                    cancellationTokenSource.CancelAfter (20 * 1000); // 20 seconds timeout

                    try {
                        // Create account
                        var success = await CreateAccountAsync (new CreateAccountRequest (
                                firstName,
                                lastName,
                                email,
                                _token
                                ), cancellationTokenSource.Token);

                        // A false result shows a warning and leaves the form in place, so the user
                        // can retry with the same input.
                        if (success) {
                            // Track account creation success
                            Analytics.Register ($"{firstName} {lastName}", email);
                            // Analytics is identified by the full name and email before the
                            // account-created event is tracked.
                            Analytics.Track (Analytics.EventType.AccountCreated);

                            // Activate support chat
                            try {
                                // Support chat errors are only logged, so they cannot stop the
                                // move to the confirmation screen.
                                SupportChat.Activate ($"{firstName} {lastName}", email);
                            } catch (Exception ex) {
                                console.log (ex.ToString ());
                            }

                            // The names go along so that the confirmation request and any resend
                            // carry the same values as this request.
                            _content.Children (
                                ConfirmAccountView (email, firstName, lastName, btnBack).S ()
                            );
                            cancellationTokenSource.Dispose ();
                        } else {
                            UI.Toast ().Warning (T.t ("Error creating account. Contact support@helpdesk.example for help."));
                        }
                    } catch (OperationCanceledException) {
                        UI.Toast ().Warning (T.t ("Sorry, there was an error. Check your internet connection and try again. If this error persists, please contact support@helpdesk.example for help."));
                    } catch (Exception ex) {
                        console.log (ex.ToString ());
                        UI.Toast ().Error (T.t ("Sorry, there was an issue. Check your internet and try again later..."));
                    }
                }
            );

            return content;
        }

        /// <summary>
        /// Builds the email sign-in form. It sends the same create-account request as sign-up but
        /// with null first and last names, and the confirmation screen then receives null names as
        /// well.
        /// </summary>
        IComponent HaveAccountWithEmailView ()
        {
            var validator = UI.Validator ();
            var txtEmail =
                UI.TextBox ("")
                    .SetPlaceholder (T.t ("Your email"))
                    .Validation (
                            (tb) => string.IsNullOrWhiteSpace (tb.Text) ? T.t ("must not be blank") : tb.Text.Contains ("@") ? null : T.t ("must be a valid email"),
                            validator,
                            triggerOnInit: false);

            // Starts disabled until the email passes validation.
            var btnGetStarted = UI.Button (T.t ("Continue")).Primary ().Class ("btn-get-started").Disabled ();

            txtEmail.OnKeyDown ((tb, ke) => {
                if (ke.keyCode == 13 && validator.IsValid)
                    btnGetStarted.Render ().click ();
            });

            // Enables or disables Continue following the single email rule.
            validator.OnValidation (v => btnGetStarted.IsEnabled = v == ValidationState.Ok);

            DomObserver.WhenMounted (txtEmail.Render (), () => txtEmail.Focus ());

            // Returns to the sign-in choices, rebuilt on each click.
            var btnBack = UI.Button (T.t ("Back"))
                .OnClick (
                    () => _content.Children (
                        HaveAccountView ()
                    )
                ).Class ("btn-get-started")
                .W (130)
                .SetIcon (Icons.Left, size: TextSize.Small, weight: UIconsWeight.regular);

            var content = UI.VStack ()
                .P (32)
                .S ()
                .Children (
                    UI.Raw ().Grow (),
                    UI.TextBlock (T.t ("Login to your account")).Bold ().Large ().TextCenter ().AlignCenter ()
                        .PB (32),
                    UI.VStack ()
                    .AlignCenter ()
                    .W (400)
                    .Children (
                        UI.Label (T.t ("Email")).SetContent (txtEmail).W (400),
                        UI.TextBlock (T.t ("Enter your email to get a confirmation code."))
                        .Wrap ().Secondary ().WS ().PT (32).TextLeft ()
                    ),
                  
                    UI.HStack ()
                    .AlignCenter ()
                    .W (400)
                    .PT (32)
                    .Children (
                           btnBack,
                           UI.Raw ().Grow (),
                           btnGetStarted.OnClickSpinWhile (
                                async () => {
                                    // Only the trimmed email and the token identify the user here;
                                    // the name arguments are null.
                                    var email = txtEmail.Text.Trim ();
                                    var cancellationTokenSource = new System.Threading.CancellationTokenSource ();
                                    cancellationTokenSource.CancelAfter (20 * 1000); // 20 seconds timeout

                                    try {
                                        // Create account
                                        var success = await CreateAccountAsync (new CreateAccountRequest (
                                                null,
                                                null,
                                                email,
                                                _token
                                                ), cancellationTokenSource.Token);

                                        // On success, analytics is registered with an empty name,
                                        // because no names are collected on this form.
                                        if (success) {
                                            // Track sign-in request
                                            Analytics.Register ("", email);
                                            Analytics.Track (Analytics.EventType.AccountLoginRequested);
                                            
                                            // Activate support chat
                                            try {
                                                // As in sign-up, a support chat failure is logged
                                                // and does not block navigation.
                                                SupportChat.Activate ("", email);
                                            } catch (Exception ex) {
                                                console.log (ex.ToString ());
                                            }

                                            // The null names are passed through, so the code check
                                            // and any resend also send null names.
                                            _content.Children (
                                                ConfirmAccountView (email, null, null, btnBack).S ()
                                            );
                                            cancellationTokenSource.Dispose ();
                                        } else {
                                            UI.Toast ().Warning (T.t ("Error creating account. Contact support@helpdesk.example for help."));
                                        }
                                    } catch (OperationCanceledException) {
                                        UI.Toast ().Warning (T.t ("Sorry, there was an error. Check your internet connection and try again. If this error persists, please contact support@helpdesk.example for help."));
                                    } catch (Exception ex) {
                                        console.log (ex.ToString ());
                                        UI.Toast ().Error (T.t ("Sorry, there was an issue. Check your internet and try again later..."));
                                    }
                                }
                            )
                        ),
                    UI.Raw ().Grow ()
                );

            return content;
        }

        /// <summary>
        /// Shared text styles; SubTitle is used by the confirmation screen below.
        /// </summary>
        public static TextBlock Title (string text)
            => UI.TextBlock (text).Bold ().Large ().PB (32).TextCenter ();
        public static TextBlock SubTitle (string text)
            => UI.TextBlock (text).Wrap ().TextCenter ();
        public static TextBlock SubSubTitle (string text)
            => UI.TextBlock (text).Wrap ().Secondary ().TextCenter ();

        /// <summary>
        /// Builds the confirmation screen: six one-character boxes, a resend button and Continue.
        /// Digits move between boxes through key-up and focus handlers. CheckCodeAsync runs either
        /// from Continue, which reports errors, or silently when the last box gains focus while
        /// holding a digit.
        /// </summary>
        IComponent ConfirmAccountView (string email, string firstName, string lastName, Button btnBack)
        {
            // Resend repeats the original create request with the same names, email and token.
            // After the success toast, the handler waits 10 seconds before it returns, so the
            // button stays busy and cannot send another request during that time.
            var btnResend =
                UI.Button (T.t ("request a new code")).OnClickSpinWhile (
                        async () => {
                            var cancellationTokenSource = new System.Threading.CancellationTokenSource ();
                            cancellationTokenSource.CancelAfter (20 * 1000); // 20 seconds timeout

                            try {
                                Analytics.Track (Analytics.EventType.NewCodeRequested);
                                await CreateAccountAsync (new CreateAccountRequest (firstName, lastName, email, _token), cancellationTokenSource.Token);
                                UI.Toast ().Success (T.t ("New code requested"), T.t ("Check your inbox or spam folder for a new email from Curiosity."));
                                // The delay runs inside the spin-while handler, so the button's
                                // busy state lasts the full 10 seconds after the request.
                                await System.Threading.Tasks.Task.Delay (10_000); // rate limit
                                cancellationTokenSource.Dispose ();
                            } catch (OperationCanceledException) {
                                UI.Toast ().Warning (T.t ("Sorry, there was an error. Check your internet connection and try again. If this error persists, please contact support@helpdesk.example for help."));
                            } catch (Exception ex) {
                                console.log (ex.ToString ());
                                UI.Toast ().Error (T.t ("Sorry, there was an issue. Check your internet and try again later..."));
                            }
                        }
                    )
                .NoMinSize ()
                .NoPadding ();

            // Starts disabled; the last box's key-up handler is what enables it.
            var btnConfirmCode = UI.Button (T.t("Continue"))
                .Primary ()
                .Class ("btn-get-started")
                .Disabled ();

            // The first box has no MaxLength, so a whole pasted code fits in it; its key-up
            // handler then spreads the digits across all six boxes.
            var tb1 = UI.TextBox ("").Class ("otp-digit");
            var tb2 = UI.TextBox ("").Class ("otp-digit");
            var tb3 = UI.TextBox ("").Class ("otp-digit");
            var tb4 = UI.TextBox ("").Class ("otp-digit");
            var tb5 = UI.TextBox ("").Class ("otp-digit");
            var tb6 = UI.TextBox ("").Class ("otp-digit");

            // Boxes two to six hold one character each.
            tb2.MaxLength = 1;
            tb3.MaxLength = 1;
            tb4.MaxLength = 1;
            tb5.MaxLength = 1;
            tb6.MaxLength = 1;

            // Filters keydown for one box. Digits, Enter, Backspace, Delete and the left and right
            // arrows pass, and "v" passes only with Ctrl or Cmd so that paste still works. A plain
            // "v" and every other key are stopped, so typed letters never reach a box, while
            // pasted text can contain anything and is filtered by the first box's key-up handler.
            static void BindOtpInputEvents (TextBox tb)
            {
                tb.OnKeyDown ((_, ke) => {
                    switch (ke.key) {
                    case "0":
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                    case "5":
                    case "6":
                    case "7":
                    case "8":
                    case "9":
                    case "Enter":
                    case "Backspace":
                    case "Delete":
                    case "ArrowLeft":
                    case "ArrowRight":
                        return; // allow number input, backspace and delete, and navigation keys only
                    case "v":
                        if (ke.ctrlKey || ke.metaKey) // Ctrl / Cmd paste
                            return;
                        else {
                            UI.StopEvent (ke);
                            return;
                        }
                    default:
                        UI.StopEvent (ke);
                        break;
                    };
                });
            }

            BindOtpInputEvents (tb1);
            BindOtpInputEvents (tb2);
            BindOtpInputEvents (tb3);
            BindOtpInputEvents (tb4);
            BindOtpInputEvents (tb5);
            BindOtpInputEvents (tb6);

            // Button checks are not silent, so a rejected code shows an error and clears the
            // boxes.
            btnConfirmCode.OnClickSpinWhile (async () => await CheckCodeAsync (email, firstName, lastName, tb1, tb2, tb3, tb4, tb5, tb6));

            // Whenever the first box holds text, its digits are spread one per box and focus moves
            // according to n, the raw text length before filtering. For example, pasting "123456"
            // gives n=6, fills all six boxes and focuses the sixth, which starts a silent check.
            // Typing "7" gives n=1, so tb1 gets "7" and focus moves to tb2.
            tb1.OnKeyUp ((_, e) => {
                var n = tb1.Text.Length;
                var pasting = n >= 1;
                if (pasting) {
                    // Padding with six spaces keeps Substring(5, 1) in range for short input, and
                    // Trim turns each padding space into an empty box. For "12-34", the digits are
                    // "1234", boxes one to four are filled and boxes five and six stay empty.
                    var code = new string (tb1.Text.Where (char.IsDigit).ToArray ()) + "      "; // pad so that reading six digits never runs past the end

                    tb1.Text = code.Substring (0, 1).Trim ();
                    tb2.Text = code.Substring (1, 1).Trim ();
                    tb3.Text = code.Substring (2, 1).Trim ();
                    tb4.Text = code.Substring (3, 1).Trim ();
                    tb5.Text = code.Substring (4, 1).Trim ();
                    tb6.Text = code.Substring (5, 1).Trim ();

                    // n counts non-digit characters too: for "12-34", n=5 sends focus to tb6, and
                    // tb6's focus handler, finding tb5 and tb6 blank, moves it back to tb5.
                    if (n == 1)
                        tb2.Focus ();

                    if (n == 2)
                        tb3.Focus ();

                    if (n == 3)
                        tb4.Focus ();

                    if (n == 4)
                        tb5.Focus ();

                    if (n >= 5)
                        tb6.Focus ();
                }
            });

            // Key code 8 moves focus back one box after the character has been removed, since
            // key-up fires after the default action. The listed key codes and any Ctrl or Alt
            // combination leave focus where it is. Any other key that leaves a character in the
            // box keeps only the first character and advances focus to the next box.
            tb2.OnKeyUp ((_, e) => {
                if (e.keyCode == 8) tb1.Focus ();
                else {
                    if (e.keyCode == 35
                        || e.keyCode == 36
                        || e.keyCode == 46
                        || e.ctrlKey == true || e.altKey == true)
                        return; // ignore

                    // With MaxLength 1 this is normally already one character; the Substring keeps
                    // the box at exactly one either way.
                    if (tb2.Text.Length >= 1) {
                        tb2.Text = tb2.Text.Substring (0, 1);
                        tb3.Focus ();
                    }
                }
            });

            // Same stepping as tb2, one box later: backspace goes to tb2 and a character advances
            // to tb4.
            tb3.OnKeyUp ((_, e) => {
                if (e.keyCode == 8) tb2.Focus (); // backspace
                else {
                    if (e.keyCode == 35
                        || e.keyCode == 36
                        || e.keyCode == 46
                        || e.ctrlKey == true || e.altKey == true)
                        return; // ignore

                    if (tb3.Text.Length >= 1) {
                        tb3.Text = tb3.Text.Substring (0, 1);
                        tb4.Focus ();
                    }
                }
                return;
            });

            // Same stepping as tb2: backspace goes to tb3 and a character advances to tb5.
            tb4.OnKeyUp ((_, e) => {
                if (e.keyCode == 8) tb3.Focus (); // backspace
                else {
                    if (e.keyCode == 35
                        || e.keyCode == 36
                        || e.keyCode == 46
                        || e.ctrlKey == true || e.altKey == true)
                        return; // ignore

                    if (tb4.Text.Length >= 1) {
                        tb4.Text = tb4.Text.Substring (0, 1);
                        tb5.Focus ();
                    }
                }
            });

            // Same stepping as tb2: backspace goes to tb4 and a character advances to tb6, whose
            // focus handler may then start a silent check.
            tb5.OnKeyUp ((_, e) => {
                if (e.keyCode == 8) tb4.Focus (); // backspace
                else {
                    if (e.keyCode == 35
                        || e.keyCode == 36
                        || e.keyCode == 46
                        || e.ctrlKey == true || e.altKey == true)
                        return; // ignore

                    if (tb5.Text.Length >= 1) {
                        tb5.Text = tb5.Text.Substring (0, 1);
                        tb6.Focus ();
                    }
                }
            });

            // The last box has no box to advance to. A character here enables Continue, and Enter
            // submits through a click on the rendered button.
            tb6.OnKeyUp ((_, e) => {
                if (e.keyCode == 8) tb5.Focus (); // backspace
                else {
                    if (e.keyCode == 35
                        || e.keyCode == 36
                        || e.keyCode == 46
                        || e.ctrlKey == true || e.altKey == true)
                        return; // ignore

                    if (tb6.Text.Length >= 1) {
                        tb6.Text = tb6.Text.Substring (0, 1);
                        btnConfirmCode.IsEnabled = true;

                        // Enter submits only when this box holds a character, so an incomplete
                        // code is not sent from the keyboard here.
                        if (e.keyCode == 13) { // Enter = Return
                            btnConfirmCode.Render ().click ();
                        }
                    }
                }
                return;
            });

            // If a box and the box before it are both blank, focus jumps back one box. The earlier
            // box's own handler then runs in turn, so clicking tb5 with every box empty walks
            // focus back through tb4, tb3 and tb2 to tb1.
            tb2.OnFocus ((a, _) => { if (string.IsNullOrWhiteSpace (tb1.Text) && string.IsNullOrWhiteSpace (tb2.Text)) tb1.Focus (); });
            tb3.OnFocus ((a, _) => { if (string.IsNullOrWhiteSpace (tb2.Text) && string.IsNullOrWhiteSpace (tb3.Text)) tb2.Focus (); });
            tb4.OnFocus ((a, _) => { if (string.IsNullOrWhiteSpace (tb3.Text) && string.IsNullOrWhiteSpace (tb4.Text)) tb3.Focus (); });
            tb5.OnFocus ((a, _) => { if (string.IsNullOrWhiteSpace (tb4.Text) && string.IsNullOrWhiteSpace (tb5.Text)) tb4.Focus (); });
            // Focus on a filled last box, for example after a six-digit paste or after typing into
            // tb5, starts a check that reports no errors. Continue remains the way to see why a
            // code failed.
            tb6.OnFocus ((a, _) => {
                if (string.IsNullOrWhiteSpace (tb5.Text) && string.IsNullOrWhiteSpace (tb6.Text))
                    tb5.Focus ();
                else if (tb6.Text.Length == 1) {
                    // finished entering code
                    // check code silently
                    CheckCodeAsync (email, firstName, lastName, tb1, tb2, tb3, tb4, tb5, tb6, silent: true).FireAndForget ();
                }
            });

            // Focus starts in the first box once it is mounted, so typing or pasting goes straight
            // into the box that spreads digits.
            DomObserver.WhenMounted (tb1.Render (), () => tb1.Focus ());

            var content = UI.VStack ()
                .P (32)
                .S ()
                .Children (
                    UI.Raw ().Grow (), // center
                    UI.TextBlock (T.t ("Check your email")).Bold ().Large ().TextCenter ().AlignCenter ().PB (32),
                    SubTitle (T.t ($"We just sent a confirmation code to {email}")),
                    SubTitle (T.t ("Please check your inbox and enter the code below.")),

                    UI.HStack ()
                        .AlignCenter ()
                        .PT (32)
                        .PB (32)
                        .Children (
                            tb1, tb2, tb3,
                            UI.TextBlock ("-").Secondary ().Class ("otp-separator"),
                            tb4, tb5, tb6
                        ),

                    UI.HStack ()
                        .AlignCenter ()
                        .AlignItemsCenter ()
                        .Children (SubTitle (T.t ("If you didn't receive a code, check your spam folder or ")), btnResend),

                    btnConfirmCode.AlignCenter ().PT (32),
                    UI.Raw ().Grow () // center
                );

            return content;
        }

        /// <summary>
        /// Joins the six trimmed boxes into the code and sends it with the names, email and token
        /// under a 20-second timeout. A null or empty result means success; any other string is the
        /// server's error text. Error feedback appears only for non-silent calls that are still the
        /// latest check and whose code is not the last accepted one.
        /// </summary>
        async Task CheckCodeAsync (string email, string firstName, string lastName, TextBox tb1, TextBox tb2, TextBox tb3, TextBox tb4, TextBox tb5, TextBox tb6, bool silent = false)
        {
            // Boxes holding "1","2","3","4","5","" give "12345"; a short code is sent as it is,
            // without padding.
            var otpCode = tb1.Text.Trim () + tb2.Text.Trim () + tb3.Text.Trim () + tb4.Text.Trim () + tb5.Text.Trim () + tb6.Text.Trim ();

            // The counter is incremented before any await, so a call started later always holds a
            // higher id. For example, a silent check gets id 4 and a Continue click gets id 5;
            // when the reply for id 4 fails, nothing is shown, because the counter is already 5.
            lastCheckedCode++;
            var codeCheckId = lastCheckedCode;

            var cancellationTokenSource = new System.Threading.CancellationTokenSource ();
            cancellationTokenSource.CancelAfter (20 * 1000); // 20 seconds timeout

            try {
                // Request confirm account
                var result = await ConfirmAccountAsync (new ConfirmAccountRequest (
                        otpCode,
                        email,
                        firstName,
                        lastName,
                        _token
                    ), cancellationTokenSource.Token);

                // An empty or null reply is treated as acceptance.
                if (string.IsNullOrEmpty (result)) {
                    // Success
                    UI.Toast ().Success ("Account confirmed");

                    // Recording the accepted code suppresses error toasts from any other in-flight
                    // check of the same code that fails afterwards.
                    lastValidCode = otpCode;

                    // Navigate to Home
                    if (!ElectronBridge.IsRunningOnElectron ()) {
                        // Reached only outside Electron; under Electron, nothing else happens in
                        // this method after the toast.
                        Router.Navigate ("#/home?first-time=true", false);
                    }
                } else {
                    // Every rejection is tracked, silent ones included, even when no error is
                    // shown.
                    Analytics.Track (Analytics.EventType.AccountConfirmErrors);

                    // Shows the server's error text under the generic message and then empties all
                    // six boxes, so the user re-enters the code starting from the first box.
                    if (!silent && codeCheckId == lastCheckedCode && lastValidCode != otpCode) {
                        UI.Toast ().Error (
                            UI.TextBlock (T.t ("Sorry, there was an error.\nCheck your code and try again.\nIf the issue persists, request a new code.") + "\n\n" + result)
                                .BreakSpaces ().TextCenter ().W (400)
                        );

                        // clear the code
                        tb1.Text = "";
                        tb2.Text = "";
                        tb3.Text = "";
                        tb4.Text = "";
                        tb5.Text = "";
                        tb6.Text = "";
                    }
                }
                // Reached on both the accepted and the rejected path; the catch paths below do not
                // dispose the source.
                cancellationTokenSource.Dispose ();
            } catch (OperationCanceledException) {
                // A timeout uses the same three-part gate as a rejection, so silent or superseded
                // checks never warn.
                if (!silent && codeCheckId == lastCheckedCode && lastValidCode != otpCode) {
                    UI.Toast ().Warning (T.t ("Sorry, there was an error. Check your internet connection and try again. If this error persists, please contact support@helpdesk.example for help."));
                }
            } catch {
                // Any other failure shows a different message but passes through the same gate.
                if (!silent && codeCheckId == lastCheckedCode && lastValidCode != otpCode) {
                    UI.Toast ().Error (T.t ("Failed to create your account, are you connected to the internet?"));
                }
            }
        }
    }
}
