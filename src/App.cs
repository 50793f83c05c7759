/*
 * Starts the web and desktop front end and wires it to the server. Initialize reads optional
 * page-level script globals for the server URL, app name, desktop mode, licence and sign-in
 * options. It then lets the caller adjust the settings, installs request hooks for sign-in and
 * server checks, and builds the page shell through PreInitializateApp. The token check on the URL
 * then continues into PostLoginInitializeAsync, which loads user data, settings, views, spaces and
 * schemas, defines routes, runs the caller's onload and starts the router and websocket. Name and
 * ServerURL depend on the shared _alreadyInitialized flag, so they should be set before
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using H5;
using static H5.Core.dom;
using static H5.Script;
using static TNT.T;
using UI = Tesserae.UI;
using Mosaik.Schema;
using Mosaik.Helpers;
using Mosaik.FrontEnd.Components;
using TimeSpan = System.TimeSpan;

using static Mosaik.API.Json;
using Mosaik.API;
using static Mosaik.FrontEnd.Desktop.ElectronBridge;
using Mosaik.Components;
using Mosaik.Views;
using Mosaik.FrontEnd.Desktop;

namespace Mosaik
{
    /// <summary>
    /// The main App object you should use as the starting point for your app. In its simplest form, merely putting this in your class constructor will
    /// bootstrap it all. If you want to customize your app in any respect though, read on.
    /// </summary>
    /// <code type="cs" title="Basic Usage" help="See the documentation for Initialize for details.">
    /// App.Initialize(settings => { }, () => {
    ///     yourMainUI.Attach(); // depending on your app design, fetch account specifics here first if desired
    /// });
    /// </code>
    public static partial class App
    {
        public const string LocalFolderSource = "Computer";

        private static DefaultSettings settings;
        /// <summary>
        /// Null until Initialize assigns it from DefaultSettings.Get(Name); the caller's settings
        /// callback then receives this same object to modify.
        /// </summary>
        public static DefaultSettings Settings
        {
            get => settings;
            private set => settings = value;
        }

        private static FrontEndSettings frontEndSettings;
        /// <summary>
        /// Its setter is private, so only App code assigns it; PostLoginInitializeAsync reads
        /// HasSchemas from it after RefreshUISettings has run.
        /// </summary>
        public static FrontEndSettings InterfaceSettings
        {
            get => frontEndSettings;
            private set => frontEndSettings = value;
        }

        private static bool isDesktopApp;
        /// <summary>
        /// Set in Initialize from whether the MSKAPP global is defined and truthy, and mirrored
        /// into Desktop.IsDesktop.
        /// </summary>
        public static bool IsDesktopApp
        {
            get => isDesktopApp;
            private set => isDesktopApp = value;
        }

        /// <summary>
        /// Null until PostLoginInitializeAsync creates it, with a 5-minute interval for admins and
        /// 15 minutes for everyone else.
        /// </summary>
        public static NotificationChecker NotificationChecker;
        /// <summary>
        /// Vertical stack built in PreInitializateApp around _page; null before that runs.
        /// </summary>
        internal static Stack AppContentStack;
        private static SingleSemaphoreSlim _onlyOneChecking;

        private static string _name;

        /// <summary>
        /// This should be set during Script# app startup before the call to Initialize. It changes all the necessary cookie names and things to ensure your app
        /// does not interfere with normal Curiosity or other apps that are built on this codebase.
        /// </summary>
        /// <code type="cs" title="Example" help="Appname must be set before Initialize is ever called, or you will run into all sorts of birefringence.">
        /// App.Name = "MyCuriosityApp";
        /// </code>
        public static string Name
        {
            get => _name;
            // Once initialization has finished, the stored "token" is cleared under the old name
            // and written again under the new storage name, so a signed-in session survives the
            // rename; before that, only the names change.
            set
            {
                if (_alreadyInitialized) {
                    LocalStorage.Clear("token");
                }
                _name = value;
                // Pushes the new name to subscribers such as the text block built in CreateBrand.
                NameObservable.Value = _name;

                SessionStorage.AppName = Name;
                LocalStorage.AppName = Name;
                if (_alreadyInitialized && !string.IsNullOrEmpty(CurrentUser.AuthToken)) {
                    LocalStorage.Set("token", CurrentUser.AuthToken);
                }
            }
        }

        /// <summary>
        /// Carrying the front-end hash in the query lets a new front-end build produce a new logo
        /// URL.
        /// </summary>
        public static string LogoURL => REQ.New("graph", "logo").WithParameter("hash", FrontEndHash).GetURL();
        internal static string FrontEndHash
        {
            get
            {
                string hash = null;
                // Uses the MSKWWWHash global only when it is defined and truthy; a missing or
                // blank value yields "none".
                if (!Script.Write<bool>("((typeof MSKWWWHash === 'undefined') || !MSKWWWHash)")) hash = Script.Write<string>("MSKWWWHash");
                if (string.IsNullOrWhiteSpace(hash)) hash = "none";
                return hash;
            }
        }

        /// <summary>
        /// True while the location hash starts with "#/empty"; this suppresses websocket reconnects
        /// and analytics, and when the window regains focus it sends the router to "#/home".
        /// </summary>
        internal static bool IsHidden => Script.Write<bool>("window.location.hash.startsWith('#/empty')");

        internal static SettableObservable<string> NameObservable { get; } = new SettableObservable<string>();

        /// <summary>
        /// A version counter for the logo: a change refreshes the favicon (subscribed at the end of
        /// Initialize) and reloads every brand logo made by CreateBrand.
        /// </summary>
        public static SettableObservable<int> LogoObservable { get; } = new SettableObservable<int>();
        /// <summary>
        /// Passed to the theme in Initialize as the light and dark primary colours.
        /// </summary>
        public static Tesserae.Color PrimaryColor => Color.FromString("#0006d2");
        public static Tesserae.Color PrimaryColorDarkMode => Color.FromString("#0062FF");

        /// <summary>
        /// The Server URL defaults to location.href. When running Script# it appends location.href with #/api, which
        /// is where the Curiosity API is housed. It should be set before the call to App.Initialize and after App.Name is set.
        /// </summary>
        public static string ServerURL
        {
            get => Helpers.REQ.ServerURL;
            // Accepted only until _alreadyInitialized is set after PreInitializateApp; any later
            // assignment throws.
            set =>
                Helpers.REQ.ServerURL =
                    !_alreadyInitialized ? value
                                         : throw new Exception("Setting the App Name can only be done before the call to App.Initialize");
        }

        /// <summary>
        /// This should be called as early as possible in your app. Ideally it should be in your constructor after setting the app name. This way all the proper
        /// structure is in play before any rendering occurs. At its most simple implementation (where you pass in no parameters), it will immediately load the
        /// splash screen view to show a progress bar while it takes care of all the necessary app setup, ending with a call to onload where your part of the app gets to fire.
        /// </summary>
        /// <param name="settings">Settings is passed an DefaultSettings object which you can cutomize before the settings are parsed by loading the interface. Some of these
        /// settings require an admin. The best default is to call this server and try to fetch an object by schema and handle the admin exception that gets thrown in his case</param>
        /// <param name="onload">Called once the user is signed in and the app has been initialized, so the rest of your app interface can be loaded</param>
        public static async Task Initialize(Action<DefaultSettings> settings, Action onload)
        {
            // The toast position, label lookup and command manager are set up before anything that
            // could render or raise a toast.
            Tesserae.Toast.DefaultPosition = Toast.Position.TopCenter;
            Helpers.Labels.DisplayNameGetter = NodeRenderer.GetDisplayName;
            CommandManager.Initialize();

            if (string.IsNullOrEmpty(ServerURL))
            {
                if (!Script.Write<bool>("((typeof MSKURL === 'undefined') || !MSKURL)"))
                {
                    string overrideURL = Script.Write<string>("MSKURL");
                    if (!string.IsNullOrWhiteSpace(overrideURL)) {
                        ServerURL = overrideURL;
                    }
                }
                else {
                    ServerURL = window.location.href.Split(new char[] { '#' }, 2, StringSplitOptions.RemoveEmptyEntries).First().TrimEnd('/') + "/api";
                }
            }
            // Falls back to the MSKNAME global, or else "Curiosity". Because _alreadyInitialized
            // is still false here, the Name setter does not move any stored token.
            if (string.IsNullOrEmpty(Name))
            {
                if(!Script.Write<bool>("((typeof MSKNAME === 'undefined') || !MSKNAME)")) {
                    string overrideName = Script.Write<string>("MSKNAME");
                    if(!string.IsNullOrWhiteSpace(overrideName)) {
                        Name = overrideName;
                    }
                }
                else {
                    Name = "Curiosity";
                }
            }

            //Electron Usage
            if (Script.Write<bool>("((typeof MSKAPP === 'undefined') || !MSKAPP)"))
            {
                IsDesktopApp = false;
                Desktop.IsDesktop = false;
            }
            else
            {
                IsDesktopApp = true;
                Desktop.IsDesktop = true;
                REQ.DisableAllProgressBars = true;
            }
            UI.Theme.SetPrimary(PrimaryColor, PrimaryColorDarkMode);

            // The licence holder comes from a non-blank MSKLICENSEDTO global, and falls back to
            // "UNLICENSED" when none is found.
            if (!Script.Write<bool>("((typeof MSKLICENSEDTO === 'undefined') || !MSKLICENSEDTO)"))
            {
                string licensedTo = Script.Write<string>("MSKLICENSEDTO");
                if (!string.IsNullOrWhiteSpace(licensedTo))
                {
                    LicensedTo = licensedTo;
                }
            }
            if (string.IsNullOrWhiteSpace(LicensedTo))
                LicensedTo = "UNLICENSED";
            // Title 
            SetPageTitle(null);

            // Storage prefixes must match the final name before the per-name default settings are
            // loaded.
            SessionStorage.AppName = Name;
            LocalStorage.AppName = Name;
            Settings = DefaultSettings.Get(Name);
            // The caller's callback runs before the globals below are applied. EnableGuestAccount
            // is always replaced: it becomes false unless MSKGUEST is truthy. AutoSignInGuest and
            // ShowSignUp change only when their globals are truthy.
            settings(Settings);

            if (!Script.Write<bool>("((typeof MSKGUEST === 'undefined') || !MSKGUEST)"))
            {
                Settings.SignIn.EnableGuestAccount = Script.Write<bool>("MSKGUEST");
            }
            else
                Settings.SignIn.EnableGuestAccount = false;
            if (!Script.Write<bool>("((typeof MSKGUESTAUTOLOGIN === 'undefined') || !MSKGUESTAUTOLOGIN)"))
            {
                Settings.SignIn.AutoSignInGuest = Script.Write<bool>("MSKGUESTAUTOLOGIN");
            }
            if (!Script.Write<bool>("((typeof MSKSIGNUP === 'undefined') || !MSKSIGNUP)"))
            {
                Settings.SignIn.ShowSignUp = Script.Write<bool>("MSKSIGNUP");
            }

            // When a request needs sign-in, the user signs in again and the page reloads.
            // Startup then runs again with the new token.
            REQ.TriggerLogin = () => LoginView.LoginIfNecessary(() => {
                console.log("Reload from App TriggerLogin");
                window.location.reload();
                return Tesserae.TaskExtensions.Completed;
            }, true).FireAndForget();
            // Any request that decides the server may not be ready starts a background readiness
            // check without waiting for it.
            REQ.TriggerCheckIfServerIsReady = () => CheckIfServerIsReadyAsync().FireAndForget();

            // Login options are registered before the shell is built and before the URL token
            // check runs.
            if (Settings.SignIn.OnSsoSignIn != null) {
                LoginView.EnableSSOLogin(Settings.SignIn.OnSsoSignIn);
            }
            if (Settings.SignIn.AutoSignInSSO) {
                LoginView.EnableAutoSSOLogin();

            }
            if (Settings.SignIn.EnableGuestAccount) {
                // The guest account signs in with the fixed credentials "guest" / "guest",
                // automatically when AutoSignInGuest is set.
                LoginView.EnableGuestAccount("guest", "guest", Settings.SignIn.AutoSignInGuest);
            }

            // Builds the page shell; only after it completes is _alreadyInitialized set, which
            // locks ServerURL and makes later Name changes move the token.
            await PreInitializateApp();

            _alreadyInitialized = true;

            //Desktop Sign-in
            if (ElectronBridge.IsRunningOnElectron() && IsDesktopApp)
            {
                // A token prefixed "D:" is a desktop token: "D:abc" is stored as "abc". Any other
                // token is accepted as the user's sign-in token, and a desktop token is then
                // requested.
                string token = await GetAuthToken();
                if (token.StartsWith("D:"))
                {
                    Desktop.SetDesktopToken(token.Substring(2));
                }
                else
                {
                    await LoginView.AcceptTokenAsync(token);
                    await Desktop.GetDesktopToken();
                }
            }

            // Every route is first passed through CheckForTokenOnUrl, so token markers are removed
            // from URLs before matching.
            Tesserae.Router.OnTransformRoutes(new Tesserae.Router.TransformRoute(CheckForTokenOnUrl));

            // The frame stays opaque during loading; it is cleared when the loading overlay
            // finishes fading and again at the start of PostLoginInitializeAsync.
            ElectronBridge.OpaqueFrameless(true);

            // PostLoginInitializeAsync runs as the continuation of the token check. Because this
            // is fire-and-forget, Initialize returns before sign-in and onload have completed.
            LoginView.CheckForTokenOnURLAsync(() => PostLoginInitializeAsync(onload)).FireAndForget();
            LogoObservable.ObserveFutureChanges(v => RefreshFavIcon(v));
        }

        /// <summary>
        /// Removes any existing query string, then appends the logo version and the current tick
        /// count, which makes every href unique. For example, "/favicon.ico?v=1&amp;h=…" becomes
        /// "/favicon.ico?v=2&amp;h=…" for version 2.
        /// </summary>
        private static void RefreshFavIcon(int v) {
            var link = document.querySelector<HTMLLinkElement>("link[rel~='icon']");
            if (link.href.Contains('?')) {
                link.href = link.href.Split(new char[] { '?' }).First();
            }
            link.href = $"{link.href}?v={v}&h={DateTimeOffset.UtcNow.Ticks}";
        }

        private static void SetBodyTransparency(bool enable) {
        }

        /// <summary>
        /// When a token marker is present, a token check for this URL starts with an empty
        /// continuation, and the route is cut at "/withtoken/": "#/space/x/withtoken/abc" becomes
        /// "#/space/x". This depends on the URL containing that marker whenever HasTokenMarker is
        /// true.
        /// </summary>
        internal static string CheckForTokenOnUrl(string url)
        {
            if (LoginView.HasTokenMarker()) {
                LoginView.CheckForTokenOnURLAsync(async () => {}, url).FireAndForget();
                int markerIndex = url.IndexOf("/withtoken/");
                string transformed = url.Substring(0, markerIndex);
                return transformed;
            }
            else return url;
        }

        /// <summary>
        /// Builds a logo-plus-name button that tracks later NameObservable and LogoObservable
        /// changes. A size of zero or less leaves that dimension to the image. The name "Curiosity"
        /// is shown as "curiosity".
        /// </summary>
        public static IComponent CreateBrand(
            int logoHeight,
            int logoWidth,
            int fontSize,
            bool linkHome,
            int marginLeft = 8,
            Action<IComponent> onClick = null,
            Action<TextBlock> customizeText = null,
            Action<HTMLImageElement> customizeLogo = null,
            Action<Button> customizeButton = null
        )
        {
            string src = REQ.New("graph", "logo").WithParameter("hash", FrontEndHash).GetURL();

            var logoImg = UI.Image(UI._(src: src));
            logoImg.style.objectFit = "contain";
            logoImg.style.marginLeft = logoImg.style.marginRight = "auto";
            var logoDiv = UI.Raw(UI.DIV(logoImg));
            // Each positive dimension fixes the container size and stretches the image to fill it,
            // while object-fit keeps its aspect ratio.
            if (logoHeight > 0) {
                logoImg.style.height = "100%";
                logoDiv.Height(logoHeight.px());
            }
            if (logoWidth > 0) {
                logoImg.style.width = "100%";
                logoDiv.Width(logoWidth.px());
            }
            logoDiv.Id("curiosity-app-brand-logo");
            var name = UI.TextBlock(Name).Primary().SemiBold().MR(8).NoWrap().ML(marginLeft.px()).Id("curiosity-app-brand-name");
            var content = UI.HStack().AlignItemsCenter().HS().NoWrap().Children(logoDiv, name);
            // Reacts only to future changes; the current name is handled by the check further
            // down.
            NameObservable.ObserveFutureChanges((string v) => {
                if (v == "Curiosity") {
                    name.Text = "curiosity";
                }
                else {
                    name.Text = v;
                }
                });

            // The version is appended directly to the hash, so hash "none" with version 3 sends
            // "none3".
            LogoObservable.ObserveFutureChanges(v => logoImg.src = Helpers.REQ.New("graph", "logo").WithParameter("hash", FrontEndHash + v.ToString()).GetURL());

            if (Name == "Curiosity") {
                name.Text = "curiosity";
            }
            name.Render().style.fontSize = fontSize.px().ToString();
            var brandButton = UI.Button("").Id("curiosity-app-brand").NoMargin().NoPadding().ReplaceContent(content);
            // Customizers run after all defaults have been applied, so they can override styles,
            // text and ids.
            if (customizeText != null) customizeText(name);
            if (customizeLogo != null) customizeLogo(logoImg);
            if (customizeButton != null) customizeButton(brandButton);
            // With linkHome, the button is wrapped in a link to "#/" with a tooltip, and onClick
            // receives the link; otherwise onClick receives the button itself.
            return linkHome ? UI.Link("#/", brandButton.Tooltip(t("Go home"))).Var(out var lnk).OnClick(() => onClick?.Invoke(lnk)) :
                brandButton.OnClick(() => {
                    onClick?.Invoke(brandButton);
                });
        }
        /// <summary>
        /// Builds a 7rem-high container holding a rendered Logo component.
        /// </summary>
        private static HTMLDivElement CreateCuriosityLogo() {
            var logo = UI.Div(UI._("curiosity-logo align-baseline d-flex justify-content-center p-2 pr-3 ", "curiosity-logo-login",
                styles: s => s.height = "7rem")
            );
            logo.appendChild(new Logo(100, false, false).Render());
            return logo;
        }

        /// <summary>
        /// Created in PreInitializateApp, wrapping the content holder so it can be placed in
        /// AppContentStack.
        /// </summary>
        private static Raw _page;
        private static HTMLElement _pageContentHolder;
        /// <summary>
        /// Grabs the sidebar and content region for editing.
        /// </summary>
        private static async Task PreInitializateApp()
        {
            // Registration comes first; the body, then the sidebar, then the content holder are
            // built before the websocket handlers, which refer to the sidebar.
            await RegisterIfAvailable();

            InitializeBody();
            var sidebar = Sidebar.Initialize();

            _pageContentHolder = UI.Div(UI._("app-content-holder"), CreatePageContent());
            _page = UI.Raw(_pageContentHolder);

            // Becomes false on the first files-progress message. When migration leaves the
            // Migrating state it becomes true for six seconds, then false again.
            var hideIsMigrating = new SettableObservable<bool>(true);

            // Live server subscriptions are set up only when the search box is not in app command
            // bar mode.
            if (!SearchBoxComponent.IsAppCommandBar) {
                // Starts as true so that the first non-Migrating progress message also triggers
                // the six-second flag.
                bool isMigrating = true;

                Websocket.SubscribeForever(SocketMsgType.RelayProgress, (json) => {
                    try {
                        SetBodyTransparency(false);
                    }
                    catch (Exception ex) {
                        console.log("SubscribeForever-relayig", ex);
                    }
                });

                // Copies file and extract counters into UISettings while migrating, and resets all
                // four to null once the state is anything else.
                Websocket.Subscribe(sidebar, SocketMsgType.FilesProgress, Scheduling.FileExtractionTask, (json) => {
                    try{
                        var current = Json.Parse<MigrationProgress>(json);
                        if (hideIsMigrating.Value) {
                            hideIsMigrating.Value = false;
                        }

                        sidebar.ConnectedNode.RefreshAllLinks();
                        UISettings.GlobalFileMigrateCurrent = current.Files.Current;
                        UISettings.GlobalFileMigrateOf = current.Files.Total;
                        UISettings.GlobalExtractCurrent = current.Extracts.Current;
                        UISettings.GlobalExtractOf = current.Extracts.Total;

                        if (current.State != MigrationState.Migrating)
                        {
                            if (isMigrating)
                            {
                                isMigrating = false;
                                hideIsMigrating.Value = true;
                                window.setTimeout(_ => {
                                    hideIsMigrating.Value = false;
                                }, 6000);
                            }
                            UISettings.GlobalFileMigrateCurrent = null;
                            UISettings.GlobalFileMigrateOf = null;
                            UISettings.GlobalExtractCurrent = null;
                            UISettings.GlobalExtractOf = null;
                        }
                        else
                            isMigrating = true;
                    }
                    catch (Exception e) {
                        console.log(e);
                    }
                });

                // Only node updates are acted on, by registering the node's type with the
                // analytics schema.
                Websocket.Subscribe(sidebar, SocketMsgType.EntityUpdate, (json) =>
                {
                    var up = Json.Parse<UpdateMessage>(json);
                    switch (up.EType)
                    {
                        case UpdateMessage.EntityType.Node: AnalyticsSchema.RegisterForMe(up.Type); break;
                    }
                });

                // A positive count refreshes the sidebar links at once; zero or less waits 500 ms
                // first.
                Websocket.Subscribe(sidebar, SocketMsgType.NotificationCountUpdate, (json) =>
                {
                    try{
                        var count = Json.Parse<int>(json);
                        if (count > 0) {
                            sidebar.ConnectedNode.RefreshAllLinks();
                        }
                        else {
                            window.setTimeout(_ => sidebar.ConnectedNode.RefreshAllLinks(), 500);
                        }
                    }
                    catch(Exception e) {
                        console.log(e);
                    }
                });

                Websocket.Subscribe(sidebar, SocketMsgType.ServerWide, (json) =>
                {
                    try {
                        SettingsManager.NotifyExtraUIUpdate();
                    }
                    catch (Exception e) {
                        console.log(e);
                    }
                });

                // Holds at most one open modal per progress message kind, keyed by that message.
                var progressModals = new Dictionary<ProgressMessages, (ProgressModal modal, TextBlock text)>();
                Websocket.Subscribe(sidebar, SocketMsgType.Progress, json =>
                {
                    var progress = Json.Parse<Progress>(json);

                    (ProgressModal modal, TextBlock text) createModal()
                    {
                        var created = (UI.ProgressModal(), UI.TextBlock(progress.Message.Description()).Class("text-center"));
                        progressModals[progress.Message] = created;
                        return created;
                    }
                    bool isOpen = progressModals.TryGetValue(progress.Message, out var v);
                    // The first message for a kind creates and stores a modal; later messages
                    // reuse it.
                    var (modal, progressText) = isOpen ? v : createModal();

                    // For example, Current 25 of Total 200 gives 12%. When Current reaches Total
                    // (including 0 of 0), the entry is removed. A kind whose first message is
                    // already complete creates a modal, removes it and never shows it.
                    if (progress.Current < progress.Total) { // still going
                        int percent = (int)(((double)progress.Current / (double)progress.Total) * 100);

                        progressText.Text = $"{progress.Message.Description()} ~ ({progress.Current} / {progress.Total} | {percent}%)";
                        modal.Message(progressText).Progress((int)progress.Current, (int)progress.Total);
                        if (!isOpen) modal.Show();
                    }
                    else { // done
                        progressModals.Remove(progress.Message);
                        if (isOpen) modal.Hide();
                    }
                });
            }

            // After 10 seconds, outside Setapp, the insight status is checked; any code other than
            // "updated" (ignoring case) sends the scheduler-not-running toast.
            window.setTimeout(async _ => {
                if (!IsSetapp) {
                    var status = await REQ.New(Endpoint.InsightStatus).Get<GeneralKeyValue>();
                    if (status.Code.ToLower() != "updated") {
                        ToastPackets.SchedulerNotRunning().Send();
                    }
                }
            }, 10000);

            // This subscription is made in every mode, unlike the ones above.
            Websocket.Subscribe(sidebar, SocketMsgType.GlobalNotificationUpdate, sendData =>
            {
                SetStatusAndMaybeSend(new NotificationStatus()
                {
                    Status = Json.Parse<bool>(sendData)
                });
            });
            HideNavigation();

            // Layout: the sidebar, its drag area and the growing content stack sit side by side in
            // a horizontal stack.
            AppContentStack = UI.VStack().Class("app-content-stack").Children(_page.HS()).HS().W(1).Grow();

            var pageContent = UI.HStack().S().OverflowHidden().Children(
                sidebar.HS(),
                Sidebar.DragArea.HS(),
                AppContentStack
            );
            ElectronBridge.Body.appendChild(pageContent.Render());

            // Each loading overlay is raised first. After 500 ms it moves behind the content and
            // fades. After another 500 ms it is hidden and the opaque frame is turned off.
            var els = document.querySelectorAll(".loading-body");
            foreach (var el in els) {
                var hel = (HTMLElement)el;
                hel.style.zIndex = "999999";
                window.setTimeout(_ => {
                    hel.style.zIndex = "-8";
                    hel.style.opacity = "0";
                    window.setTimeout(__ => {
                        hel.style.display = "none";
                        ElectronBridge.OpaqueFrameless(false);
                    }, 500);
                }, 500);
            }

            // Under Electron this replaces the TriggerLogin set earlier in Initialize, and starts
            // the updates monitor unless running under Setapp.
            if (ElectronBridge.IsRunningOnElectron()) {
                REQ.TriggerLogin = () => SaveProgressSpinnerView.LoginAndContinue(null);
                if (!IsSetapp) FrontEnd.Components.UpdatesMonitor.Initialize();

            }
        }

        internal static bool IgnoreReloadOnCurrentPage { get; set; } = false;
        /// <summary>
        /// True when the flag is set or the URL is an invite, password-reset, login or sign-in
        /// page.
        /// </summary>
        private static bool ShouldIgnoreReloadOnCurrentPage()
        {
            if (IgnoreReloadOnCurrentPage) return true;
            if (window.location.href.Contains("/#/accept-invite/")) return true;
            if (window.location.href.Contains("/#/reset-password/")) return true;
            if (window.location.href.Contains("#/login")) return true;
            if (window.location.href.Contains("#/sign-in")) return true;
            return false;
        }

        /// <summary>
        /// All steps share one try block, so an exception logs to the console and skips every
        /// remaining step, including onload and starting the router.
        /// </summary>
        private static async Task PostLoginInitializeAsync(Action onload)
        {
            ElectronBridge.OpaqueFrameless(false);
            try
            {
                CheckForUpdatedFrontEnd();

                await UserStorage.InitializeAsync();
                Sidebar.LoadStoredWidth();
                SidebarNav.WithCollapseStatePersist(UserStorage.Get, UserStorage.Set);
                // UI settings load before InterfaceSettings.HasSchemas is read further down.
                await RefreshUISettings(true, false, false);
                // Renderers are registered before the spaces and favorites are drawn, which ask them for labels.
                AutoDiscoverViews();
                await SpacesView.LoadDataAsync();

                // Admins are checked every 5 minutes, other users every 15.
                NotificationChecker = new NotificationChecker(CurrentUser.IsAdmin ? TimeSpan.FromMinutes(5) : TimeSpan.FromMinutes(15));
                // Creates a renderer for each named node schema whose name does not start with "_"
                // and that lacks one; GetFor is called only for that side effect.
                if (InterfaceSettings.HasSchemas) {
                    var schemas = await SchemaManager.GetAllSchemasAsync(true);
                    foreach (var nodeType in schemas.Nodes.Select(nodeSchema => nodeSchema?.Name).Where(nodeType => nodeType != null && !nodeType.StartsWith("_"))) {
                        if (!NodeRenderer.Exists(nodeType)) {
                            var _ = NodeRenderer.GetFor(nodeType);
                        }
                    }
                }

                // onload runs after the default routes are defined and before Router.Initialize
                // starts routing.
                AutoDiscoverRoutesDefinedUsingInterface();
                DefaultRouting.Define();
                onload?.Invoke();

                Router.Initialize();

                // Under Electron, navigation is first passed to the bridge; on macOS,
                // full-disk-access events show a tutorial.
                if (ElectronBridge.IsRunningOnElectron()) {
                    Router.OnWíllNavigate(url=> {
                        return ElectronBridge.HandleBeforeNavigate(url);
                    });

                    if (ElectronBridge.OS == OS.MacOS) {
                        Websocket.SubscribeForever(SocketMsgType.FullDiskAccessEventMessage, json => {
                            ShowMacOSFullDiskAccessTutorial(json);
                        });
                    }

                }

                window.onfocus += _ => {
                    if (IsHidden) {
                        Router.Navigate("#/home");
                    }
                };
                // Closes the websocket when the page unloads.
                window.onbeforeunload = e => Websocket.Disconnect();

                // After each navigation the sidebar selection updates and onNavigated fires. If
                // the socket has closed, a reconnect and analytics activation are scheduled after
                // one second, unless the page is hidden.
                Router.OnNavigated((to, from) =>
                {
                    Sidebar.RefreshSelected();
                    onNavigated?.Invoke();
                    if (Websocket.IsClosed) {
                        window.setTimeout(_ =>
                        {
                            if (!IsHidden) {
                                Websocket.Connect(ServerURL, 1000);
                            }
                        }, 1000);

                        window.setTimeout(_ =>
                        {
                            if (!IsHidden) {
                                FrontEnd.Analytics.TryActivate();
                            }
                        }, 1000);
                    }
                });

                // Forces the current URL to be matched again now that all routes exist.
                Router.Refresh(Router.ForceMatchCurrent);
                // Only admins who are not read-only run the first-run check and the relay call.
                if (CurrentUser.IsAdmin && !CurrentUser.IsOnlyReadOnlyAdmin) {
                    await CheckOOBEAsync();
                    await API.Graph.Relay();
                }

                // The first websocket connection opens one second after setup, and not while the
                // page is hidden.
                window.setTimeout(_ =>
                {
                    if (!IsHidden) {
                        Websocket.Connect(ServerURL, 1000);
                    }
                }, 1000);

                Websocket.SubscribeForever(SocketMsgType.Log, logData =>
                {
                    console.log("BACK END LOG", logData.ParseJObject());
                });

                // A first name of "?" prompts the user to enter a name.
                if (CurrentUser.FirstName == "?") {
                    ShowRequestUserNameModal();
                }
            }
            catch (Exception ex) {
                console.log(ex);
            }
        }
        public delegate void NavigatedHandler();
        /// <summary>
        /// Raised after every router navigation, once the sidebar selection has been refreshed.
        /// </summary>
        internal static event NavigatedHandler onNavigated;
        /// <summary>
        /// Set during Initialize from MSKLICENSEDTO, or "UNLICENSED" otherwise.
        /// </summary>
        internal static string LicensedTo { get; private set; }
        private static Modal _lastFullDiskAccessModal;
    }

}
