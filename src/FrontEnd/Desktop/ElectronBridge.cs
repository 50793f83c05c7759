/*
 * Connects the front end to an Electron desktop shell when one is present and falls back to plain
 * browser behaviour when it is not. Nearly every member first checks IsRunningOnElectron, then
 * either talks to the shell through injected script (window.ipcRenderer, electronShell,
 * electronClipboard, osElectron) or uses the ordinary DOM. InitializeBody is the setup step: it
 * builds the custom title bar, sets Body, captures link clicks and registers the focus and
 * location listeners. Link handling funnels into the OpenNewWindow overloads, which choose between
 * the external browser, a shell window and window.open. The title helpers and GetAuthToken rely on
 * static fields that are filled on first use.
 */
using H5;
using H5.Core;
using Mosaik.API;
using Mosaik.FrontEnd.Core;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using static Mosaik.App;
using static H5.Core.dom;
using Document = H5.Core.dom.Document;

namespace Mosaik.FrontEnd.Desktop
{
	/// <summary>
	/// Only three platforms are distinguished; OS never yields anything else.
	/// </summary>
	public enum OS { Windows, MacOS, Linux }

    public static class ElectronBridge
    {
        public static OS OS
		{
            get
            {
				// The result comes from a prefix test on navigator.platform, so any string that
				// starts with neither "Win" nor "Mac" is reported as Linux.
				if (((NavigatorID)dom.navigator).platform.StartsWith("Win"))
					return OS.Windows;
				else if (((NavigatorID)dom.navigator).platform.StartsWith("Mac"))
					return OS.MacOS;
				else return OS.Linux; 
            }
        }
        /// <summary>
        /// Outside Electron these properties return -1 or an empty string, so callers must treat
        /// those values as "unknown".
        /// </summary>
        public static int Uptime { get => IsRunningOnElectron() ? Script.Write<int>("window.osElectron.uptime()") : -1; }
        public static string OSVersion { get => IsRunningOnElectron() ? Script.Write<string>("window.osElectron.version()") : ""; }
        public static string OSRelease { get => IsRunningOnElectron() ? Script.Write<string>("window.osElectron.release()") : ""; }
        public static float TotalMemory { get => IsRunningOnElectron() ? Script.Write<float>("window.osElectron.totalmem()") : -1; }
        public static float FreeMemory { get => IsRunningOnElectron() ? Script.Write<float>("window.osElectron.freemem()") : -1; }

        /// <summary>
        /// global.gc exists only when the script engine exposes it, so the guard skips the call
        /// otherwise. The DomObserver cleanup runs in both environments.
        /// </summary>
        public static void CollectGC()
		{
            if(IsRunningOnElectron())
			{
                Script.Write("if(global.gc) { global.gc(); }");
            }
            DomObserver.CleanUnusedReferences();
		}

        /// <summary>
        /// The only test is whether the shell injected window.ipcRenderer, and it is re-evaluated
        /// on every call.
        /// </summary>
        public static bool IsRunningOnElectron()
        {
            return Script.Write<bool>("(typeof window.ipcRenderer !== 'undefined')");
        }

        /// <summary>
        /// Receives iframes from SupportChat.OnIFrameCreated. In the browser it does nothing. Under
        /// Electron, an iframe that is not yet mounted is handled again once DomObserver reports it
        /// mounted.
        /// </summary>
        static void OpenIFrameOnBrowserInstead(HTMLIFrameElement iframe)
        {
            if (!IsRunningOnElectron()) return;
            if (UI.IsMounted(iframe))
            {
                var src = iframe.src;

                var parent = iframe.parentElement;
                // Walks up to the nearest ancestor carrying a data-state attribute. That whole
                // container is removed and the iframe's src is opened through OpenNewWindow. If no
                // such ancestor exists, nothing changes.
                while (parent != null && !parent.hasAttribute("data-state"))
                    parent = parent.parentElement;

                if (parent != null && parent.hasAttribute("data-state"))
                {
                    parent.@remove();
                    OpenNewWindow(src, true);
                }
            }
            else
            {
                DomObserver.WhenMounted(iframe, () => OpenIFrameOnBrowserInstead(iframe));
            }
        }

        /// <summary>
        /// Receives anchors from SupportChat.OnAnchorCreated and re-arms itself through DomObserver
        /// until the anchor is mounted.
        /// </summary>
        static void RecaptureAnchorElements(HTMLAnchorElement anchor)
        {
            if (!UI.IsMounted(anchor))
            {
                DomObserver.WhenMounted(anchor, () => RecaptureAnchorElements(anchor));
                return;
            }

            // The "cloned" class marks anchors that have already been replaced, which keeps a
            // second call from cloning them again.
            if (anchor.classList.contains("cloned")) return;

            // cloneNode does not copy listeners added with addEventListener, so swapping in the
            // clone drops whatever click handling the original had before this onclick is
            // attached.
            var clone = (HTMLAnchorElement)anchor.cloneNode(true);
            clone.classList.add("cloned");
            anchor.parentElement.replaceChild(clone, anchor);

            // href is read once, when the clone is made; later changes to the element's href are
            // not seen by the handler.
            var href = clone.href;

            clone.onclick += (HTMLElement.onclickFn)((ev) =>
            {
                if (href.Contains("https://workspace.example/#"))
                {
                    UI.StopEvent(ev);
                    // Cutting at the prefix length minus one keeps the trailing "#", so the router
                    // receives a hash route such as "#/node/abc".
                    Router.Navigate(href.Substring("https://workspace.example/#".Length-1), false);
                }
                else if (!href.Contains(window.location.origin) && href.Contains("://"))
                {
                    if (href.Contains("https://www.youtube.com/embed/")) href = href.Replace("https://www.youtube.com/embed/", "https://www.youtube.com/"); // workaround to open embedded YT-videos on FrontEnd window
                    UI.StopEvent(ev);
                    OpenNewWindow(href, true);
                }
            });
        }

        /// <summary>
        /// Installs one delegated click listener on the whole document, and only under Electron.
        /// Clicks on any element inside an anchor are resolved to that anchor by walking up the
        /// parents.
        /// </summary>
        public static void CaptureLinkClicks(Document doc)
        {
            if (!IsRunningOnElectron()) return;

            doc.addEventListener("click", (ev) =>
            {
                var target = (HTMLElement)ev.target;
                var found = target.tagName == "A";

                while (!found && target.parentElement != null)
                {
                    target = target.parentElement;
                    found = target.tagName == "A";
                }

                if (found)
                {
                    // An anchor whose aria-label is "Close chat" closes the support chat instead
                    // of being followed.
                    if (Script.Write<bool>("{0}.ariaLabel && {0}.ariaLabel == 'Close chat'", target))
                    {
                        SupportChat.CloseChat();
                    }
                    else
                    {
                        var href = ((HTMLAnchorElement)target).href;

                        if (href.Contains("mailto:") && InterfaceSettings.EmailSenderTasks.Count > 0)
                        {
                            var email = new URL(href).pathname;
                            var emailSendTasks = InterfaceSettings.GetEmailTasksForSending();

                            if (emailSendTasks.Any())
                            {
                                // The event is stopped before the async work starts, because it
                                // can no longer be cancelled once the task has begun.
                                UI.StopEvent(ev);

                                Task.Run(async () =>
                                {
                                    var contactUID = await Contacts.FromEmail(email);

                                    if (emailSendTasks.Length == 1)
                                    {
                                        // only sending device found, auto-triggers "Send by {X}-task"
                                        await Mosaik.API.Desktop.OpenNewEmailTo(contactUID, emailSendTasks.First().Key);
                                    }
                                    else
                                    {
                                        // show what's available and await human call
                                        Mosaik.CommandManager.ShowCommandsSearch(
                                            emailSendTasks.Select((kv, i) => new CommandDefinition(TNT.T.t($"New mail ({kv.Value})"), (i + 1).ToString(), UIcons.Envelope, () =>
                                                                                           {
                                                                                               Tippy.HideAll();
                                                                                               Mosaik.API.Desktop.OpenNewEmailTo(contactUID, kv.Key).FireAndForget();
                                                                                           }
                                                    ))
                                                    .ToArray(), null);
                                    }
                                });
                            }
                            else
                                OpenNewWindow(href, true);
                        }
                        else if (!href.Contains(window.location.origin) && href.Contains("://"))
                        {
                            UI.StopEvent(ev);
                            OpenNewWindow(href, true);
                        }
                        else
                        {
                            if (href.Contains("#/node/"))
                            {
                                // The node id is the 22 characters that follow "#/node/".
                                var nuid = href.Substring(href.IndexOf("#/node/") + "#/node/".Length, 22);

                                // An open node preview switches to the clicked node. Otherwise the
                                // router navigates to the link and the click is stopped.
                                if (Mosaik.Components.NodePreview.IsOpen())
                                {
                                    Mosaik.Components.NodePreview.SwitchTo(new UID.UID128(nuid));
                                }
                                else
                                {
                                    Router.Navigate(href, false);
                                    UI.StopEvent(ev);
                                }
                            }
                        }
                    }
                }

            });
        }

        /// <summary>
        /// Returns true when the navigation may proceed and false when it was handled here.
        /// </summary>
        public static bool HandleBeforeNavigate(string url)
        {
            // An absolute http or https URL is opened in a new window, and the navigation is
            // cancelled, unless it is a hash route or contains "localhost".
            if (!url.StartsWith("#") && !url.Contains("localhost") && (url.StartsWith("http://") || url.StartsWith("https://")))
            {
                OpenNewWindow(url, true);
                return false;
            }

            // Only a "/withtoken/" found after position 0 counts. For "#/home/withtoken/xyz",
            // targetURL is "#/home" and token is "xyz".
            var withTokenIndex = url.IndexOf("/withtoken/");
            if (withTokenIndex > 0)
            {
                var targetURL = url.Substring(0, withTokenIndex);
                var token = url.Substring(withTokenIndex + "/withtoken/".Length);

                // When the token cannot be deserialized, obj is null and the navigation proceeds
                // unchanged.
                var obj = Mosaik.Views.LoginView.DeserializeToken(token);

                if (obj != null)
				{
                    var login = obj.As<Mosaik.Views.UserLoginResponse>();

                    try
                    {
                        string[] roleList = login.Roles.Split(',');
                        // An empty AccessGroups string gives an empty set. Otherwise each
                        // comma-separated entry becomes a UID.
                        var accessGroups = string.IsNullOrEmpty(login.AccessGroups) ? new HashSet<UID.UID128>() : new HashSet<UID.UID128>(login.AccessGroups.Split(',').Select(r => new UID.UID128(r)));
                        var roles = new HashSet<UserRole>(roleList.Select(r =>
                        {
                            // Any role name that is not a UserRole member throws; the catch below
                            // logs it and clears the current user.
                            if (!Enum.TryParse(r, out UserRole role))
                                throw new Exception("Invalid role: " + r);

                            return role;
                        }));

                        Mosaik.CurrentUser.Set(token, login.UID, login.UserName, login.FirstName, login.LastName, login.Email, false, roles, accessGroups, Mosaik.App.Name, Mosaik.App.LicensedTo, Mosaik.App.IsDesktopApp);
                    }
                    catch (Exception ex)
                    {
                        dom.console.log("StoreToken: " + ex);

                        Mosaik.CurrentUser.Clear();
                    }

                    // The redirect is deferred by a 1 ms timeout, so this method can first return
                    // false and cancel the current navigation.
                    window.setTimeout((_) => window.location.href = targetURL, 1);

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Raised when the shell sends 'window-is-focused'. The listener is registered in
        /// InitializeBody.
        /// </summary>
        public static event Action OnWindowFocus;

        public static async Task RegisterIfAvailable()
        {
            if (IsRunningOnElectron())
            {
                Action<string> navigateAction = (s) =>
                {
                    dom.console.log(s);
                    if (s.StartsWith("#"))
                        Router.Navigate(s);
                    else
                        window.location.href = s;
                };
            }
        }

        /// <summary>
        /// The element the app renders into. Outside Electron it is document.body; under Electron,
        /// InitializeBody replaces it with a "main" div placed below the title bar.
        /// </summary>
        public static HTMLElement Body { get; set; }

        /// <summary>
        /// The title bar element built by InitializeBody. It stays null outside Electron.
        /// </summary>
        internal static HTMLElement Header;
        

        internal static void CompactTitlebar()
        {
            document.body.classList.add("frameless-compact");
        }

        /// <summary>
        /// Each of these On… methods calls ipcRenderer.on, and every call adds another listener, so
        /// registering twice runs the callback twice for each message.
        /// </summary>
        internal static void OnClearSearchBox(Action clearSearchBox)
        {
            if (IsRunningOnElectron())
            {
                Script.Write("window.ipcRenderer.on('clear-search-box', (e, arg) => { {0}(); });", clearSearchBox);
            }
        }

        internal static void OnSetCommandInSearchBox(Action<string> setCommands)
        {
            if (IsRunningOnElectron())
            {
                Script.Write("window.ipcRenderer.on('set-commands', (e, arg) => { {0}(arg); });", setCommands);
            }
        }

        /// <summary>
        /// The shell's argument is passed straight through as the bool for the callback.
        /// </summary>
        internal static void OnThemeDarknessChanged(Action<bool> refreshUI)
        {
            if (IsRunningOnElectron())
            {
                Script.Write("window.ipcRenderer.on('refresh-frontend-settings', (e, arg) => { {0}(arg); });", refreshUI);
            }
        }

        internal static void OnSearchBoxWasOpened(Action searchBoxWasOpened)
        {
            if (IsRunningOnElectron())
            {
                Script.Write("window.ipcRenderer.on('search-box-was-opened', (e, arg) => { {0}(); });", searchBoxWasOpened);
            }
        }

        internal static void OnImageWasReceived(Action<string> onImageReceived)
        {
            if (IsRunningOnElectron())
            {
                // The listener function is stored as imageListener on the callback object itself.
                // OffImageWasReceived can then only remove it when it is given that same callback.
                Script.Write("window.ipcRenderer.on('image-selected', {0}.imageListener = (e, arg) => { {0}(arg); });", onImageReceived);
            }
        }

        internal static void OffImageWasReceived(Action<string> onImageReceived)
        {
            if (IsRunningOnElectron())
            {
                Script.Write("window.ipcRenderer.removeListener('image-selected', {0}.imageListener);", onImageReceived);
            }
        }

        /// <summary>
        /// Opens a link, by default in the browser. Without forceRefresh a link opened before reuses its
        /// tab (one tab per link) instead of adding another; forceRefresh always opens it anew.
        /// </summary>
        public static void OpenNewWindow(string url, bool openInBrowser = true, bool forceRefresh = false)
        {
            // Under Electron the two-argument overload is always used, whatever forceRefresh says.
            // A two-argument call binds to the overload without optional parameters, so this does
            // not recurse.
            if (forceRefresh || IsRunningOnElectron())
            {
                OpenNewWindow(url, openInBrowser);
            }
            else
            {
                // The window name "link:" plus the URL is what lets the browser reuse the tab that
                // a previous call opened for the same link.
                window.open(url, "link:" + url);
            }
        }

       
        /// <summary>
        /// Title and _windowTitle are set only by InitializeBody under Electron. ReplaceTitleWith
        /// and ResetTitle throw while they are null.
        /// </summary>
        static HTMLSpanElement Title;
        static HTMLDivElement _windowTitle;
        public static void OpenNewWindow(string url, bool openInBrowser)
        {
            // Same-origin URLs, and every URL outside Electron, go to window.open with "_blank".
            if (ElectronBridge.IsRunningOnElectron() && !url.Contains(window.location.origin))
            {
                if (openInBrowser)
                {
                    // Only http, https and mailto URLs are handed to the system browser. A URL
                    // with any other scheme opens nothing.
                    if (HasBrowserScheme(url))
                    {
                        Script.Write("window.electronShell.openExternal({0});", url);
                    }
                }
                else
                {
                    // With openInBrowser false, the shell is asked to open the URL in a window of
                    // its own.
                    Script.Write("window.ipcRenderer.send('open-url-in-new-window', {0});", url);
                }
            }
            else
            {
                window.open(url, "_blank");
            }
        }
        /// <summary>
        /// A string that URL cannot parse throws inside the try and is reported as having no
        /// browser scheme.
        /// </summary>
        private static bool HasBrowserScheme(string url)
        {
            try
            {
                var protocol = new URL(url).protocol;
                return protocol == "http:" || protocol == "https:" || protocol == "mailto:";
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Throws NotSupportedException outside Electron.
        /// </summary>
        internal static void CaptureWindow(bool copyAfter = true)
        {
            if (ElectronBridge.IsRunningOnElectron())
            {
                Script.Write("window.ipcRenderer.send('capture-window', {0});", copyAfter);
            }
            else throw new NotSupportedException();
        }
        /// <summary>
        /// Unlike most members here, this sends the IPC message without checking
        /// IsRunningOnElectron.
        /// </summary>
        public static void ShowItemInFolder(string fileURL)
        {
            Script.Write("window.ipcRenderer.send('show-item-in-folder', {0});", fileURL);
        }

        /// <summary>
        /// The message sent depends on whether the current page is the desktop search-box route, so
        /// the shell knows which window needs the login.
        /// </summary>
        public static void TriggerLogin()
        {
            if (window.location.href.Contains("#/desktop/search-box"))
            {
                Script.Write("window.ipcRenderer.send('search-window-need-login');");
            }
            else
            {
                Script.Write("window.ipcRenderer.send('main-window-need-login');");
            }
        }

        /// <summary>
        /// Shared by every GetAuthToken call until the shell's reply completes it.
        /// </summary>
        private static TaskCompletionSource<string> _authTcs;

        internal static Task<string> GetAuthToken()
        {
            // A single 'here-is-your-auth' listener, added on the first call, completes the pending request.
            if (_authTcs == null)
            {
                // The callback reads the field when the reply arrives, not when it is registered,
                // so it completes whichever source is current then.
                Action<string> callback = (t) => _authTcs.TrySetResult(t);
                Script.Write("window.ipcRenderer.on('here-is-your-auth', (e, arg) => { {0}(arg); });", callback);
            }
            // A new source is created only when none exists or the last one has completed. Callers
            // that arrive before a reply therefore share one task, and each call still sends
            // 'log-me-in'.
            if (_authTcs == null || _authTcs.Task.IsCompleted)
                _authTcs = new TaskCompletionSource<string>();
            var tcs = _authTcs;

            Script.Write("window.ipcRenderer.send('log-me-in');");
            return tcs.Task;
        }


        /// <summary>
        /// Set to true by PrepareAsTransparentWindowless; nothing in this class resets it.
        /// </summary>
        public static bool IsTransparentWindowless { get; set; }
        internal static void OpaqueFrameless(bool enable)
		{
            if (IsRunningOnElectron())
            {
                if (enable)
                    document.body.classList.add("frameless-opaque");
                else
                    document.body.classList.remove("frameless-opaque");
            }
        }

        /// <summary>
        /// The rendered component is wrapped in a full-height div whose width is 48 px short of the
        /// title area, and it replaces the current title content.
        /// </summary>
        public static void ReplaceTitleWith(IComponent component)
		{
            if(_windowTitle != null)
			{
                UI.ClearChildren(_windowTitle);
                var html = component.Render();
                var holder = UI.DIV(html);
                holder.style.width = "calc(100% - 48px)";
                holder.style.height = "100%";
                _windowTitle.appendChild(holder);
            }
            else
			{
                throw new Exception("Only valid under Electron");
            }
		}
        public static void ResetTitle()
        {
            if (_windowTitle != null)
            {
                UI.ClearChildren(_windowTitle);
                // Puts the original Title span back after a ReplaceTitleWith.
                _windowTitle.appendChild(Title);
            }
            else
            {
                throw new Exception("Only valid under Electron");
            }
        }

        /// <summary>
        /// Must run before other code uses Body. The SupportChat hooks are attached in both
        /// environments, even though the iframe handler does nothing outside Electron.
        /// </summary>
        public static void InitializeBody()
        {
            SupportChat.OnIFrameCreated += OpenIFrameOnBrowserInstead;
            SupportChat.OnAnchorCreated += RecaptureAnchorElements;
            
            document.body.style.overflow = "hidden";

            if (!ElectronBridge.IsRunningOnElectron())
            {
                Body = document.body;
            }
            else
            {
                Body = document.body;

                CaptureLinkClicks(document);

                Action mBringMeUp = () => OnWindowFocus?.Invoke();
                // Shell focus notifications are forwarded to OnWindowFocus; with no subscribers,
                // the null-conditional call does nothing.
                Script.Write("window.ipcRenderer.on('window-is-focused', (e, arg) => { {0}(arg); })", mBringMeUp);

                Action<string> setLocationHref = (url) =>
                {
                    // we need to sanitize incoming url first (from electron)
                    window.location.href = App.CheckForTokenOnUrl(url);
                };

                // The listener is registered before the shell is told it may set the location, so
                // a location sent right after that message has a handler waiting.
                Script.Write("window.ipcRenderer.on('window-set-location', (e, arg) => { {0}(arg); });", setLocationHref);
                Script.Write("window.ipcRenderer.send('window-can-set-location')");

                // On unload the shell is told to stop sending locations to this page.
                window.onbeforeunload += (_) =>
                {
                    Script.Write("window.ipcRenderer.send('window-cannot-set-location')");
                };

                // Since OS only returns Windows, MacOS or Linux, these two branches between them
                // mean that every Electron run gets a title bar and a separate "main" Body.
                if (OS == OS.Windows)
                {
                    Title = UI.Span(UI._(text: ""));
                    _windowTitle = UI.Div(UI._(null, "window-title"), Title);

                    var minIcon = UI.I(UI._("fal fa-window-minimize"));
                    minIcon.draggable = false;
                    var btnMin = UI.Div(UI._("window-button", "min-button"), minIcon);

                    var colorMiddle = UI.I(UI._("fal fa-square-full"));
                    colorMiddle.draggable = false;
                    var btnMaxColor = UI.Div(UI._("window-button", "max-button"), colorMiddle);

                    var restoreIcon = UI.I(UI._("fal fa-window-restore"));
                    restoreIcon.draggable = false;
                    var btnRestore = UI.Div(UI._("window-button", "restore-button"), restoreIcon);

                    var closeIcon = UI.I(UI._("fal fa-times"));
                    closeIcon.draggable = false;
                    var btnClose = UI.Div(UI._("window-button", "close-button"), closeIcon);

                    // The min, max, restore and close buttons are built here, but the container
                    // starts fully transparent and carries the disable-pointer-events class.
                    var NotDraggable = UI.Div(UI._("disable-pointer-events", "window-controls"), btnMin, btnMaxColor, btnRestore, btnClose);
                    NotDraggable.style.opacity = "0";

                    var Draggable = UI.Div(UI._(null, "drag-region"), _windowTitle, NotDraggable);

                    Header = document.createElement("HEADER");
                    Header.id = "titlebar";
                    Header.appendChild(Draggable);

                    Body = UI.Div(UI._(null, "main"));

                    document.body.appendChild(Header);
                    document.body.appendChild(Body);

                    document.body.classList.add("frameless");
                    document.body.classList.add("shift-modal-48");
                    document.body.classList.add("os-is-windows");
                }
                else if (OS == OS.MacOS || OS == OS.Linux)
                {
                    Title = UI.Span(UI._(text: ""));
                    _windowTitle = UI.Div(UI._(null, "window-title"), Title);

                    // On macOS and Linux the controls container is empty and sits before the title
                    // inside the drag region.
                    var NotDraggable = UI.Div(UI._(null, "window-controls"));

                    var Draggable = UI.Div(UI._(null, "drag-region"), NotDraggable, _windowTitle);

                    Header = document.createElement("HEADER");
                    Header.id = "titlebar";
                    Header.appendChild(Draggable);

                    Body = UI.Div(UI._(null, "main"));

                    document.body.appendChild(Header);
                    document.body.appendChild(Body);

                    document.body.classList.add("frameless");
                    document.body.classList.add("os-is-mac");
                }
            }
        }

        internal static void SetPageTitle(string appName, string section)
        {
            // SetPageTitle("App", "Inbox") gives "App - Inbox". A blank section, or one equal to
            // appName, gives just "App".
            document.title = appName + ((string.IsNullOrWhiteSpace(section) || section == appName) ? "" : " - " + section);
        }

        /// <summary>
        /// Turns the whole transparent body into a drag region, removes all of its children and
        /// points Body back at document.body.
        /// </summary>
        internal static void PrepareAsTransparentWindowless()
        {
            document.body.style.background = "transparent";
            document.body.style.border = "";
            document.body.style.setProperty("-webkit-app-region", "drag");

            Body = document.body;
            UI.RemoveChildElements(document.body);

            IsTransparentWindowless = true;
        }

        /// <summary>
        /// Under Electron the shell's clipboard is used, otherwise navigator.clipboard. When html
        /// is given, both a plain-text and an HTML version are written.
        /// </summary>
        public static void CopyToClipboard(string text, bool showMessage = true, string customMessage = null, string html = null)
        {
            if (ElectronBridge.IsRunningOnElectron())
            {
                if (!string.IsNullOrWhiteSpace(html))
                {
                    // In the interpolated string the doubled braces become single braces, so
                    // Script.Write receives {0} and {1} placeholders for text and html.
                    Script.Write($"window.electronClipboard.write({{text:{{0}}, html:{{1}} }});", text, html);
                }
                else
                {
                    Script.Write($"window.electronClipboard.writeText({{0}});", text);
                }
            }
            else
            {
                if(!string.IsNullOrWhiteSpace(html))
                {
                    Script.Write($"navigator.clipboard.write([new ClipboardItem({{'text/plain': new Blob([{{0}}],{{ type: 'text/plain' }}),'text/html': new Blob([{{1}}],{{ type: 'text/html' }})}}) ])",text, html);
                }
                else
                {
                    Script.Write("navigator.clipboard.writeText({0})", text);                
                }
            }

            if (showMessage)
            {
                // Without a customMessage, the toast repeats the copied text after the clipboard
                // label.
                UI.Toast().Success("", customMessage ?? ("📋 Copied\n" + text));
            }
        }
        /// <summary>
        /// Outside Electron nothing is copied. Under Electron the URL is written as an img tag in
        /// HTML form.
        /// </summary>
        public static void CopyImageUrlToClipboard(string imageUrl)
		{
            if (ElectronBridge.IsRunningOnElectron())
            {
                Script.Write("window.electronClipboard.writeHTML({0});", "<img src=\"" + imageUrl + "\">");
            }
        }

        /// <summary>
        /// The shell's icon is used only under Electron on Windows, and only when an app is
        /// registered for the extension. On macOS a non-empty fallbackMacOS wins even outside
        /// Electron, because OS reads navigator.platform. Any other case returns fallback.
        /// </summary>
        public static string ExtensionImageOr(string extension, string fallback, bool hasAppForIt, string fallbackMacOS=null)
        {
            if (ElectronBridge.IsRunningOnElectron() &&
                OS == OS.Windows &&
                hasAppForIt)
            {
                return Mosaik.API.Desktop.GetExtensionImage(extension);
            }
            else if (OS == OS.MacOS && !string.IsNullOrEmpty(fallbackMacOS))
            {
                return fallbackMacOS;
            }
            else
            {
                return fallback;
            }
        }

        /// <summary>Hides the mouse pointer while the keyboard moves through a list; it comes back with ShowCursor.</summary>
        public static void HideCursor()
        {
            if (document.body != null) document.body.style.cursor = "none";
        }

        public static void ShowCursor()
        {
            if (document.body != null) document.body.style.cursor = "";
        }

        /// <summary>Hands a payload over to the desktop shell (e.g. open its preferences, or that a dialog was closed); in the browser there is no shell.</summary>
        public static void SIPCall(HandOverPayload payload)
        {
            if (IsRunningOnElectron())
                Script.Write("window.ipcRenderer.send('sip-call', {0});", payload.Data);
        }

        /// <summary>Captures the main window or the command bar window.</summary>
        internal static void CaptureWindow(bool captureMain, bool copyAfter = true)
        {
            if (IsRunningOnElectron())
                Script.Write("window.ipcRenderer.send({0} ? 'capture-window' : 'capture-command-bar-window', {1});", captureMain, copyAfter);
            else throw new System.NotSupportedException();
        }
    }
}
