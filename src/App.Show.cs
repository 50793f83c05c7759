/*
 * Shows pages and modals in the desktop and web front end and keeps the interface settings
 * current. Show, RenderDownloadingComponent and the ShowDefault variants share _previousContent
 * and _anyShown: each new page is appended to the content holder while the earlier one gets
 * "is-removing" and is detached 500 ms later. RefreshUISettings fetches settings from the server
 * and pushes them into analytics, theme, search defaults and the sidebar, with an optional
 * 15-second throttle. CheckIfServerIsReadyAsync polls the server every five seconds and shows a
 * waiting page until it answers true. The AutoDiscover methods use reflection over the loaded
 * assemblies to register route providers and node renderers.
 */
using Mosaik.API;
using Mosaik.Components;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Core;
using Mosaik.FrontEnd.Desktop;
using Mosaik.FrontEnd.Helpers;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TNT;

using H5;
using H5.Core;
using static H5.Core.dom;
using Tesserae;
namespace Mosaik
{
	public static partial class App
	{
		private static bool _alreadyInitialized = false;
		/// <summary>
		/// Node UIDs passed to IgnoreUpdateOnce. Because it is a set, adding a UID that is already
		/// present has no effect.
		/// </summary>
		private static readonly HashSet<UID.UID128> _ignoreUpdateOnce = new HashSet<UID.UID128>();
        static SettableObservable<string> CurrentRoomUid { get; } = new SettableObservable<string>();
        static SettableObservable<int> NewNotifications { get; } = new SettableObservable<int>(0);
		/// <summary>
		/// Starts at MinValue so the first throttled call to RefreshUISettings is never skipped,
		/// because the elapsed time is then far above 15 seconds.
		/// </summary>
		private static DateTime LastCheckedFrontEndSettings = DateTime.MinValue;
		public static readonly bool IsSetapp = false;
        /// <summary>
        /// Replaced by a new set on every settings refresh rather than edited in place, so code
        /// holding the earlier reference keeps the earlier contents.
        /// </summary>
        internal static HashSet<string> SaveViewsOf = new HashSet<string>();
        internal static HashSet<string> AuditedNodeTypes = new HashSet<string>();

        /// <summary>
        /// The modal cannot be light-dismissed, so the user can only close it by confirming.
        /// Confirm stays disabled until both boxes contain something other than whitespace.
        /// </summary>
        static void ShowRequestUserNameModal()
        {
            var md = SimpleModal.Modal(SimpleModal.Header(T.t("Set your name"))
                .SetTextSize(TextSize.Medium))
                .NoLightDismiss();

            var firstName = SimpleModal.BigTextBox(T.t("First Name..."));
            var lastName = SimpleModal.BigTextBox(T.t("Last Name..."));

            var validator = UI.Validator();
            // A validation callback returns null when the box is valid and a message when it is
            // not. The validator's combined result drives the button state below.
            firstName.Validation(tb => string.IsNullOrWhiteSpace(tb.Text) ? T.t("Enter a First Name") : null, validator);
            lastName.Validation(tb => string.IsNullOrWhiteSpace(tb.Text) ? T.t("Enter a Last Name") : null, validator);
            var confirmButton = UI.Button("").Primary().SetText("Confirm").SetIcon(UIcons.Send);
            firstName.OnKeyUp((_, k) => validator.Revalidate());
            lastName.OnKeyUp((_, k) => validator.Revalidate());
            validator.OnValidation(b => confirmButton.Disabled(!b));
            validator.Revalidate(); // Will ensure button is correctly disabled at first.

            confirmButton.OnClickSpinWhile(async () =>
            {
                // Both parts are trimmed and joined by one space, and the whole is trimmed again.
                // For "  Ada " and " Lovelace" the result is "Ada Lovelace", while the profile
                // also gets "Ada" and "Lovelace" separately.
                var userName = firstName.Text.Trim() + " " + lastName.Text.Trim();
                userName = userName.Trim();
                await API.User.UpdateProfile(new Schema.UserInfo { UserName = userName, FirstName = firstName.Text.Trim(), LastName = lastName.Text.Trim() });
                // Only the first name is kept in local storage under the "UserName" key. The full
                // name goes only to the server profile.
                LocalStorage.Saved.Json["UserName"] = firstName.Text.Trim();
                md.Hide();
				// Replace keeps the page that opened the modal out of the browser history.
				Tesserae.Router.Navigate("#/home", historyAction: HistoryAction.Replace);
            });


            md.Content(SimpleModal.ContentStack().Children(
                firstName.WS(),
                lastName.WS(),
                confirmButton.PT(16)
                ));
            md.Show();
            // Focus is applied 100 ms after Show, so it is set once the modal's boxes have been
            // rendered into the page.
            window.setTimeout(_ =>
            {
                firstName.Focus();
            }, 100);
        }



        /// <summary>
        /// Marks a node so that its next update can be skipped; the set is read elsewhere.
        /// </summary>
        public static void IgnoreUpdateOnce(UID.UID128 nodeUID)
        {
            _ignoreUpdateOnce.Add(nodeUID);
        }

        /// <summary>
        /// Only one tutorial modal is kept at a time. The json argument is inserted as text into
        /// the header and body. Hiding an earlier modal runs the OnHide handler it was given, so
        /// that modal's bridge call is sent before the new modal appears.
        /// </summary>
        static void ShowMacOSFullDiskAccessTutorial(string json)
        {
            if (_lastFullDiskAccessModal != null)
            {
                _lastFullDiskAccessModal.Hide();
                _lastFullDiskAccessModal = null;
            }
            var md = UI.Modal(null)
                .W(700)
                .H(740)
                .LightDismiss()
                ;

            // The value is interpolated before T.t is called, so the string passed for translation
            // already contains it.
            md.SetHeader(UI.TextBlock(T.t($"👋 Hi! We need you to do something for {json} to work"))
                .WS()
                .TextCenter()
                .SemiBold()
                .PT(16)
                .PB(16)
                );

            md.Content(UI.VStack()
                .S()
                .AlignItemsCenter()
                .Children(
                UI.Image("./assets/img/animated/macos-enable-full-disk-access.gif")
                .W(556)
                .H(480)
                .Contain(),
                UI.TextBlock(T.t($"The Curiosity app needs full disk access to connect {json}. No need to worry - this is an easy fix. Go to your <b>⚙ macOS Preferences</b>, open <b>Security & Privacy</b>, select <b>📁 Full Disk Access</b> on the list, click on the 🔒 button to allow changes, find <b>Curiosity.app</b> in the list and make sure the box next to it is checked."), treatAsHTML: true)
                    .W(85.percent())
                    .TextCenter()
                    .Wrap()
                    .PT(16)
                    .PB(16)
                    ,
                UI.Button("Open Preferences")
                    .Primary()
                    .OnClick(() => ElectronBridge.SIPCall(new HandOverPayload {Data = -1}))
                    .Class("btn-get-started")
                )
            );

            // The field is set after Show so that the next call can find and hide this modal.
            md.Show();
            _lastFullDiskAccessModal = md;
            // Sends a payload with Data 2 over the Electron bridge whenever this modal is hidden.
            // That includes light dismiss, the "Open Preferences" path and being replaced by a
            // later call.
            md.OnHide(() => {
                ElectronBridge.SIPCall(new HandOverPayload
                    {Data = 2}
                );
            });
        }

        async static Task CheckOOBEAsync()
        {
            // Setup is not complete: navigate to the setup route. The check on the current URL
            // stops a repeat navigation when the user is already there.
            var oobe = await API.OOBE.IsCompleted();
            //show initial setup
            if (!oobe && !window.location.href.Contains("#/admin/initial-setup"))
            {
                Tesserae.Router.Navigate("#/admin/initial-setup", false);
            }
        }
        /// <summary>uiSettings reloads the interface settings from the server; appSettings also rebuilds the sidebar's app entries from them.</summary>
        public static Task RefreshUISettings(bool uiSettings, bool appSettings) => uiSettings ? RefreshUISettings(rebuildSidebar: appSettings) : Task.CompletedTask;

        /// <summary>
        /// The names some callers give: refreshViews rebuilds the sidebar (rebuildSidebar) and overrideCache rebuilds it even
        /// when unchanged (forceRebuildSidebar). The settings are always fetched anew, so ignoreCache changes nothing.
        /// </summary>
        public static Task RefreshUISettings(bool? refreshViews, bool ignoreCache = false, bool overrideCache = false) => RefreshUISettings(refreshViews ?? true, false, overrideCache);

        /// <summary>forceRebuild is another name for forceRebuildSidebar.</summary>
        public static Task RefreshUISettings(bool? forceRebuild) => RefreshUISettings(forceRebuildSidebar: forceRebuild == true);

        /// <summary>
        /// Fetches the settings anew on every call unless the throttle below applies, then stores
        /// them and applies them to analytics, theme, search defaults, language and optionally the
        /// sidebar.
        /// </summary>
        public static async Task RefreshUISettings(bool rebuildSidebar = true, bool onlyIfTasksChanged = false, bool forceRebuildSidebar = false)
        {
            // Throttle that applies only when settings are already loaded and onlyIfTasksChanged
            // is set. For example, a call at t=0 fetches; a throttled call at t=10 s returns at
            // once; one at t=20 s fetches again.
            if (App.InterfaceSettings != null && onlyIfTasksChanged && DateTime.UtcNow.Subtract(LastCheckedFrontEndSettings).TotalSeconds < 15)
            {
                return;
            }
            // The timestamp is set before the request, so a fetch that fails still starts a new
            // 15-second window.
            LastCheckedFrontEndSettings = DateTime.UtcNow;


            var newSettings = await API.UI.GetSettings();
            // Transparency is applied before the unchanged check below, so it takes effect even
            // when the rest of the refresh is skipped.
            SetBodyTransparency(!newSettings.DisableTransparency);


            // Only the counts of email tasks, inboxes and calendar tasks are compared. Replacing
            // one email task with another keeps the counts equal, so the method returns and
            // InterfaceSettings keeps the older object.
            if (onlyIfTasksChanged && InterfaceSettings != null)
            {
                if (newSettings.EmailTasks.Count == InterfaceSettings.EmailTasks.Count
                    && newSettings.EmailInboxes.Count == InterfaceSettings.EmailInboxes.Count
                    && newSettings.CalendarTasks.Count == InterfaceSettings.CalendarTasks.Count
                    )
                {
                    return;
                }
            }

            // The stored object is the one adjusted below, so the HasChatAI override is also seen
            // through App.InterfaceSettings.
            App.InterfaceSettings = newSettings;

            if (newSettings.DisableAIIntegration)
            {
                newSettings.HasChatAI = false;
            }
            ChatAIView.HookSelectionHandler(document);
            PreferencesView.SetScaleFactor(newSettings.ScaleFactor);
            // Trial state is taken from the absence of the file content extraction feature.
            Analytics.IsTrial = !App.InterfaceSettings.Features.FileContentExtraction;
            Analytics.IsDesktopApp = App.IsDesktopApp;
            Analytics.LicensedTo = App.LicensedTo;
            ThemeDefinition.Activate(newSettings.ThemeName, newSettings.PreferredTheme);
            SearchRequest.DefaultIgnoreTypes = newSettings.FacetsSettings.DefaultIgnoreTypes;
            SearchRequest.FacetsTypesDefault = newSettings.FacetsSettings.DefaultRelatedFacets;
            SaveViewsOf = new System.Collections.Generic.HashSet<string>(
                    newSettings.FacetsSettings.SaveViewsOf);
            AuditedNodeTypes = new System.Collections.Generic.HashSet<string>(
                    newSettings.AuditedNodeTypes);

            var userLanguage = Languages.CodeToEnum(newSettings.UserLanguage);
            // The language is set only for languages other than en_US; a switch back to en_US is
            // not applied here.
            if (userLanguage != Language.en_US)
            {
                await TNT.Translation.SetLanguage(userLanguage);
            }
            // forceRebuildSidebar is passed through to the sidebar and only matters when
            // rebuildSidebar is true.
            if (rebuildSidebar)
            {
				App.Sidebar.Rebuild(forceRebuildSidebar);
            }
        }
        /// <summary>
        /// Reads the global MSKWWWHash and returns early when it is undefined, falsy or blank.
        /// Otherwise it asks the server in the background whether that hash is current. Any reply
        /// other than the exact text "Not changed" reloads the custom CSS and then the whole page.
        /// </summary>
        internal static void CheckForUpdatedFrontEnd()
        {
            if (Script.Write<bool>("((typeof MSKWWWHash === 'undefined') || !MSKWWWHash)")) return;
            var wwwHash = Script.Write<string>("MSKWWWHash");
            if (string.IsNullOrWhiteSpace(wwwHash)) return;
            Task.Run(async () =>
            {
                //Returns "Not changed" if it hasn't changed
                var result = await REQ.New(new[] { "re2", "hash" })
                    .WithParameter("hash", wwwHash)
                    .WithoutBearerToken()
                    .DoNotTriggerCheckServer()
                    .DoNotCache()
                    .GetAsync();

                if (result != "Not changed")
                {
                    Settings.ReloadCustomCSS(true);
                    window.location.reload();
                }
            }).FireAndForget();
        }

        public static void NavigateHome() => Tesserae.Router.Navigate("#/home");

        /// <summary>
        /// The semaphore, created on first use, makes concurrent callers wait so only one polling
        /// loop runs at a time. It is released in finally even when a request throws.
        /// </summary>
        internal static async Task CheckIfServerIsReadyAsync()
        {
            if (_onlyOneChecking == null) _onlyOneChecking = new SingleSemaphoreSlim();
            await _onlyOneChecking.WaitAsync();
            // Starts true so that a server that is ready on the first poll causes no reload. After
            // any poll that is not ready, the later ready answer reloads the page.
            var wasReady = true;
            try
            {
                while (true)
                {
                    var resp = "";
                    try
                    {
                        resp = await REQ.New("graph", "ready")
                                  .WithParameter("progress", "true")
                                  .DoNotTriggerCheckServer()
                                  .WithoutBearerToken()
                                  .WithoutProgressBar()
                                  .GetAsync();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // An unauthorized reply ends polling without a reload or a waiting page.
                        break;
                    }

                    var hasLoadingMessage = false;
                    // A reply that is not a boolean is shown as a loading message. For example,
                    // "true" ends the loop, "false" shows the generic waiting page and "↑Loading"
                    // shows the loading title with the message.
                    if (!bool.TryParse(resp, out bool isReady))
                    {
                        isReady = false;
                        hasLoadingMessage = true;
                    }

                    if (isReady)
                    {
                        if (!wasReady)
                        {
                            window.location.reload();
                        }
                        break;
                    }

                    wasReady = false;
                    ShowWaitingForServerMessage(hasLoadingMessage ? resp : "");

                    // Five seconds between polls. The loop has no upper bound and ends only on
                    // ready, unauthorized or an exception.
                    await Task.Delay(5000);
                }
            }
            finally
            {
                _onlyOneChecking.Release();
            }
        }
        /// <summary>
        /// An empty response gives just the "Workspace unavailable" title and the time of the
        /// check. A non-empty one also shows the text and a progress bar. A leading "↑" or "↓"
        /// picks the loading or stopping title and is stripped from the shown text.
        /// </summary>
        private static void ShowWaitingForServerMessage(string resp)
        {
            var isRealResponse = !string.IsNullOrEmpty(resp);
            var msgTitle = T.t("Workspace unavailable");
            if (isRealResponse)
            {
                if (resp.StartsWith("↑"))
                {
                    msgTitle = T.t("Workspace is loading, please wait...");
                    resp = resp.Substring(1);
                }
                else if (resp.StartsWith("↓"))
                {
                    msgTitle = T.t("Workspace is stopping, please wait...");
                    resp = resp.Substring(1);
                }
            }

            var bg = UI.BrandedAreaBackground(
            UI.VStack()
                  .NoWrap()
                  .AlignItemsCenter()
                  .WS()
                  .PL(10)
                  .PR(10)
                  .PB(20)
                  .Children(
                      UI.TextBlock(msgTitle)
                        .Large()
                        .Primary()
                        .TextCenter()
                      ),

            UI.VStack()
                  .WS()
                  .AlignItemsCenter()
                  .Children(
                      UI.If(isRealResponse, UI.TextBlock(resp)
                            .WS()
                            .TextCenter()
                            .SemiBold()
                            .Class("app-loading-info")),
                      UI.If(isRealResponse, UI.ProgressIndicator()
                            .W(30.percent())
                            .Indeterminated()),
                      UI.TextBlock(T.t($"Last checked at {DateTime.Now:HH:mm:ss}"))
                        .WS()
                        .TextCenter()
                        .SemiBold()
                        .PT(isRealResponse ? 32.px() : 0.px())
                      )
            );
            // The sidebar is hidden first; Show then replaces the current page as usual, so
            // repeated polls swap one waiting page for the next.
            App.HideNavigation();
            Show(bg, T.t("Workspace initializing"));

        }
        /// <summary>
        /// Each non-abstract type implementing ICanRegisterRoutes in every loaded assembly is built
        /// through its parameterless constructor, and its Register method is called. This happens
        /// once per type per call.
        /// </summary>
        private static void AutoDiscoverRoutesDefinedUsingInterface()
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var mytype in a.GetTypes()
                    .Where(mytype => mytype.GetInterfaces().Contains(typeof(ICanRegisterRoutes))
                    && !mytype.IsAbstract))
                {
                    var constructor = mytype.GetConstructor(new Type[] { });
                    var component = (ICanRegisterRoutes)constructor.Invoke(new object[] { });
                    component.Register();
                }
            }
        }
        internal static void AutoDiscoverViews()
        {
            // Runs only once per session; later calls return at once.
            if (_alreadyAutoDiscoverViews) return; _alreadyAutoDiscoverViews = true;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var inv in a.GetTypes().Where(mytype => mytype.GetInterfaces().Contains(typeof(Mosaik.Components.INodeRenderer)) && !mytype.IsAbstract))
                {
                    // Excluded by type name, so it is never registered through discovery.
                    if (inv.Name == "DefaultNodeRenderer") continue;
                    // A factory is registered rather than an instance, so every use of the
                    // renderer can build a new object. A failure for one type is logged and the
                    // scan goes on to the next.
                    try
                    {
                        var constructor = inv.GetConstructor(new Type[] { });
                        if (constructor == null)
                        {
                            try
                            {
                                // Builds a throwaway instance only to check that Activator can
                                // construct the type. On success, a factory that uses Activator is
                                // registered.
                                var temp = Activator.CreateInstance(inv);
                                RegisterNodeRenderer(() => (Mosaik.Components.INodeRenderer)Activator.CreateInstance(inv));
                            }
                            catch
                            {
                                console.log("Unable to use " + inv.FullName + " as an " + typeof(Mosaik.Components.INodeRenderer).Name + " as it does not have an accessible parameter-less constructor");
                            }
                            continue;
                        }
                        RegisterNodeRenderer(() => (Mosaik.Components.INodeRenderer)constructor.Invoke(new object[] { }));
                    }
                    catch (Exception ex)
                    {
                        console.log("Error registering component for type");
                        console.log(inv.FullName);
                        console.log(ex);
                    }
                }
            }
            // Renderers discovered after this scan go through the same registration path.
            Mosaik.NodeRenderer.OnAutoDiscoveredRenderer = RegisterNodeRenderer;
            // The current route is refreshed so that it renders again with the renderers now
            // registered.
            Tesserae.Router.Refresh();
        }
        private static void RegisterNodeRenderer(Func<Mosaik.Components.INodeRenderer> componentConstructor)
        {
            Mosaik.NodeRenderer.Register(componentConstructor);
        }
        /// <summary>
        /// Wraps the content in a padded secondary-background area holding a white, rounded,
        /// shadowed card filling it, then shows it like ShowDefault.
        /// </summary>
        public static void ShowDefaultAsCard(IComponent content, string title = null)
        {
            ShowDefault(
            UI.Raw(UI.Div(UI._("bg-secondary h-100 w-100", styles: s => s.padding = "16px"),
                UI.Div(UI._("bg-white z-depth-3 h-100 w-100 rounded"),
                content.Render()))).S(), title);
        }

        /// <summary>
        /// Null content is ignored. Otherwise the sidebar is rebuilt and shown before the page is
        /// swapped in.
        /// </summary>
        public static void ShowDefault(IComponent content, string title = null)
        {
            if (content == null) return;

            ShowNavigation();
            Show(content, title);
        }
        /// <summary>
        /// Does nothing once Show has completed for any content, so it only fills an empty app.
        /// </summary>
        public static void ShowDefaultIfEmpty(IComponent content, string title = null)
        {
            if (_anyShown) return;
            if (content == null) return;

            ShowNavigation();
            Show(content, title);
        }
        /// <summary>
        /// Turns off progress bars globally and appends to the bridge body. It neither clears
        /// earlier content nor updates _previousContent.
        /// </summary>
        public static void ShowTransparentFrameless(IComponent content)
        {
            if (content == null) return;
            REQ.DisableAllProgressBars = true;
            document.body.classList.remove("empty-app");

            ElectronBridge.PrepareAsTransparentWindowless();
            ElectronBridge.Body.appendChild(content.Render());
        }
        /// <summary>
        /// Like ShowTransparentFrameless but keeps the "empty-app" body class and sets the page
        /// title.
        /// </summary>
        public static void ShowFrameless(IComponent content, string title = null)
        {
            if (content == null) return;
            REQ.DisableAllProgressBars = true;
            ElectronBridge.Body.appendChild(content.Render());

            SetPageTitle(title);
        }
        /// <summary>
        /// The page currently in the content holder. Both Show and RenderDownloadingComponent fade
        /// it out when they replace it.
        /// </summary>
        private static HTMLElement _previousContent = null;

        private static bool _anyShown = false;

        private static bool IsContentShownOnce { get; set; } = false;

        private static bool _alreadyAutoDiscoverViews = false;
        /// <summary>
        /// "empty-app" is removed even when content is null. Transient UI is closed before
        /// rendering, the new element is appended and the old one is marked removing. The old one
        /// is detached after 500 ms only if it is still attached.
        /// </summary>
        public static void Show(IComponent content, string title = null)
        {
            document.body.classList.remove("empty-app");
            if (content == null) return;

            CleanupBeforeShow();

            var rendered = content.Render();
            rendered.classList.add("app-content");
            if (!ElectronBridge.IsRunningOnElectron())
            {
                rendered.classList.add("on-workspace");
            }
            _pageContentHolder.appendChild(rendered);

            if (_previousContent != null)
            {
                // The element is copied into a local so that a later swap, which changes
                // _previousContent, cannot change which element this timer removes.
                var pc = _previousContent;
                pc.classList.remove("is-shown");
                pc.classList.add("is-removing");
                window.setTimeout(_ =>
                {
                    if (pc.parentNode != null)
                        pc.parentNode.removeChild(pc);
                }, 500);
            }
            _previousContent = rendered;
            // is-shown is added on the next frame, after the element is in the DOM, so the show
            // transition actually plays; content replaced before then is not shown.
            window.requestAnimationFrame(_ =>
            {
                if (_previousContent == rendered) rendered.classList.add("is-shown");
            });

            SetPageTitle(title);

            // Set after a successful show; ShowDefaultIfEmpty relies on it.
            _anyShown = true;
        }

        /// <summary>
        /// Walks from the component's element up to the body. It returns true when the chain breaks
        /// before reaching the body (detached) or when any element on the way, including the
        /// component's own, carries "is-removing".
        /// </summary>
        public static bool IsUnmountedOrRemoving(IComponent component)
        {
            var el = component.Render();
            while (el != window.document.body)
            {
                if (el.parentElement == null) return true;
                if (el.classList.contains("is-removing"))
                {
                    return true;
                }
                el = el.parentElement;
            }
            return false;
        }

        public static void HideNavigation()
        {
			App.Sidebar.Hide();
        }

        public static void ShowNavigation()
        {
			// Rebuilt without forcing before it is shown, so the sidebar reflects the current
			// settings.
			App.Sidebar.Rebuild(false);
			App.Sidebar.Show();
        }

        public static void SetPageTitle(string section) => ElectronBridge.SetPageTitle(App.Name, section);

        internal static void Blur()
        {
            // Adds the single class that Unblur removes; calls are not counted, so one Unblur
            // undoes any number of Blur calls.
            document.body.classList.add("body-is-blured");
        }

        internal static void Unblur()
        {
            document.body.classList.remove("body-is-blured");
        }

        /// <summary>
        /// Closes commands, popovers, node previews and tooltips so they do not stay over the next
        /// page.
        /// </summary>
        private static void CleanupBeforeShow()
        {
            CommandManager.ClearCurrent();
            PopoverRemovalList.DestroyAll();
            NodePreview.CloseAll();
            Tippy.HideAll();
        }

        /// <summary>
        /// The spinner becomes _previousContent but is not appended here; the caller places the
        /// returned element. The old page fades out as in Show. After 15 seconds the spinner gets a
        /// "warning" class, whether or not it is still on screen.
        /// </summary>
        internal static HTMLElement RenderDownloadingComponent()
        {
            var spinner = UI.VStack()
                            .S()
                            .AlignItemsCenter()
                            .JustifyContent(ItemJustify.Center)
                            .Children(
                                UI.Spinner()
            );
            var rendered = spinner.Render();
            if (_previousContent != null)
            {
                var pc = _previousContent;
                pc.classList.remove("is-shown");
                pc.classList.add("is-removing");
                window.setTimeout(_ =>
                {
                    if (pc.parentNode != null)
                        pc.parentNode.removeChild(pc);
                }, 500);
            }
            _previousContent = rendered;

            window.setTimeout(_ =>
            {
                rendered.classList.add("warning");
            }, 15000);

            return rendered;
        }

        /// <summary>
        /// Deferred rendering: a null trigger yields a plain message. Otherwise a request is built
        /// with the search id and, when the typed query was in typing mode, that mode and the
        /// partial token.
        /// </summary>
        public static IComponent RenderCustomSearchArea(SearchTrigger serializedSearch)
        {
            return UI.Defer(async () =>
            {
                if (serializedSearch == null)
                {
                    return new TextBlock("Nothing has been rendered.");
                }

                var req = new Schema.SearchRequest();
                if (serializedSearch.TypedQuery?.Result?.TokenMode == Schema.TokenMode.Typing)
                {
                    req.TokenMode = Schema.TokenMode.Typing;
                    req.CurrentPartialToken = serializedSearch.TypedQuery.Result.CurrentPartialToken;
                }
                req.SearchId = UID.UID128.Parse(serializedSearch.SearchId);

                return await CustomSearchRenderer.RenderSearchAreaContent(req);
            }).S();
        }
    }
}
