/*
 * Drives sign-in for the front end: it decodes JWT tokens, keeps CurrentUser and local storage in
 * step with them, and renews them on a timer while the page is visible. LoginIfNecessary and
 * CheckForTokenOnURLAsync are the entry points. The first confirms a stored token with the server
 * and otherwise falls back to SSO, guest login or the sign-in card. The second routes special URLs
 * (token links, invites, password resets, desktop windows, error markers) before continuing.
 * Password, URL-token, invite and reset logins hand their token to AcceptTokenAsync, which stores
 * it through StoreTokenAsync and starts renewal. All state lives in static fields shared by every
 * caller.
 */
using Mosaik.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TNT;
using Tesserae;
using static Tesserae.UI;
using static TNT.T;
using static Mosaik.App;
using H5;
using static H5.Core.dom;
using static H5.Core.es5;
using Mosaik.Helpers;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;

namespace Mosaik.Views
{
    /// <summary>
    /// LoginView - holds all the logic to get the token, store locally, etc.
    /// </summary>
    public static class LoginView
    {
        /// <summary>
        /// Decoded claims of the token in use, or null when nobody is signed in. StoreTokenAsync
        /// sets it, and its failure branches reset it together with CurrentUser.
        /// </summary>
        static UserLoginResponse Token = null;

        /// <summary>
        /// Handle returned by window.setInterval for the renewal loop. A value of 0 means no loop
        /// is recorded, which DisableRenewTask and OnPageVisibilityChanged test before clearing.
        /// </summary>
        static double RenewTimer = 0;

        /// <summary>
        /// Read only when EnableRenewTask starts the interval, so a change affects the next start
        /// and not a loop that is already running.
        /// </summary>
        public static double RenewIntervalMilliseconds = 300000; //5 min

        /// <summary>
        /// Set when ShowLoginAsync renders the sign-in card and cleared only after a successful
        /// DoLoginAsync. While it is true, further ShowLoginAsync calls return at once, so the card
        /// is never rebuilt on top of itself.
        /// </summary>
        private static bool _userIsAtLoginView = false;
        
        /// <summary>
        /// Set on each successful DoLoginAsync by comparing the typed password with
        /// InitialPassword, ignoring case. Other login paths leave the previous value in place.
        /// </summary>
        internal static bool StillInitialPassword { get; private set; } = false;
        internal static string InitialPassword => "admin";

        /// <summary>
        /// Turned on by EnableSSOLogin. Besides adding the SSO button, it makes ShowLoginAsync skip
        /// the SAML check, and EnableAutoSSOLogin refuses to run without it.
        /// </summary>
        private static bool ShowLoginUsingSsoButton { get; set; } = false;

        private static bool _autoLoginUsingSso = false; //careful using this - if you turn on SSO (and we are already at the login view) that might cause navigation loop
        private static bool AutoLoginUsingSso {  get { return _autoLoginUsingSso; } set { _autoLoginUsingSso = value; } }
        /// <summary>
        /// Callback given to EnableSSOLogin. The SSO button uses it, and LoginIfNecessary calls it
        /// directly when auto SSO is on.
        /// </summary>
        private static Action SSOAction = null;
        /// <summary>
        /// Credentials from EnableGuestAccount. When set, ShowLoginAsync offers a
        /// continue-without-sign-in entry that logs in with them.
        /// </summary>
        private static API.Login.LoginData GuestAccount = null;
        /// <summary>
        /// When true, LoginIfNecessary logs in with GuestAccount without showing the card, unless
        /// the URL carries NoAutoLogin.
        /// </summary>
        private static bool GuestAutoLogin = false;

        /// <summary>
        /// "/withtoken/" (with at least a preceeding '#' or '/') ; endpoint for login via /withtoken/AbCd
        /// </summary>
        public const string URLTokenMarker = "/withtoken/";
        /// <summary>
        /// These markers are matched against the full URL in CheckForTokenOnURLAsync. The invite
        /// and reset markers are found anywhere by IndexOf; the account-disabled and unauthorized
        /// markers count only at the very end of the URL.
        /// </summary>
        internal const string AcceptInviteMarker = "/#/accept-invite/";
        internal const string ResetPasswordMarker = "/#/reset-password/";
        internal const string UnauthorizedMarker = "/#/unauthorized/";
        internal const string AccountDisabledMarker = "/#/account-disabled/";
        /// <summary>
        /// Logout adds this suffix to the sign-in route, and LoginIfNecessary looks for it to skip
        /// guest auto-login right after an explicit logout.
        /// </summary>
        internal const string NoAutoLogin = "?auto=false";

        /// <summary>
        /// Removes the token permanently, only needed for logout (though should be called whenever unauthorized / forbidden access happens)
        /// </summary>
        internal static void ClearToken()
        {
            // A null token takes StoreTokenAsync's clearing branch, which empties CurrentUser, the
            // stored token and Token. That branch returns before any await, so the state is
            // already gone when this call returns.
            StoreTokenAsync(null).FireAndForget();
        }

        /// <summary>
        /// Decodes the claims segment of a JWT into a plain JavaScript object, or returns null for
        /// null, empty or undecodable input. The signature is not checked here.
        /// </summary>
        internal static object DeserializeToken(string token)
        {
            if (String.IsNullOrEmpty(token))
                return null;

            // A token with no '.' fails on the index [1]. Bad base64 or bad JSON fails later. All
            // of these land in the catch below.
            try
            {
                //Take the middle portion of the token
                string b64 = token.Split('.')[1];
                // JWT segments use base64url, so '-' and '_' are mapped back to '+' and '/' and
                // the stripped '=' padding is restored. A 22-character segment gives 22 % 4 = 2,
                // so '==' is added; a 23-character one gets '='. A remainder of 1 gets nothing, so
                // FromBase64String throws and the catch returns null.
                string converted = b64.Replace("-", "+").Replace("_", "/");
                int padding = converted.Length % 4;
                if (padding == 2)
                    converted += "==";
                if (padding == 3)
                    converted += "=";
                // The bytes are read as UTF-8 before JSON.parse, so non-ASCII claim values such as
                // names decode intact.
                return JSON.parse(Encoding.UTF8.GetString(Convert.FromBase64String(converted)));
            }
            catch
            {
                // Callers treat null as an invalid token; StoreTokenAsync then clears the user.
                console.log("Token appears invalid");
                return null;
            }
        }

        /// <summary>
        /// Persists (or removes if needed) a user token
        /// </summary>
        private static async Task<bool> StoreTokenAsync(string jwtTokenAsString)
        {
            // A null or blank token means sign-out. Everything is cleared and true is returned,
            // because clearing counts as success.
            if (string.IsNullOrWhiteSpace(jwtTokenAsString))
            {
                CurrentUser.Clear();
                LocalStorage.Clear("token");
                Token = null;
                return true;
            }

            // Decoding and role parsing both happen before anything is saved. A token that fails
            // either step leaves no user and no stored token behind.
            var tokenObj = DeserializeToken(jwtTokenAsString);
            if (tokenObj != null)
            {
                var decodedToken = tokenObj.As<UserLoginResponse>();

                //Check if we need an OTP first
                if (!UID.UID128.IsNull(decodedToken.OneTimePasswordRequiredFor))
                {
                    // A token with OneTimePasswordRequiredFor set is only an intermediate one. The
                    // user is prompted for the code, and the token the server returns for it
                    // replaces the original. If the prompt is closed or the request fails,
                    // HandleOTPAsync yields null, DeserializeToken returns null, and the else
                    // branch clears everything.
                    string otpTokenResponse = await HandleOTPAsync(decodedToken.OneTimePasswordRequiredFor, jwtTokenAsString);
                    tokenObj = DeserializeToken(otpTokenResponse);
                    if (tokenObj != null)
                    {
                        // The final token, not the intermediate one, is what gets passed to
                        // CurrentUser.Set and written to local storage below.
                        jwtTokenAsString = otpTokenResponse;
                        Token = tokenObj.As<UserLoginResponse>();
                    }
                    else
                    {
                        CurrentUser.Clear();
                        LocalStorage.Clear("token");
                        Token = null;
                        return false;
                    }
                }
                else
                {
                    Token = decodedToken;
                }

                try
                {
                    // Roles arrive as one comma-separated claim and empty entries are dropped, so
                    // 'A,,B' yields two names. Any name that is not a UserRole member throws,
                    // sending the whole token to the catch.
                    string[] roles = Token.Roles.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var rolesSet = new HashSet<UserRole>(roles.Select(r => {
                        UserRole ur = UserRole.Admin;
                        if (!Enum.TryParse(r, out ur))
                            throw new Exception("Invalid role: " + r);
                        return ur;
                    }));
                    // A missing or empty AccessGroups claim gives an empty set. Otherwise each
                    // comma-separated value is parsed as a UID128.
                    var accessGroups = string.IsNullOrEmpty(Token.AccessGroups) ? new HashSet<UID.UID128>() : new HashSet<UID.UID128>(Token.AccessGroups.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r => new UID.UID128(r)));

                    // IsAdmin is a string claim. A missing one counts as false, while text that
                    // bool.Parse cannot read throws into the catch.
                    var isAdmin = bool.Parse(Token.IsAdmin ?? "false");

                    // Support is turned off in the desktop search-box window, which is recognised
                    // by its route in the current URL.
                    bool activateSupport = !window.location.href.Contains("#/desktop/search-box");

                    CurrentUser.Set(jwtTokenAsString, Token.UID, Token.UserName, Token.FirstName, Token.LastName, Token.Email, isAdmin, rolesSet, accessGroups, App.Name, App.LicensedTo, App.IsDesktopApp, activateSupport);

                    // Persisting the token lets LoginIfNecessary restore the session after a page
                    // reload.
                    LocalStorage.Set("token", CurrentUser.AuthToken);

                    // Routes a logout raised through CurrentUser to Logout, which stops renewal
                    // and navigates to the sign-in route.
                    CurrentUser.onLogout += (_,__) => Logout();
                    // The sidebar is rebuilt only after CurrentUser.Set, so it is built for the
                    // new user.
                    Sidebar.Rebuild(true);

                    return true;
                }
                catch (Exception e)
                {
                    // Any failure after decoding, such as an unknown role, undoes the partial
                    // state so no half-set user remains.
                    CurrentUser.Clear();
                    LocalStorage.Clear("token");
                    Token = null;
                    console.log(e);
                    return false;
                }
            }
            else
            {
                CurrentUser.Clear();
                LocalStorage.Clear("token");
                Token = null;
                return false;
            }
        }

        /// <summary>
        /// Shows a modal asking for the one-time password and returns a task. The task completes
        /// with the server's new token, or with null when the request fails or the modal is closed.
        /// The TaskCompletionSource is the only link between the modal and StoreTokenAsync, so the
        /// caller stays suspended until one of those happens.
        /// </summary>
        private static Task<string> HandleOTPAsync(UID.UID128 uid, string token)
        {
            var tcs = new TaskCompletionSource<string>();
            // NoLightDismiss stops a click outside from closing the modal. Closing it any other
            // way still resolves the task through OnHide below.
            var modal = Modal("Two-factor authentication").Dark().NoLightDismiss();

            var validator = Validator();
            var errorT = Danger(TextBlock("").WS().TextCenter());
            var password = TextBox("").WS().SetPlaceholder("OTP").Validation(Validation.NotEmpty, validator).Required().Password();

            // The request carries the user UID, the intermediate token as OneTimeToken, and the
            // trimmed code. It is sent without a bearer header; the intermediate token travels in
            // the body instead.
            var btnSubmit = Button("Continue").Primary().W(200).OnClickSpinWhile(async () =>
            {
                //Send it to the server, if the token (otpToken) matches on, then we return the token from the server
                var payload = new UserOtpLogin()
                {
                    UserUID = uid,
                    OneTimeToken = token,
                    OneTimePassword = password.Text.Trim()
                };

                try
                {
                    string otpTokenResponse = await REQ.New("login", "create", "otp").WithoutAutoLogin().WithoutBearerToken().ForbidMeansUnauthorized().WithBody(payload).PostAsync();
                    // The result is set before Hide, so the OnHide handler finds the task already
                    // completed and leaves it alone.
                    tcs.SetResult(otpTokenResponse);
                    modal.Hide();
                }
                catch (Exception)
                {
                    // A failed request resolves with null rather than throwing. StoreTokenAsync
                    // then sees a failed decode and clears the session.
                    tcs.SetResult(null);
                    modal.Hide();
                }
            });

            modal.Content(
                VStack().WS().Children(
                    Label(t("One time password:")).SetContent(password).PB(48),
                    btnSubmit
                    )
                );
            
            modal.Show();

            // Covers closing the modal without submitting. TrySetResult keeps a second completion
            // from throwing.
            modal.OnHide(a =>
            {
                if (!tcs.Task.IsCompleted)
                    tcs.TrySetResult(null);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Only records the action. The SSO button appears the next time ShowLoginAsync builds the
        /// card.
        /// </summary>
        internal static void EnableSSOLogin(Action ssoAction)
        {
            ShowLoginUsingSsoButton = true;
            SSOAction = ssoAction;
        }

        /// <summary>
        /// Stores the guest credentials. The guest entry on the card uses them, and so does
        /// LoginIfNecessary when guestAutoLogin is true.
        /// </summary>
        internal static void EnableGuestAccount(string username, string password, bool guestAutoLogin)
        {
            GuestAccount = new API.Login.LoginData()
            {
                Username = username,
                Password = password
            };
            GuestAutoLogin = guestAutoLogin;
        }

        /// <summary>
        /// Must follow EnableSSOLogin. LoginIfNecessary calls SSOAction directly when auto SSO is
        /// on, and without EnableSSOLogin there would be no action to call.
        /// </summary>
        internal static void EnableAutoSSOLogin()
        {
            if(!ShowLoginUsingSsoButton)
            {
                throw new Exception("Must also enable SSO login first");
            }
            AutoLoginUsingSso = true;
        }

        /// <summary>
        /// Used at the landing view load to show a login screen and exit the load chain (since in this case we don't want to redirect automatically)
        /// </summary>
        internal static void ViewWithoutAutoRedirect()
        {
            // Only in-memory state is cleared here; the token stays in local storage. The card
            // then uses its default continuation, which rebuilds the sidebar and navigates home.
            CurrentUser.Clear();
            Token = null;

            ShowLoginAsync(null).FireAndForget();
        }

        /// <summary>
        /// Logout the user - clears all authentication and navigates to the sign-in page without automatic login
        /// </summary>
        internal static void Logout()
        {
            // Renewal is stopped first so a pending interval tick cannot fetch a new token after
            // the user is gone.
            DisableRenewTask();
            CurrentUser.Clear();
            LocalStorage.Clear("token");
            Router.Navigate($"#/sign-in{NoAutoLogin}", false);
        }

        /// <summary>
        /// After a token is loaded / created, this will check if the user needs to be shown the login screen. Both at app load and when the browser 
        /// goes back to an online state, this checks the validity of the CurrentTokenState. If it is invalid or there is no active logon, it
        /// will show the login screen. If the user is already logged in and navigating back to the app, this will make sure the token is
        /// still valid (by asking the server directly).
        /// </summary>
        /// <param name="continueAsyncAction">Action to do after login (such as load the next screen or redirect)</param>
        internal static async Task LoginIfNecessary(Func<Task> continueAsyncAction, bool callIfTokenIsValid = true)
        {
            // Runs in three stages: restore a token from local storage, confirm it with the
            // server, then either start renewal and continue, or clear state and pick a way to
            // sign in. tokenIsStillValid stays false unless the server check succeeds, so any
            // failure along the way ends in the sign-in branch.
            var tokenIsStillValid = false;
            if(continueAsyncAction == null)
            {
                // Continuation used when none is given, as from OnPageVisibilityChanged. After a
                // login it leaves a login or sign-in route for '#/' and rebuilds the sidebar. It
                // then reloads the page in every case, so the app restarts with the new session.
                continueAsyncAction = () => {
                    console.log("LoginView: Reload from null continueAction");
                    if(window.location.href.Contains("#/login") || window.location.href.Contains("#/sign-in"))
                    {
                        Router.Navigate("#/", true);
                        Sidebar.Rebuild();
                    }
                    window.location.reload();
                    return TaskExtensions.Completed;
                };
            }

            // A stored token is decoded and installed again on each call. A failed install is only
            // logged, but StoreTokenAsync has already cleared CurrentUser, so the server check
            // below is skipped.
            if (LocalStorage.Get("token") != null)
            {
                try
                {
                    if(!await StoreTokenAsync(LocalStorage.Get("token")))
                    {
                        console.log("LoginView: Failed to store token");
                        throw new Exception("Failed to store token");
                    }
                }
                catch (Exception e)
                {
                    console.log(e);
                }
            }

            if (!string.IsNullOrEmpty(CurrentUser.AuthToken))
            {
                try
                {
                    // This call is mostly a black box since we don't need anything back, but it will raise an exception
                    // if it fails and our catch block will handle it accordingly
                    await REQ.New("login", "check").WithoutAutoLogin().ForbidMeansUnauthorized().GetAsync();
                    // Reached only when the login/check request completed without throwing.
                    tokenIsStillValid = true;
                }
                catch (UnauthorizedAccessException)
                {
                    // Unauthorized... Most likely a bad or expired token
                }
                catch (Exception e)
                {
                    // Network and other errors also leave the token marked invalid, so a failed
                    // check sends the user to sign in.
                    console.log(e);
                }
            }

            if (!tokenIsStillValid)
            {
                // In-memory state is cleared here; local storage is left as it is.
                CurrentUser.Clear();
                Token = null;

                DisableRenewTask();

                // The sign-in method is chosen in this order: Electron host, automatic SSO, guest
                // auto-login, then the sign-in card.
                if (FrontEnd.Desktop.ElectronBridge.IsRunningOnElectron())
                {
                    // Inside Electron, the host application is asked to run the login instead of
                    // rendering the card.
                    FrontEnd.Desktop.ElectronBridge.TriggerLogin();
                }
                else
                {
                    if(AutoLoginUsingSso)
                    {
                        SSOAction();
                    }
                    else if(GuestAutoLogin && !window.location.href.Contains(NoAutoLogin))
                    {
                        // If the guest login fails, onError falls back to showing the card with
                        // the same continuation, without waiting for it.
                        await DoLoginAsync(GuestAccount.Username, GuestAccount.Password, null, continueAsyncAction, () => ShowLoginAsync(null, continueAsyncAction).FireAndForget());
                    }
                    else
                    {
                        // ShowLoginAsync returns once the card is displayed. continueAsyncAction
                        // runs later, from DoLoginAsync, when the user actually signs in.
                        await ShowLoginAsync(null, continueAsyncAction);
                    }
                }
            }
            else
            {
                // A confirmed token restarts the renewal loop, replacing any loop already
                // recorded.
                EnableRenewTask();

                // The visibility handler passes false, so a passing check there neither reloads
                // nor navigates.
                if (callIfTokenIsValid)
                    await continueAsyncAction();
            }
        }

        internal static bool HasTokenMarker()
        {
            // A marker at position 0 counts as absent. In a full href the scheme always comes
            // first, so a real marker sits later.
            return window.location.href.IndexOf(URLTokenMarker) > 0;
        }

        /// <summary>
        /// Loads token as defined in /withtoken/AbCd on url and does login using that (then navigates to the part before the marker).
        /// Also handles invite, password reset and desktop links; otherwise continues with the given action.
        /// </summary>
        /// <param name="continueAsyncWith">Action to run after login completes</param>
        internal static async Task CheckForTokenOnURLAsync(Func<Task> continueAsyncWith, string url = null)
        {
            // Handles at most one special URL per call and falls through to continueAsyncWith when
            // none matches. Desktop windows are checked first. After that both branches use the
            // same order: login token, invite, password reset, then the account-disabled and
            // unauthorized markers.
            if (url == null)
                url = window.location.href;

            // If we need to show the search box in the electron app
            if (FrontEnd.Desktop.ElectronBridge.IsRunningOnElectron())
            {
                // The search box runs as a transparent frameless Electron window. The return skips
                // the rest of the routing, including continueAsyncWith.
                var searchpdfIndex = url.IndexOf("#/desktop/search-box");                              
                if (searchpdfIndex > 0)
                {
                    App.HideNavigation();
                    // An 'auth' query parameter in the hash lets this window use a token passed in
                    // its URL instead of going through the sign-in card.
                    var state = GetStateAndPreloadAuth();
                    FrontEnd.Desktop.ElectronBridge.IsTransparentWindowless = true;
                    await RefreshUISettings(false, false, false);

                    ShowTransparentFrameless(new SearchBoxComponent(state));
                    AutoDiscoverViews();
                    // Schemas are fetched in the background, and only when the interface settings
                    // report that there are any.
                    if(App.InterfaceSettings.HasSchemas)
                        SchemaManager.GetAllSchemasAsync(true).FireAndForget();

                    return;
                }
            }
            // Only desktop builds running inside Electron get the welcome and email-composer
            // windows. Every other combination takes the else branch at the bottom, which repeats
            // the token, invite, reset and marker handling.
            if (App.IsDesktopApp && FrontEnd.Desktop.ElectronBridge.IsRunningOnElectron())
            {
                var winIndex = url.IndexOf("#/desktop/welcome");
                if (winIndex > 0)
                {
                    App.HideNavigation();
                    // The theme follows the host's dark-mode changes while the onboarding view is
                    // shown.
                    FrontEnd.Desktop.ElectronBridge.OnThemeDarknessChanged(isDark =>
                    {
                        if (isDark)
                        {
                            UI.Theme.Dark();
                        }
                        else
                        {
                            UI.Theme.Light();
                        }
                    });
                    // The welcome window does not run continueAsyncWith.
                    App.Show(new OnboardingView(App.DefaultRouting.GetQueryParametersFromHash()), "Create Account");
                }
                else
                {
                    var sendEmailIndex = url.IndexOf("#/desktop/send-email");
                    if (sendEmailIndex > 0)
                    {
                        App.HideNavigation();
                        // The token from the 'auth' parameter is installed before the settings and
                        // spaces data load below.
                        var state = GetStateAndPreloadAuth();
                        await RefreshUISettings(false, false, false);
                        // The composer's From row names the mail account from the spaces' data.
                        await SpacesView.LoadDataAsync();

                        App.Show(EmailComposerView.FromState(state, true), t("Compose Email"));
                        AutoDiscoverViews();
                        if (App.InterfaceSettings.HasSchemas)
                            SchemaManager.GetAllSchemasAsync(true).FireAndForget();
                    }
                    else
                    {
                        var index = url.IndexOf(URLTokenMarker);
                        if (index > 0)
                        {
                            //Check if has command before token
                            string command = null;
                            int indexOfToken = url.IndexOf("#/withtoken/");
                            if (indexOfToken > 0)
                            {
                                command = url.Substring(0, indexOfToken);
                                // The extra 1 skips the '#' in front of URLTokenMarker: 11 + 1
                                // covers all 12 characters of '#/withtoken/'.
                                var tkn = url.Substring(indexOfToken + URLTokenMarker.Length + 1);
                                if (await AcceptTokenAsync(tkn, null))
                                {
                                    string[] urlParts = command.Split(new char[] { '#' }, 2);
                                    string browserUrlCommand = urlParts.Length == 2 ? "#" + urlParts[1] : "";
                                    // Navigation happens only after the token has been accepted,
                                    // and it does not add a history entry of its own.
                                    Router.Navigate(browserUrlCommand, pushOntoHistory: false);
                                    await continueAsyncWith.Invoke(); //Continue with command
                                }
                                else
                                {
                                    // A token that fails to store is reported as an expired login,
                                    // and the continuation is not run.
                                    await ShowLoginAsync(t("Your login has expired, please try again"), null);
                                }
                            }
                            else
                            {
                                command = url.Substring(0, index);
                                var tkn = url.Substring(index + URLTokenMarker.Length);
                                if (await AcceptTokenAsync(tkn, null))
                                {
                                    string[] urlParts = command.Split(new char[] { '#' }, 2);
                                    string browserUrlCommand = urlParts.Length == 2 ? "#" + urlParts[1] : "";
                                    Router.Navigate(browserUrlCommand, pushOntoHistory: false);
                                    await continueAsyncWith.Invoke(); //Continue with command
                                }
                                else
                                {
                                    await ShowLoginAsync(t("Your login has expired, please try again"), null);
                                }
                            }
                        }
                        else
                        {
                            // The invite and reset pages take over the view. Each runs
                            // continueAsyncWith itself when the user finishes.
                            var indexOfAcceptInviteMarker = url.IndexOf(AcceptInviteMarker);
                            if (indexOfAcceptInviteMarker > 0)
                            {
                                await ShowAcceptInvite(continueAsyncWith, url, indexOfAcceptInviteMarker);
                            }
                            else
                            {
                                var indexOfResetPassword = url.IndexOf(ResetPasswordMarker);
                                if (indexOfResetPassword > 0)
                                {
                                    await ShowResetPassword(continueAsyncWith, url, indexOfResetPassword);
                                }
                                else
                                {
                                    if (url.EndsWith(AccountDisabledMarker))
                                    {
                                        Router.Replace(url.Substring(0, url.Length - AccountDisabledMarker.Length));
                                        await ShowLoginAsync(t("Your account was recognized but it is associated with an account that has been disabled"), null);
                                    }
                                    else
                                    {
                                        // The unauthorized marker is stripped the same way, and it
                                        // also counts only at the very end of the URL.
                                        if (url.EndsWith(UnauthorizedMarker))
                                        {
                                            Router.Replace(url.Substring(0, url.Length - UnauthorizedMarker.Length));
                                            await ShowLoginAsync(t("Sorry, that account is not configured to have access to this system - please try again or talk to your system administrator"), null);
                                        }
                                        else
                                        {
                                            // No special URL matched, so normal start-up
                                            // continues.
                                            await continueAsyncWith.Invoke();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Same token handling as in the desktop branch above, used whenever the app is not
                // a desktop build running on Electron.
                var index = url.IndexOf(URLTokenMarker);
                if (index > 0)
                {
                    //Check if has command before token
                    string command = null;
                    int indexOfToken = url.IndexOf("#/withtoken/");
                    if (indexOfToken > 0)
                    {
                        command = url.Substring(0, indexOfToken);
                        // As above, the added 1 skips the '#' before the marker.
                        var tkn = url.Substring(indexOfToken + URLTokenMarker.Length + 1);
                        if (await AcceptTokenAsync(tkn, null))
                        {
                            string[] urlParts = command.Split(new char[] { '#' }, 2);
                            string browserUrlCommand = urlParts.Length == 2 ? "#" + urlParts[1] : "";
                            Router.Navigate(browserUrlCommand, pushOntoHistory: false);
                            await continueAsyncWith.Invoke(); //Continue with command
                        }
                        else
                        {
                            await ShowLoginAsync(t("Your login has expired, please try again"), null);
                        }
                    }
                    else
                    {
                        command = url.Substring(0, index);
                        var tkn = url.Substring(index + URLTokenMarker.Length);
                        if (await AcceptTokenAsync(tkn, null))
                        {
                            string[] urlParts = command.Split(new char[] { '#' }, 2);
                            string browserUrlCommand = urlParts.Length == 2 ? "#" + urlParts[1] : "";
                            Router.Navigate(browserUrlCommand, pushOntoHistory:false);
                            await continueAsyncWith.Invoke(); //Continue with command
                        }
                        else
                        {
                            await ShowLoginAsync(t("Your login has expired, please try again"), null);
                        }
                    }
                }
                else
                {
                    var indexOfAcceptInviteMarker = url.IndexOf(AcceptInviteMarker);
                    if (indexOfAcceptInviteMarker > 0)
                    {
                        await ShowAcceptInvite(continueAsyncWith, url, indexOfAcceptInviteMarker);
                    }
                    else
                    {
                        var indexOfResetPassword = url.IndexOf(ResetPasswordMarker);
                        if (indexOfResetPassword > 0)
                        {
                            await ShowResetPassword(continueAsyncWith, url, indexOfResetPassword);
                        }
                        else
                        {
                            if (url.EndsWith(AccountDisabledMarker))
                            {
                                Router.Replace(url.Substring(0, url.Length - AccountDisabledMarker.Length));
                                await ShowLoginAsync(t("Your account was recognized but it is associated with an account that has been disabled"), null);
                            }
                            else
                            {
                                if (url.EndsWith(UnauthorizedMarker))
                                {
                                    Router.Replace(url.Substring(0, url.Length - UnauthorizedMarker.Length));
                                    await ShowLoginAsync(t("Sorry, that account is not configured to have access to this system - please try again or talk to your system administrator"), null);
                                }
                                else
                                {
                                    await continueAsyncWith.Invoke();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the hash query parameters, installs the 'auth' token from them if one is present,
        /// and returns the parameters to the desktop window being opened.
        /// </summary>
        private static Parameters GetStateAndPreloadAuth()
        {
            var state = App.DefaultRouting.GetQueryParametersFromHash();
            if (state.TryGetValue("auth", out string authToken))
            {
                StoreTokenFromQuery(authToken);
            }
            return state;
        }

        /// <summary>
        /// A lighter install than StoreTokenAsync, used by desktop windows. The token sets
        /// CurrentUser only: it is not written to local storage, gets no OTP prompt and starts no
        /// renewal, and the user is always marked non-admin. Passing the token already in
        /// CurrentUser does nothing. A token that cannot be decoded leaves CurrentUser as it was.
        /// </summary>
        private static void StoreTokenFromQuery(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                // An empty 'auth' value signs the window's user out.
                CurrentUser.Clear();
            }
            else
            {
                if (token == CurrentUser.AuthToken) return;

                var tokenObj = DeserializeToken(token);
                if (tokenObj != null)
                {
                    var decodedToken = tokenObj.As<UserLoginResponse>();

                    try
                    {
                        // Role and group parsing match StoreTokenAsync. An unknown role throws
                        // into the catch, which clears the user.
                        string[] roles = decodedToken.Roles.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        var rolesSet = new HashSet<UserRole>(roles.Select(r => {
                            UserRole ur = UserRole.Admin;
                            if (!Enum.TryParse(r, out ur))
                                throw new Exception("Invalid role: " + r);
                            return ur;
                        }));
                        var accessGroups = string.IsNullOrEmpty(decodedToken.AccessGroups) ? new HashSet<UID.UID128>() : new HashSet<UID.UID128>(decodedToken.AccessGroups.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(r => new UID.UID128(r)));

                        bool activateSupport = !window.location.href.Contains("#/desktop/search-box");

                        CurrentUser.Set(
                            token,
                            decodedToken.UID,
                            decodedToken.UserName,
                            decodedToken.FirstName,
                            decodedToken.LastName,
                            decodedToken.Email,
                            false,
                            rolesSet,
                            accessGroups,
                            App.Name,
                            App.LicensedTo,
                            App.IsDesktopApp,
                            activateSupport
                            );
                    }
                    catch (Exception e)
                    {
                        console.log(e);

                        CurrentUser.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the invite page after checking the token with the server, then waits on a
        /// TaskCompletionSource that the two buttons complete. The address part before the marker
        /// is the route the user is sent to when done.
        /// </summary>
        private static async Task ShowAcceptInvite(Func<Task> continueAsyncWith, string url, int indexOfAcceptInviteMarker)
        {
            App.HideNavigation();

            var targetURL = url.Substring(0, indexOfAcceptInviteMarker);
            var token = url.Substring(indexOfAcceptInviteMarker + AcceptInviteMarker.Length);

            // A non-empty reply means the invitation cannot be used. An empty reply lets the page
            // show.
            string inviteResponse = await API.Login.CheckInvitationToken(token);

            if (!string.IsNullOrWhiteSpace(inviteResponse))
            {
                await ShowLoginAsync(t("Invite link expired or already used."));
            }
            else
            {
                var validator = Validator();

                TextBox pwd1 = null;
                // The first box uses the shared password rules. The second must be non-empty and
                // equal to the first. Both boxes report to the same validator.
                pwd1 = TextBox("").WS().UnlockHeight().H(48).MB(16).Medium().TextCenter().Class("signin-password").SetPlaceholder(t("New password")).Validation(tb => Schema.PasswordHelper.PasswordValidator(tb.Text), validator).Password();
                var pwd2 = TextBox("").WS().UnlockHeight().H(48).MB(16).Medium().TextCenter().Class("signin-password").SetPlaceholder(t("New password")).Validation(tb => tb.Text.Length == 0 ? t("Please enter your new password again") : (tb.Text != pwd1.Text ? t("New password does not match") : null), validator).Password();

                // The rule summary under the fields is recomputed from pwd1's text each time the
                // validator runs.
                var validationResult = DeferSync(() => Schema.PasswordHelper.PasswordValidatorInfo(pwd1.Text));
                var btnSavePassword = Button(t("Accept Invitation")).Primary().WS().Class("signin-btn").H(48).Medium().SemiBold().SetIcon(UIcons.Check, UIconsWeight.Regular);

                Button btnNavToLogin = Button(t("I already have an account...")).Class("signin-btn").H(48).Medium().SemiBold().WS().SetIcon("fal fa-reset");

                // The accept button is enabled only while both boxes pass validation.
                validator.OnValidation((validity) =>
                {
                    btnSavePassword.IsEnabled = validity == ValidationState.Valid;
                    validationResult.Refresh();
                });
                // Enter in the first box moves focus to the second. Enter in the second acts as a
                // click on the accept button.
                pwd1.OnKeyDown((tb, e) =>
                {
                    if (e.key == "Enter")
                    {
                        UI.StopEvent(e);
                        pwd2.Focus();
                    }
                });
                pwd2.OnKeyDown((tb, e) =>
                {
                    if (e.key == "Enter")
                    {
                        UI.StopEvent(e);
                        btnSavePassword.RaiseOnClick(new MouseEvent(null));
                    }
                });

                var error = Danger(TextBlock(""));
                var tcs = new TaskCompletionSource<bool>();

                // On success the server answers 'Accepted:' followed by the username;
                // 'Accepted:user1' gives 'user1'. That username and the new password are then used
                // for a normal login. Any other reply is shown as the error text.
                btnSavePassword.OnClickSpinWhile(async () =>
                {
                    var password = pwd1.Text;
                    var payload = await API.Login.AcceptInvitationAndSetPassword(token, password);

                    if (payload.StartsWith("Accepted:"))
                    {
                        string username = payload.Replace("Accepted:", "");
                        var data = new API.Login.LoginData()
                        {
                            Username = username,
                            Password = password
                        };

                        var loginToken = await API.Login.DoLogin(data);
                        // Completes the wait below with true only when the new token is stored. A
                        // failed login leaves the page open with the error showing.
                        if (await LoginView.AcceptTokenAsync(loginToken, error))
                        {
                            // Completing the task lets the awaiting code below navigate and
                            // continue.
                            tcs.SetResult(true);
                        }
                        else error.Text = "Error. Contact your administrator for more information";
                    }
                    else error.Text = payload;
                });
                // Completes the wait with false, then moves to the stored route and runs the
                // continuation itself. The awaiting code below then takes its false branch.
                btnNavToLogin.OnClickSpinWhile(async () =>
                {
                    tcs.SetResult(false);
                    string[] urlParts = targetURL.Split(new char[] { '#' }, 2);
                    string browserUrlCommand = urlParts.Length == 2 ? "#" + urlParts[1] : "";
                    window.location.hash = browserUrlCommand;
                    await continueAsyncWith.Invoke();
                });

                // The page reuses the sign-in layout. Its body padding class is removed when the
                // page leaves the view.
                var newUserPage = LoginView.WrapWithHeader(
                    TextBlock(t("You have been invited!")).Bold().Large().NoWrap().TextCenter(),
                    TextBlock(t("Password:")).TextLeft().PB(8),
                    pwd1,
                    TextBlock(t("Confirm Password:")).TextLeft().PB(8),
                    pwd2,
                    validationResult,
                    error,
                    btnSavePassword,
                    btnNavToLogin);

                App.Show(newUserPage, t((FormattableString)$"You have been invited to {App.Name}"));
                LoginView.WithNoAppContentPadding(newUserPage);
                CommandManager.UpdateInfoBox(InfoBoxMode.None);

                // Resumes once either button completes the task.
                var isValid = await tcs.Task;
                if (isValid)
                {
                    // As with token links, only the part after the first '#' of the address before
                    // the marker is kept as the route.
                    string[] urlParts = targetURL.Split(new char[] { '#' }, 2);
                    string browserUrlCommand = urlParts.Length == 2 ? "#" + urlParts[1] : "";
                    window.location.hash = browserUrlCommand;
                    await continueAsyncWith.Invoke();
                }
                else
                {
                    await LoginView.ShowLoginAsync(t("Your invite link has expired, please reach out to your administrator for a new invite."));
                }
            }
        }

        /// <summary>
        /// Same page and wait as the invite flow, except the reset token is not checked with the
        /// server first. An unusable token shows up instead as the reply to the save button.
        /// </summary>
        private static async Task ShowResetPassword(Func<Task> continueAsyncWith, string url, int indexOfResetPassword)
        {
            App.HideNavigation();

            var targetURL = url.Substring(0, indexOfResetPassword);
            var token = url.Substring(indexOfResetPassword + ResetPasswordMarker.Length);

            var validator = Validator();

            TextBox pwd1 = null;
            pwd1 = TextBox("").WS().UnlockHeight().H(48).MB(16).Medium().TextCenter().Class("signin-password").SetPlaceholder(t("New password")).Validation(tb => Schema.PasswordHelper.PasswordValidator(tb.Text), validator).Password();
            var pwd2 = TextBox("").WS().UnlockHeight().H(48).MB(16).Medium().TextCenter().Class("signin-password").SetPlaceholder(t("New password")).Validation(tb => tb.Text.Length == 0 ? t("Please enter your new password again") : (tb.Text != pwd1.Text ? t("New password does not match") : null), validator).Password();

            var validationResult = DeferSync(() => Schema.PasswordHelper.PasswordValidatorInfo(pwd1.Text));
            var btnSavePassword = Button(t("Reset Password")).Primary().WS().Class("signin-btn").H(48).Medium().SemiBold().SetIcon(UIcons.Check, UIconsWeight.Regular);

            Button btnNavToLogin = Button(t("I already have an account...")).Class("signin-btn").H(48).Medium().SemiBold().WS().SetIcon("fal fa-reset");

            validator.OnValidation((validity) =>
            {
                btnSavePassword.IsEnabled = validity == ValidationState.Valid;
                validationResult.Refresh();
            });
            pwd1.OnKeyDown((tb, e) =>
            {
                if (e.key == "Enter")
                {
                    UI.StopEvent(e);
                    pwd2.Focus();
                }
            });
            pwd2.OnKeyDown((tb, e) =>
            {
                if (e.key == "Enter")
                {
                    UI.StopEvent(e);
                    btnSavePassword.RaiseOnClick(new MouseEvent(null));
                }
            });

            var error = Danger(TextBlock(""));
            var tcs = new TaskCompletionSource<bool>();

            btnSavePassword.OnClickSpinWhile(async () =>
            {
                var password = pwd1.Text;
                // The reply follows the invite format: 'Accepted:' plus the username on success,
                // and anything else is shown as the error.
                var payload = await API.Login.ResetPassword(token, password);

                if (payload.StartsWith("Accepted:"))
                {
                    string username = payload.Replace("Accepted:", "");
                    var data = new API.Login.LoginData()
                    {
                        Username = username,
                        Password = password
                    };

                    var loginToken = await API.Login.DoLogin(data);
                    if (await LoginView.AcceptTokenAsync(loginToken, error))
                    {
                        tcs.SetResult(true);
                    }
                    else error.Text = "Error. Contact your administrator for more information";
                }
                else error.Text = payload;
            });
            btnNavToLogin.OnClickSpinWhile(async () =>
            {
                tcs.SetResult(false);
                string[] urlParts = targetURL.Split(new char[] { '#' }, 2);
                string browserUrlCommand = urlParts.Length == 2 ? "#" + urlParts[1] : "";
                window.location.hash = browserUrlCommand;
                await continueAsyncWith.Invoke();
            });

            var newUserPage = LoginView.WrapWithHeader(
                TextBlock(t("Reset my password")).Bold().Large().NoWrap().TextCenter(),
                TextBlock(t("New Password")).TextLeft().PB(8),
                pwd1,
                TextBlock(t("Confirm Password")).TextLeft().PB(8),
                pwd2,
                validationResult,
                error,
                btnSavePassword,
                btnNavToLogin);

            App.Show(newUserPage, t((FormattableString)$"Reset my password for {App.Name}"));
            LoginView.WithNoAppContentPadding(newUserPage);
            CommandManager.UpdateInfoBox(InfoBoxMode.None);

            var isValid = await tcs.Task;
            if (isValid)
            {
                string[] urlParts = targetURL.Split(new char[] { '#' }, 2);
                string browserUrlCommand = urlParts.Length == 2 ? "#" + urlParts[1] : "";
                window.location.hash = browserUrlCommand;
                await continueAsyncWith.Invoke();
            }
            else
            {
                await LoginView.ShowLoginAsync(t("Your password reset link has expired, please request a new one."));
            }
        }


        /// <summary>
        /// This method disables the renew task (the token doesn't update with any network activity)
        /// </summary>
        private static void DisableRenewTask()
        {
            // Both the interval and the visibility listener are removed only when a loop is
            // recorded in RenewTimer.
            if (RenewTimer != 0)
            {
                window.clearInterval(RenewTimer);
                document.removeEventListener("visibilitychange", OnPageVisibilityChanged);
                RenewTimer = 0;
            }
        }

        /// <summary>
        /// This method enables a token renewal task (to be called after successful user login - will call LoginView.RenewToken() periodically
        /// to make sure the token never expires). This will run if the page is in the foreground.
        /// </summary>
        private static void EnableRenewTask()
        {
            // Restarting clears any recorded interval first, so the new handle replaces the old
            // one in RenewTimer.
            DisableRenewTask();

            document.addEventListener("visibilitychange", OnPageVisibilityChanged);
            // Each tick only calls RenewToken. A new token from the server updates CurrentUser
            // through StoreTokenAsync.
            RenewTimer = window.setInterval(_ => {
                RenewToken();
            }, RenewIntervalMilliseconds);
        }

        /// <summary>
        /// Hiding the page stops the interval but keeps this listener attached. Showing it again
        /// restarts the loop and runs LoginIfNecessary without a continuation, which reloads the
        /// page only if the user had to sign in again.
        /// </summary>
        static void OnPageVisibilityChanged(Event ev)
        {
            var pageIsInForeground = !document.hidden;
            if (pageIsInForeground)
            {
                EnableRenewTask();
                LoginIfNecessary(null, false).FireAndForget(); //run a login check now because page was in bkgnd without running any timers
            }
            else
            {
                if (RenewTimer != 0)
                {
                    window.clearInterval(RenewTimer);
                    RenewTimer = 0;
                }
            }
        }

        /// <summary>
        /// Extends a valid token by asking the server for a renewed one, and checks for an updated front end.
        /// </summary>
        internal static void RenewToken()
        {
            // The request runs in the background and is not awaited. An empty reply keeps the
            // current token. An unauthorized reply is swallowed, and the next check deals with it.
            // A new token goes through StoreTokenAsync like any login.
            Task.Run(async () => {
                try
                {
                    var token = await REQ.New("login", "renew").ForbidMeansUnauthorized().WithoutProgressBar().GetAsync();
                    if (!string.IsNullOrWhiteSpace(token))
                        if (!await StoreTokenAsync(token))
                            console.error("Failed to renew token");
                }
                catch (UnauthorizedAccessException)
                {
                }
            }).FireAndForget();                   
            // Runs right away, without waiting for the renewal request.
            App.CheckForUpdatedFrontEnd();
        }

        /// <summary>
        /// Builds and shows the sign-in card: either the list of providers or the selected
        /// provider's form, rendered by a Defer bound to selectedProvider. The method returns once
        /// the card is shown; sign-in itself finishes later in DoLoginAsync or in an external
        /// provider.
        /// </summary>
        private static async Task ShowLoginAsync(string errorMessageFromLastAttemptIfAny, Func<Task> continueAsyncAction = null)
        {
            if(_userIsAtLoginView)
            {
                return;
            }

            if (continueAsyncAction == null)
            {
                // Default continuation after sign-in: rebuild the sidebar and navigate home.
                continueAsyncAction = () =>
                {
                    Sidebar.Rebuild();
                    NavigateHome();
                    return TaskExtensions.Completed;
                };
            }

            _userIsAtLoginView = true;
            App.HideNavigation();

            var loginProviders = new List<LoginProvider>();
            var selectedProvider = new SettableObservable<LoginProvider>();

            var errorText = Danger(TextBlock(errorMessageFromLastAttemptIfAny).WS().TextCenter());

            var requestAccessLinkToDisplay = Raw();
            // The request-access link is fetched only when there is an error to show, and it
            // appears only if the server returns a URL.
            if(!string.IsNullOrWhiteSpace(errorMessageFromLastAttemptIfAny))
            {
                // Grab the link for email access request
                var accessEmail = await API.Graph.GetRequestAccessUrl();
                if (!string.IsNullOrWhiteSpace(accessEmail))
                {
                    requestAccessLinkToDisplay.Content(Link(accessEmail, Button(TNT.T.t("Request Access")).SemiBold().WS()).WS().PaddingTop(16));
                }
            }

            var errorContainer = Stack().WS().Children(
                errorText, requestAccessLinkToDisplay
                );

            // Shared with the About helper at the end. Every provider button adds its label here
            // so the labels can be sized together.
            var renderedTexts = new List<TextBlock>();
            double timeoutShowTexts = 0;

            // Add primary login portals
            var enabledProviders = await API.Login.GetEnabledSsoProviders();
            // Email sign-in is always added first, even when NoEmail hides it. It therefore still
            // counts toward the provider total and can be revealed later.
            LoginProvider emailLogin = new LoginProvider(About(t("Sign in with email"), "./assets/img/icons/email.svg", true), () => CreateSignInForm(errorText, continueAsyncAction));
            if (enabledProviders.NoEmail)
            {
                emailLogin.Hidden = true;
            }
            loginProviders.Add(emailLogin);

            // External providers have no form. Their action starts the provider's own login as
            // soon as the entry is selected.
            if (enabledProviders.Google)
            {
                loginProviders.Add(new LoginProvider(About(t("Sign in with Google"), "./assets/img/icons/logos/google.svg", true), null, () => API.GoogleLogin.StartLogin().FireAndForget()));
            }
            if (enabledProviders.Okta)
            {
                loginProviders.Add(new LoginProvider(About(t("Sign in with Okta"), "./assets/img/icons/logos/okta.svg", true), null, () => API.OktaLogin.StartLogin().FireAndForget()));
            }
            if (enabledProviders.Auth0)
            {
                loginProviders.Add(new LoginProvider(About(t("Sign in with Auth0"), "./assets/img/icons/logos/auth0.svg", true), null, () => API.Auth0Login.StartLogin().FireAndForget()));
            }
            if (enabledProviders.Microsoft)
            {
                loginProviders.Add(new LoginProvider(About(t("Sign in with Microsoft"), "./assets/img/icons/logos/microsoft.svg", true), null, () => API.MicrosoftLogin.StartLogin().FireAndForget()));
            }
            // An SSO action from EnableSSOLogin takes priority. Only when there is none is the
            // server asked whether SAML is enabled.
            if (ShowLoginUsingSsoButton)
            {
                loginProviders.Add(new LoginProvider(About(t("Sign in with SSO"), "./assets/img/icons/padlock.svg", true), null, SSOAction));
            }
            else
            {
                var (enabled, destination, payload) = await API.SAML.IsEnabled();
                if (enabled)
                {
                    // SAML sign-in first swaps a login or sign-in route for '#/home', so the
                    // RelayState built below carries the home route instead of the sign-in route.
                    loginProviders.Add(new LoginProvider(About(t("Sign in with SSO"), "./assets/img/icons/padlock.svg", true), null, () => Task.Run(async () =>
                    {
                        if (window.location.href.Contains("#/login") || window.location.href.Contains("#/sign-in"))
                        {
                            Router.Replace("#/home");
                            Router.ForceMatchCurrent();
                        }

                        // redirect
                        var currentURL = window.location.href;

                        // The current address is URI-encoded for RelayState, while the payload
                        // from the server is inserted as given.
                        var targetURL = $"{destination}?SAMLRequest={payload}&RelayState={(Script.EncodeURIComponent(currentURL))}";
                        window.location.href = targetURL;
                    }).FireAndForget()));
                }
            }


            // Sign-up gets its own form and title, and the false argument makes it a non-primary
            // button.
            if (Settings.SignIn.ShowSignUp)
            {
                loginProviders.Add(new LoginProvider(About(t("Sign up"), "", false), () => CreateSignUpForm(errorText, continueAsyncAction), null, t("Create an account")));
            }

            if (GuestAccount != null)
            {
                loginProviders.Add(new LoginProvider(About(t("Continue without sign in"), string.Empty, false), null, () => DoLoginAsync(GuestAccount.Username, GuestAccount.Password, errorText, continueAsyncAction).FireAndForget()));
            }

            // With a single provider the list is skipped and that provider's form or action runs
            // at once. For example, an email-only setup goes straight to the form, with no Back
            // button.
            if(loginProviders.Count == 1)
            {
                selectedProvider.Value = loginProviders.First();
            }

            var card = Defer(selectedProvider, selProv =>
            {
                // Labels from an earlier render are dropped before the buttons are rebuilt.
                renderedTexts.Clear();

                // With no selection, the provider list is shown with the error area at the bottom.
                // Clicking an entry clears the error, hides the request-access link and selects
                // that entry.
                if (selProv == null)
                {
                    // Default -- show list of login portals
                    var txtSignIn = TextBlock(t("Sign in to your account")).Bold().Large().NoWrap().TextCenter();

                    // Counts clicks on the title, shared by every hidden entry in this render.
                    var clickCount = 0;

                    return WrapWithHeader(txtSignIn, loginProviders.Select(lp =>
                    {
                        var el = lp.Generator();
                        el.OnClick(() =>
                        {
                            errorText.Text = "";
                            requestAccessLinkToDisplay.Collapse();
                            selectedProvider.Value = lp;
                        });

                        // A hidden entry stays collapsed until the title has been clicked more
                        // than 10 times, so the 11th click reveals it.
                        if (lp.Hidden)
                        {
                            el.Collapse();
                            txtSignIn.OnClick((_, __) =>
                            {
                                clickCount++;
                                if (clickCount > 10)
                                {
                                    el.Show();
                                }
                            });
                            txtSignIn.Cursor = "";
                        }
                        return el.WS().PB(16) as IComponent;
                    }).Append(errorContainer).ToArray()).S().AsTask();
                }
                else if (selProv.AutoLogin != null && selProv.RenderForm == null)
                {
                    // A provider with an action but no form starts that action straight away and
                    // renders an empty card. The route is moved off login or sign-in first.
                    if (window.location.href.Contains("#/login") || window.location.href.Contains("#/sign-in"))
                    {
                        Router.Replace("#/home");
                        Router.ForceMatchCurrent();
                    }
                    selProv.AutoLogin();
                    return (Raw() as IComponent).AsTask();
                }
                else
                {
                    // Else, show form and a back button
                    return WrapWithHeader(TextBlock(selProv.Title ?? t("Sign in to your account")).Bold().Large().NoWrap().TextCenter(),
                            selProv.RenderForm().WS(), //out credentials entry, etc.
                            If(loginProviders.Count > 1, Button(t("Back")).Class("signin-btn").H(48).WS().SemiBold().Medium().OnClick(() => selectedProvider.Value = null).PT(16), Raw()),
                            errorContainer).S().AsTask();
                }
            }).S();

            App.Show(card, t((FormattableString)$"Welcome to {App.Name}"));
            
            LoginView.WithNoAppContentPadding(card);
            CommandManager.UpdateInfoBox(InfoBoxMode.None);

            // Returns a factory rather than a button, so each render creates fresh buttons. Labels
            // start faded. A 1 ms timeout, restarted by every new label, fires after the last one
            // and sets every label's min-width to the widest, at least 100 px. Widths of 80, 140
            // and 120 give 140 px for all; widths of 60 and 90 give 100 px.
            Func<Button> About(string name, string img, bool primary = true)
            {
                return () =>
                {
                    var hasImage = !string.IsNullOrEmpty(img);

                    var theWords = TextBlock(name).Medium().SemiBold().PL(hasImage ? 12 : 0).Fade();

                    renderedTexts.Add(theWords);

                    window.clearTimeout(timeoutShowTexts);
                    timeoutShowTexts = window.setTimeout(__ =>
                    {
                        //detect widest shown text, set all min-width to that then show all
                        var widest = 100d;
                        foreach (var tb in renderedTexts)
                        {
                            double width = tb.Render().getBoundingClientRect().As<DOMRect>().width;
                            if (width > widest) widest = width;
                        }

                        foreach (var tb in renderedTexts)
                        {
                            tb.Render().style.minWidth = widest.ToString() + "px";
                            tb.Show();
                        }
                    }, 1);

                    var btn = Button("").Medium().SemiBold().Class("signin-btn").WS().MB(16).ReplaceContent(HStack().AlignItemsCenter().Children(
                            If(hasImage, Image(img).H(24).W(24).Contain()),
                            theWords
                            ));
                    if (primary)
                    {
                        btn.Primary();
                    }

                    return btn;
                };
            }
        }

        /// <summary>
        /// Adds the body class while the component is shown, and removes it when the component is
        /// removed after mounting.
        /// </summary>
        private static void WithNoAppContentPadding(IComponent component)
        {
            document.body.classList.add("no-app-content-padding");
            component.WhenMounted(() =>
            {
                component.WhenRemoved(() =>
                {
                    document.body.classList.remove("no-app-content-padding");
                });
            });
        }

        private static IComponent WrapWithHeader(IComponent title, params IComponent[] content)
        {
            return BackgroundArea(VStack().MaxWidth(960).S().Padding("16px 32px").AlignItemsCenter().Children(
                HStack().WS().H(100).AlignItemsCenter().JustifyContent(ItemJustify.Center).Children(
                    TextBlock(App.Name == "Brightwave" ? "brightwave" : App.Name).Primary().Bold().XXLarge(),
                    Image(App.LogoURL).W(64).H(64).Contain()
                ),
                Empty().Grow(),
                VStack().MaxWidth(600).MinWidth(400).MaxHeight(80.vh()).W(50.vw()).Children(                    
                    UI.Class(Card(
                        VStack().S().P(16).ScrollY().JustifyItems(ItemJustify.Start)
                            .Children(title.PB(64).WS(), content)
                        ).NoAnimation(), "login-card")
                ),                
                Empty().Grow(),
                If(App.Settings.SignIn.PrivacyPolicy != null, App.Settings.SignIn.PrivacyPolicy,
                    () => TextBlock($"&copy; {DateTime.Now.Year} Brightwave Software, <a href='{FrontEnd.DocsLinks.TermsOfService}'>Terms</a>, <a href='{FrontEnd.DocsLinks.PrivacyPolicy}'>Privacy</a>", true).TextCenter().WS().Secondary()
                ))
            ).S();
        }

        /// <summary>
        /// Email-or-username and password form. Both fields must be non-empty before signIn
        /// proceeds.
        /// </summary>
        private static IComponent CreateSignInForm(TextBlock error, Func<Task> continueAsyncAction)
        {
            var validator = Validator();

            var userName = TextBox("").WS().UnlockHeight().H(48).MB(16).Medium().TextCenter().Class("signin-email").SetPlaceholder(t("Your email or username")).Validation(Validation.NotEmpty, validator).Focus();
            var password = TextBox("").WS().UnlockHeight().H(48).MB(16).Medium().TextCenter().Class("signin-password").SetPlaceholder(t("Your password")).Validation(Validation.NotEmpty, validator).Password();

            Button loginButton = Button(t("Sign In")).Primary().WS().Class("signin-btn").H(48).Medium().SemiBold().SetIcon(UIcons.ArrowAlt, UIconsWeight.Regular);
            Button btnForgotPassword = Button(t("I forgot my password")).WS().Class("signin-btn").H(48).Medium().SemiBold().SetIcon("fal fa-reset");

            // Shared by the button and by Enter in either box. It returns silently while a field
            // is empty. The login itself runs without being awaited and reports into error.
            void signIn()
            {
                if (!validator.IsValid) return;
                error.Text = "";
                DoLoginAsync(userName.Text, password.Text, error, continueAsyncAction).FireAndForget();
            }

            void showForgotPassword()
            {
                // Whatever was typed as the username prefills the reset modal.
                ShowForgotPasswordModal(userName.Text);
            }


            loginButton.OnClick(signIn);
            btnForgotPassword.OnClick(showForgotPassword);

            userName.OnKeyDown((textbox, e) =>
            {
                if (e.key == "Enter")
                {
                    UI.StopEvent(e);
                    signIn();
                }
            });
            password.OnKeyDown((textbox, e) =>
            {
                if (e.key == "Enter")
                {
                    UI.StopEvent(e);
                    signIn();
                }
            });

            return VStack().Children(
                TextBlock(t("Email or Username")).TextLeft().PB(8),
                userName,
                TextBlock(t("Password")).TextLeft().PB(8),
                password,
                loginButton,
                btnForgotPassword);
        }

        /// <summary>
        /// Sign-up form that asks the server to create a request and mail an invitation link. The
        /// user is not signed in here.
        /// </summary>
        private static IComponent CreateSignUpForm(TextBlock error, Func<Task> continueAsyncAction)
        {
            var validator = Validator();

            var email = TextBox("").WS().UnlockHeight().H(48).MB(16).Medium().TextCenter().Class("signin-email").SetPlaceholder(t("Your email")).Validation(Validation.NotEmpty, validator).Focus();
            var firstName = TextBox("").WS().UnlockHeight().H(48).MB(16).Medium().TextCenter().Class("signin-firstname").SetPlaceholder(t("Your first name")).Validation(Validation.NotEmpty, validator);
            var lastName = TextBox("").WS().UnlockHeight().H(48).MB(16).Medium().TextCenter().Class("signin-lastname").SetPlaceholder(t("Your last name")).Validation(Validation.NotEmpty, validator);

            var signUpButton = Button(t("Sign Up")).Primary().WS().H(48).Medium().SemiBold().Class("signin-btn").OnClickSpinWhile(async () =>
            {
                //Sign up (send request -> send invitation request to that email)
                if (!validator.IsValid) return;
                error.Text = "";
                // The reply to the create call is passed to the invite call. The success toast
                // shows once both calls return without throwing.
                var name = await API.OOBE.CreateSignUpRequest(firstName.Text.Trim(), lastName.Text.Trim(), email.Text.Trim());
                var result = await API.OOBE.SendInviteRequest(name);
                UI.Toast().Success(t("Invite sent, check your inbox for a magic link!"));
            }).SetIcon(UIcons.ArrowAlt, UIconsWeight.Regular);

            // Enter in any of the three boxes acts as a click, so the validity check and spinner
            // still apply.
            email.OnKeyDown((textbox, e) =>
            {
                if (e.key == "Enter")
                {
                    UI.StopEvent(e);
                    signUpButton.RaiseOnClick(new MouseEvent(null));
                }
            });
            firstName.OnKeyDown((textbox, e) =>
            {
                if (e.key == "Enter")
                {
                    UI.StopEvent(e);
                    signUpButton.RaiseOnClick(new MouseEvent(null));
                }
            });
            lastName.OnKeyDown((textbox, e) =>
            {
                if (e.key == "Enter")
                {
                    UI.StopEvent(e);
                    signUpButton.RaiseOnClick(new MouseEvent(null));
                }
            });

            return VStack().Children(
                TextBlock(t("Email")).TextLeft().PB(8),
                email,
                TextBlock(t("First Name")).TextLeft().PB(8),
                firstName,
                TextBlock(t("Last Name")).TextLeft().PB(8),
                lastName,
                signUpButton.AlignCenter());
        }

        /// <summary>
        /// Prompts for an email or username, prefilled from the sign-in form, and asks the server
        /// to send a reset link.
        /// </summary>
        private static void ShowForgotPasswordModal(string userNameSoFar)
        {
            var modal = Modal("Reset password");

            var validator = Validator();

            var email = TextBox(userNameSoFar).WS().UnlockHeight().H(48).MB(32).Medium().TextCenter().Class("signin-email").SetPlaceholder(t("Your email")).Validation(Validation.NotEmpty, validator).Focus();

            Button btnPasswordReset = Button(t("Send me a password reset")).Primary().WS().H(48).Medium().SemiBold().Class("signin-btn").OnClickSpinWhile(async () =>
            {
                // The same toast appears whatever the account lookup finds, as long as the request
                // does not throw.
                await API.Login.RequestPasswordReset(email.Text);
                modal.Hide();
                UI.Toast().Success(t("If you have an account in this application, you'll receive an email reset link. Check your inbox (and spam folder)."));
            }).SetIcon(UIcons.ArrowAlt, UIconsWeight.Regular);

            modal.Content(VStack().WS().P(16).Children(
                    TextBlock("Enter your email or username and we'll send you a reset link by email.").PB(16),
                    TextBlock(t("Email")).TextLeft().PB(8),
                    email,
                    btnPasswordReset
                    ));
            modal.Show();            
        }

        /// <summary>
        /// Signs in with a username and password, stores the token through AcceptTokenAsync and
        /// runs continueAsyncAction. Each known failure writes its own message into error, when an
        /// error block is given, and then calls onError. LoginIfNecessary uses onError to fall back
        /// to the card after a failed guest login.
        /// </summary>
        internal static async Task DoLoginAsync(string username, string password, TextBlock error, Func<Task> continueAsyncAction, Action onError = null)
        {
            var user = new API.Login.LoginData()
            {
                Username = username,
                Password = password
            };

            // Any earlier session is dropped before the request, so a failed attempt leaves nobody
            // signed in.
            CurrentUser.Clear();
            Token = null;

            try
            {
                var token = await API.Login.DoLogin(user);

                if (await AcceptTokenAsync(token, error))
                {
                    // Leaves a login or sign-in route for '#/home', so the continuation starts
                    // from the home route.
                    if (window.location.href.Contains("#/login") || window.location.href.Contains("#/sign-in"))
                    {
                        Router.Replace("#/home");
                        Router.ForceMatchCurrent();
                    }
                    // Allows ShowLoginAsync to show the card again later. No other code clears
                    // this flag.
                    _userIsAtLoginView = false;
                    StillInitialPassword = string.Equals(password, InitialPassword, StringComparison.InvariantCultureIgnoreCase);
                    // An exception thrown by the continuation falls into the last catch below and
                    // shows the communication message.
                    await continueAsyncAction();
                }
            }
            catch (UnauthorizedAccessException)
            {
                if (error != null) error.Text = t("Invalid user name and / or password");
                onError?.Invoke();
            }
            catch (REQ.ForbiddenAccessException)
            {
                if (error != null) error.Text = t("This account has been disabled");
                onError?.Invoke();
            }
            catch (REQ.TooManyRequestsReceivedException)
            {
                if (error != null) error.Text = t("Too many failed attempts have been made in too short of a period, please wait a few seconds before trying again");
                onError?.Invoke();
            }
            catch (Exception e)
            {
                if (error != null) error.Text = t("There was a problem communicating with our servers. Try again later.");
                console.log(e);
                onError?.Invoke();
            }
        }

        /// <summary>
        /// Installs a token from any login path. An empty token returns false with no message. On
        /// success the renewal loop starts and one renewal runs at once. On failure the message
        /// goes into error, or replaces the page when no error block is given.
        /// </summary>
        internal static async Task<bool> AcceptTokenAsync(string token, TextBlock error = null)
        {
            if (!string.IsNullOrEmpty(token))
            {
                if (await StoreTokenAsync(token))
                {
                    EnableRenewTask();
                    // This immediate renewal also runs the front-end update check inside
                    // RenewToken.
                    RenewToken();

                    Sidebar.Rebuild();

                    return true;
                }
                else
                {
                    console.log("LoginView: Failed to accept token");

                    //Something went wrong - show the error message
                    var errorMessage = t("Failed to login, please try again");
                    if (error != null)
                        error.Text = errorMessage;
                    else
                        ShowDefault(Raw(Div(_(errorMessage))));
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
