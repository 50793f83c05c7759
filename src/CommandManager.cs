/*
 * Routes keyboard input for the whole app: registered handlers get the first chance at each key,
 * then built-in shortcuts move between search results and search areas, open command palettes,
 * navigate history or close previews. All state is static and shared: the active search box,
 * renderer and hit, weakly held search areas grouped by screen position, and a bottom info box
 * that shows the current key hints. Initialize must run once to attach the window listeners, and
 * search components report their state back through the Set/Unset/Register methods. HandleKeyPress
 * returns true when it consumed a key, and callers then stop the event.
 */
using Mosaik.Components;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tesserae;
using TNT;
using UID;
using static H5.Core.dom;

namespace Mosaik
{
    /// <summary>
    /// Static hub for keyboard routing and hint display; every caller shares one set of fields, so
    /// one active search box, renderer and hit exist at a time.
    /// </summary>
    public static class CommandManager
    {
        /// <summary>
        /// Wraps one registered key handler. A handler with no owner is global and always runs; one
        /// with an owner runs only while that owner is alive and mounted.
        /// </summary>
        internal class CommandMatcher
        {
            /// <summary>
            /// True when the handler was registered without an owner; such a matcher is never
            /// reported as collected.
            /// </summary>
            private readonly bool _isGlobal;
            /// <summary>
            /// Held weakly so that registering a handler does not keep its component alive; once
            /// the component is gone the matcher is dropped on the next key press.
            /// </summary>
            private readonly WeakRef<IComponent> _owner;
            /// <summary>
            /// Returns true when it consumed the key, which stops the search for further handlers.
            /// </summary>
            private readonly Func<KeyboardEvent, bool> _tryHandle;

            /// <summary>
            /// When true, the matcher runs in the window keydown listener before the text-field
            /// check, so it sees keys typed into inputs; otherwise it runs inside HandleKeyPress.
            /// </summary>
            internal bool BeforeInputFilter { get; }

			public CommandMatcher(IComponent owner, bool beforeInputFilter, Func<KeyboardEvent, bool> tryHandle)
            {
                this._isGlobal = owner == null;
                this._owner = new WeakRef<IComponent>(owner);
                _tryHandle = tryHandle;
                BeforeInputFilter = beforeInputFilter;
            }

            /// <summary>
            /// Used by the RemoveAll calls before each dispatch to prune matchers whose owner has
            /// been collected.
            /// </summary>
            public bool WasCollected() => _isGlobal == false && _owner.Deref() == null;

            /// <summary>
            /// Any exception from the handler is logged and the key is treated as not handled, so
            /// one failing handler cannot block the rest of the chain.
            /// </summary>
            internal bool TryHandle(KeyboardEvent keyboardEvent) 
            {
                try
                {
                    if (this._isGlobal)
                    {
                        if(this._tryHandle != null)
                        {
                            return this._tryHandle(keyboardEvent);
                        }
                    }
                    else
                    {
                        // An owner that is still referenced but unmounted is skipped without being
                        // removed, so its handler resumes if the component is mounted again.
                        var c = this._owner.Deref(); 
                        if(c != null && this._tryHandle != null && UI.IsMounted(c))
                        {
                            return this._tryHandle(keyboardEvent);
                        }
                    }
                }
                catch(Exception ex)
                {
                    H5.Core.dom.console.log(ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Search areas registered for a modal preview, keyed by the preview's id; TryGetActiveMap
        /// uses the map of the currently open preview instead of the page map.
        /// </summary>
        static Dictionary<UID128, Dictionary<SearchAreaPosition, WeakRef<SearchRenderer>>> 
            _modalSearchAreas = new Dictionary<UID128, Dictionary<SearchAreaPosition, WeakRef<SearchRenderer>>>();
        /// <summary>
        /// Search areas of the main page, at most one renderer per position; RegisterSearchArea
        /// keeps incompatible positions out of the same map.
        /// </summary>
        static Dictionary<SearchAreaPosition, WeakRef<SearchRenderer>> 
            _visibleSearchAreas = new Dictionary<SearchAreaPosition, WeakRef<SearchRenderer>>();
        /// <summary>
        /// Newest registrations sit at the end; dispatch walks the list backwards so later handlers
        /// win over earlier ones.
        /// </summary>
        static List<CommandMatcher> _registeredMatchers = new List<CommandMatcher>();
        /// <summary>
        /// Started by True when a handled key should swallow quick repeats; null disables the
        /// repeat filter.
        /// </summary>
        static Stopwatch _ignoreEventWatch = null;
        /// <summary>
        /// Key of the last handled event, compared against the next key for the 250 ms repeat
        /// filter.
        /// </summary>
        static string _lastKeyHandled = null;
        /// <summary>
        /// Last mode actually shown, so EnsureInfoBoxIsAbove can redraw the same hints after
        /// changing the z-index.
        /// </summary>
        static InfoBoxMode _lastMode = InfoBoxMode.None;

        /// <summary>
        /// Keys pressed inside an iframe do not reach the parent window listener, so this repeats
        /// the main dispatch for the iframe's window, without running the before-input matchers.
        /// </summary>
        public static void HookOnIframe(HTMLIFrameElement iframe)
        {
            iframe.contentWindow.addEventListener("keydown", e =>
            {
                UpdateInfoBox(InfoBoxMode.None);
                // Unlike the window listener, Escape is not exempt here, so a text field focused
                // in the iframe keeps every key.
                if (IsFocusedInTextField()) return;
                if (HandleKeyPress(e.As<KeyboardEvent>(), fromSearchBox: false))
                {
                    UI.StopEvent(e);
                }
            });   
        }

        /// <summary>
        /// Called when the modal active hit changes so the hint box is not hidden under a newly
        /// opened layer; it does nothing when the box is not shown.
        /// </summary>
        static void EnsureInfoBoxIsAbove()
        {
            if (_infoBox != null)
            {
                _infoBox.style.zIndex = Layers.AboveCurrent();
                UpdateInfoBox(_lastMode);
            }
        }

        /// <summary>
        /// Only the most recent component is tracked; a second call replaces the first, and the
        /// removal callback clears it only if it is still the tracked one.
        /// </summary>
        static IComponent _disabledWhileMounted = null;
        /// <summary>
        /// While the component is mounted every UpdateInfoBox call is forced to None, so no hints
        /// appear over it.
        /// </summary>
        public static void DisableInfoBoxWhileMounted(IComponent component)
        {
            component.WhenMounted(() =>
            {
                _disabledWhileMounted = component;
                UpdateInfoBox(InfoBoxMode.None);
                component.WhenRemoved(() =>
                {
                    if (_disabledWhileMounted == component)
                    {
                        _disabledWhileMounted = null;
                    }
                });
            });
        }

        /// <summary>
        /// Creates the hint element on demand, fills it for the given mode and schedules it to
        /// disappear after five seconds; passing None removes the element and cancels the timer.
        /// </summary>
        public static void UpdateInfoBox(InfoBoxMode mode)
        {
            // The mount check is repeated on each call, so a component that was removed without
            // its callback running yet no longer suppresses hints.
            if (_disabledWhileMounted != null && UI.IsMounted(_disabledWhileMounted))
            {
                mode = InfoBoxMode.None;
            }

            // Hints are also suppressed by the interface setting or when the URL asks for the
            // intro, in the same way as an explicit None.
            if (mode == InfoBoxMode.None
                || (App.InterfaceSettings is not null && App.InterfaceSettings.DisableCommandsOverlay)
                || window.location.href.Contains("show-intro=true"))
            {
                _infoBox?.remove();
                _infoBox = null;
                window.clearTimeout(_hideTimeout);
            }
            else
            {
                if (_infoBox == null)
                {
                    // The element is appended to the document body once and then reused; each
                    // update clears its children and rebuilds them.
                    _infoBox = UI.Div(UI._("app-info-line-holder"));
                    document.body.appendChild(_infoBox);
                }

                // Stored only when hints are actually shown, so a later redraw never restores
                // None.
                _lastMode = mode;
                UI.ClearChildren(_infoBox);
                switch (mode)
                {
                    case InfoBoxMode.None:
                        break;
                    case InfoBoxMode.App:
                        // Arrow hints only appear while a search box is registered as active.
                        if (_activeSearchBox != null)
                        {
                            _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "↑")));
                            _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "↓")));
                            _infoBox.appendChild(UI.Div(UI._("search-box-info-text", text: T.t("to navigate"))));
                        }
                        // With a hit selected in a modal, Ctrl/⌘ K shows that hit's commands, so
                        // the label differs from the app-wide case below.
                        if (_activeRenderedHitFromModal != null)
                        {
                            _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: ElectronBridge.OS == OS.MacOS ? "⌘" : "Ctrl")));
                            _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "K")));
                            _infoBox.appendChild(UI.Div(UI._("search-box-info-text", text: T.t("for commands"))));
                        }
                        else
                        {
                            var cmdLine = UI.Div(UI._("search-box-info-key", text: ElectronBridge.OS == OS.MacOS ? "⌘" : "Ctrl"));

                            _infoBox.appendChild(cmdLine);
                            _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "K")));
                            _infoBox.appendChild(UI.Div(UI._("search-box-info-text", text: T.t("for app commands"))));

                            // The tip is anchored to the Ctrl/⌘ label element, which is recreated
                            // on each redraw, so it is registered again every time App hints are
                            // drawn.
                            Tutorial.RegisterTip(
                                UserTips.KeyboardNavigation,
                                UI.Raw(cmdLine),
                                TutorialItem.Tooltip(
                                    T.t("Keyboard Navigation"),
                                    T.t($"Enhance your app navigation by pressing {(ElectronBridge.OS == OS.MacOS ? "⌘" : "Ctrl")} + K and quickly switch between app sections, streamlining your workflow."),
                                    "",
                                    null),
                                true);
                        }
                        break;
                    case InfoBoxMode.Enter:
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "↑")));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "↓")));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-text", text: T.t("to navigate"))));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "↵")));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-text", text: T.t("to open"))));
                        break;
                    case InfoBoxMode.Tab:
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "↑")));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "↓")));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-text", text: T.t("to navigate"))));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "tab")));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-text", text: T.t("to select or commands"))));
                        break;
                    case InfoBoxMode.EnterTab:
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "↑")));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "↓")));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-text", text: T.t("to navigate"))));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "↵")));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-text", text: T.t("to open"))));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-key", text: "tab")));
                        _infoBox.appendChild(UI.Div(UI._("search-box-info-text", text: T.t("to select or commands"))));
                        break;
                }
                // Any earlier timer is cancelled first, so the five seconds always count from the
                // latest update; for example, an update at 0 s and another at 3 s hide the box at
                // 8 s.
                window.clearTimeout(_hideTimeout);
                _hideTimeout = window.setTimeout(_ =>
                {
                    UpdateInfoBox(InfoBoxMode.None);
                }, 5000);
            }
        }

        #region internal stuff

        /// <summary>
        /// Null whenever no hints are shown; EnsureInfoBoxIsAbove relies on this to skip work.
        /// </summary>
        static HTMLElement _infoBox;
        /// <summary>
        /// Handle returned by window.setTimeout for the pending auto-hide.
        /// </summary>
        static double _hideTimeout;

        /// <summary>
        /// OK, but what if we are focused inside the search box, which is an input? Or the render area inside the search box, which is contentEditable? Whp knows...
        /// </summary>
        public static bool IsFocusedInTextField()
        {
            // Reads the current document focus each call; an element is treated as a text field
            // when it is an INPUT, a TEXTAREA or content-editable by SearchBoxComponent's test.
            var tag = document.activeElement.tagName;
            var result = tag == "INPUT" || tag == "TEXTAREA" || SearchBoxComponent.IsContentEditable(document.activeElement.As<HTMLElement>());
            return result;
        }

        /// <summary>
        /// A global handler is added immediately; an owned handler is added only once its owner is
        /// mounted, so keys pressed before mounting never reach it.
        /// </summary>
        public static void RegisterHandler(IComponent owner, Func<KeyboardEvent, bool> tryHandle, bool beforeInputFilter = false)
        {
            if(owner == null)
            {
                _registeredMatchers.Add(new CommandMatcher(null, beforeInputFilter, tryHandle));
            }
            else
            {
                owner.WhenMounted(() =>
                {
                    _registeredMatchers.Add(new CommandMatcher(owner, beforeInputFilter, tryHandle));
                });
            }
        }

        /// <summary>
        /// Shows the App hints and attaches the window listeners; the keydown listener runs
        /// before-input matchers first, then gives up on text-field focus except for Escape, then
        /// calls HandleKeyPress.
        /// </summary>
        internal static void Initialize()
        {
            UpdateInfoBox(InfoBoxMode.App);
            window.addEventListener("keydown", e =>
            {
                // Dead matchers are pruned before the loop so the reverse index stays valid for
                // the whole walk.
                if (_registeredMatchers.Count > 0)
                {
                    _registeredMatchers.RemoveAll(c => c.WasCollected());
                    // Only before-input matchers run here; the others are left for HandleKeyPress,
                    // so no matcher is tried twice for one key.
                    for (int i = _registeredMatchers.Count - 1; i >= 0; i--)
                    {
                        var cm = _registeredMatchers[i];
                        if (cm.BeforeInputFilter == false)
                        {
                            continue;
                        }
                        if (cm.TryHandle(e.As<KeyboardEvent>()))
                        {
                            UI.StopEvent(e);
                            return;
                        }
                    }
                }

                // Escape passes through even while typing, so a preview can be closed from inside
                // a text field.
                switch (e.As<KeyboardEvent>().key)
                {
                    case "Escape":
                        break;
                    default:
                        if (IsFocusedInTextField()) return;
                        break;
                }

                if (HandleKeyPress(e.As<KeyboardEvent>(), fromSearchBox: false))
                {
                    UI.StopEvent(e);
                }
            });
            // When the window regains focus, focus goes back to the active search box, if one is
            // registered.
            window.addEventListener("focus", e =>
            {
                if (_activeSearchBox != null)
                {
                    _activeSearchBox.Focus();
                }
            });
        }

        /// <summary>
        /// Replaced as a whole by SetAppCommands; shown by Ctrl/⌘ T and by Ctrl/⌘ K when no hit is
        /// selected.
        /// </summary>
        static CommandDefinition[] _appCommands;
        public static void SetAppCommands(params CommandDefinition[] commands)
        {
            _appCommands = commands;
        }

        /// <summary>
        /// Shared exit for every handled key: it records the key and, when ignoreRepetitions is
        /// set, starts the 250 ms window in which the same key is swallowed; otherwise it turns the
        /// window off.
        /// </summary>
        public static bool True(KeyboardEvent e, bool ignoreRepetitions)
        {
            if (ignoreRepetitions)
                _ignoreEventWatch = Stopwatch.StartNew();
            else
                _ignoreEventWatch = null;
            _lastKeyHandled = e.key;
            return true;
        }

        /// <summary>
        /// Returns true when a handler or built-in shortcut consumed the key. Unhandled keys, other
        /// than lone modifiers and the Ctrl+Space case, reset the repeat filter and clear the
        /// selected hit.
        /// </summary>
        public static bool HandleKeyPress(KeyboardEvent e, bool fromSearchBox)
        {
            // A repeat of the same key within 250 ms of a handled key that asked to ignore
            // repetitions is consumed without action and restarts the window; for example, Tab at
            // 0 ms opens commands, Tab at 100 ms is swallowed, Tab at 400 ms runs normally.
            if (_ignoreEventWatch != null && _ignoreEventWatch.ElapsedMilliseconds < 250 && _lastKeyHandled == e.key)
            {
                return True(e, true);
            }

            // Runs only the matchers not flagged as before-input, newest first; a match ends the
            // search and turns on the repeat filter.
            if (_registeredMatchers.Count > 0)
            {
                _registeredMatchers.RemoveAll(c => c.WasCollected());
                for (int i = _registeredMatchers.Count - 1; i >= 0; i--)
                {
                    var cm = _registeredMatchers[i];
                    if (cm.BeforeInputFilter == true)
                    {
                        continue;
                    }
                    if (cm.TryHandle(e))
                    {
                        return True(e, true);
                    }
                }
            }

            // Any modifier blocks the plain movement keys below, which leaves Alt+arrow free for
            // history navigation.
            bool arrowModifierPressed = e.ctrlKey || e.metaKey || e.shiftKey || e.altKey;
            switch (e.key)
            {
                // Lone modifier presses return early without resetting the selection, so pressing
                // Ctrl before K keeps the selected hit.
                case "Control":
                case "Alt":
                case "Shift":
                case "AltGraph":
                case "Meta":
                    return false;
            }
            // The search box input, or an element directly inside it, does not count as a text
            // field here, so arrows, Tab and Enter still drive results while typing a query.
            bool inputFocused = IsFocusedInTextField();
            if (inputFocused)
            {
                // Checked on the focused element and on its direct parent only.
                bool activeInputIsSearch = document.activeElement.classList.contains("search-box-input");
                if (!activeInputIsSearch && document.activeElement.parentElement is not null)
                {
                    activeInputIsSearch = document.activeElement.parentElement.classList.contains("search-box-input");
                }
                if (activeInputIsSearch)
                {
                    inputFocused = false;
                }
            }
            // Space is normalized from the physical code, so the Space case also matches when the
            // key value differs, for example under another layout.
            switch (e.code == "Space" ? "Space" : e.key)
            {
                case "ArrowUp":
                case "w":
                    // Letter keys act as arrows only when nothing is being typed; in the search
                    // box or a field they fall through to the reset at the end.
                    if (e.key == "w" && (fromSearchBox || inputFocused)) break;
                    if (!arrowModifierPressed && !inputFocused && TryHandleMove(MoveDirection.Up))
                    {
                        return True(e, false);
                    }
                    break;
                case "ArrowDown":
                case "s":
                    if (e.key == "s" && (fromSearchBox || inputFocused)) break;
                    if (!arrowModifierPressed && !inputFocused && TryHandleMove(MoveDirection.Down))
                    {
                        return True(e, false);
                    }
                    break;
                case "ArrowLeft":
                case "a":
                    if (e.key == "a" && (fromSearchBox || inputFocused)) break;
                    if (!arrowModifierPressed && !inputFocused && TryHandleMove(MoveDirection.Left))
                    {
                        return True(e, false);
                    }
                    // Reached when no move happened; only Alt alone with the real left arrow goes
                    // back in the sidebar history, so the letter a never triggers it.
                    if (e.ctrlKey == false && e.altKey == true && e.shiftKey == false && e.key == "ArrowLeft")
                    {
                        App.Sidebar.GoBack();
                        return True(e, false);
                    }
                    break;
                case "ArrowRight":
                case "d":
                    if (e.key == "d" && (fromSearchBox || inputFocused)) break;
                    if (!arrowModifierPressed && !inputFocused && TryHandleMove(MoveDirection.Right))
                    {
                        return True(e, false);
                    }
                    // Alt alone goes forward here; this branch also matches the d key pressed with
                    // Alt.
                    if (e.ctrlKey == false && e.altKey == true && e.shiftKey == false)
                    {
                        App.Sidebar.GoForward();
                        return True(e, false);
                    }
                    break;
                case "Backspace":
                    {
                        // Ctrl or Alt with Backspace, without Shift and outside any text field,
                        // closes an open preview first and only goes back in history when none is
                        // open.
                        if (fromSearchBox == false && inputFocused == false)
                        {
                            if ((e.ctrlKey == true || e.altKey == true) && e.shiftKey == false)
                            {
                                if (NodePreview.TryGetCurrent(out var owner))
                                {
                                    NodePreview.CloseAny(owner);
                                    return True(e, false);
                                }
                                App.Sidebar.GoBack();
                                return True(e, false);
                            }
                        }
                    }
                    break;
                case "Home":
                    if (!arrowModifierPressed && !inputFocused && TryHandleMove(MoveDirection.First))
                    {
                        return True(e, false);
                    }
                    break;
                case "End":
                    if (!arrowModifierPressed && !inputFocused && TryHandleMove(MoveDirection.LastSoFar))
                    {
                        return True(e, false);
                    }
                    break;
                case "PageUp":
                    if (!arrowModifierPressed && !inputFocused && TryHandleMove(MoveDirection.PreviousPage))
                    {
                        return True(e, false);
                    }
                    break;
                case "PageDown":
                    if (!arrowModifierPressed && !inputFocused && TryHandleMove(MoveDirection.NextPage))
                    {
                        return True(e, false);
                    }
                    break;
                case "Tab":
                    if (!arrowModifierPressed && !inputFocused)
                    {
                        if (_activeRenderedHitFromModal is not null)
                        {
                            // Commands flagged as opening a node are left out for a modal hit,
                            // since that hit is already shown in the modal.
                            ShowCommandsSearch(_activeRenderedHitFromModal.GetCommands().Where(c => c.IsOpenNode == false).ToArray(), _activeRenderedHitFromModal);
                            return True(e, true);
                        }
                        if (_activeRenderedHit is not null)
                        {
                            ShowCommandsSearch(_activeRenderedHit.GetCommands().ToArray(), _activeRenderedHit);
                            return True(e, true);
                        }
                    }
                    break;
                case "Enter":
                    if (!arrowModifierPressed && !inputFocused)
                    {
                        // With a modal hit selected, Enter is consumed without any action here, so
                        // it does not also trigger the page hit behind the modal.
                        if (_activeRenderedHitFromModal is not null)
                        {
                            return True(e, true);
                        }

                        // The page hit is opened only if it was selected by keyboard and has an
                        // Enter action; a hit selected another way lets Enter fall through.
                        if (_activeRenderedHit is not null && _activeRenderedHit.OnEnter is not null && _activeRenderedHit.IsActive == ActivatedBy.Keyboard)
                        {
                            _activeRenderedHit.OnEnter();
                            return True(e, true);
                        }
                    }
                    break;
                case "t":
                    if ((e.ctrlKey || e.metaKey) && e.shiftKey == false)
                    {
                        ShowCommandsSearch(_appCommands);
                        return True(e, true);
                    }
                    break;
                case "n":
                    if ((e.ctrlKey || e.metaKey) && e.shiftKey == false)
                    {
                        var receivers = App.InterfaceSettings.GetEmailTasksForSending();
                        if (App.IsDesktopApp && App.InterfaceSettings.EnableInbox && receivers.Any())
                        {
                            // With one receiver the new mail opens directly; with several, a
                            // command list is shown with one entry per receiver.
                            if (receivers.Length == 1)
                            {
                                API.Desktop.OpenNewEmailTo(receiver: receivers.First().Key).FireAndForget();
                                return True(e, true);
                            }
                            // Each entry gets the shortcut text s+1, s+2 and so on from its
                            // zero-based index plus one.
                            ShowCommandsSearch(receivers.Select((kv, c) => new CommandDefinition(T.t($"New mail ({kv.Value})"), $"s+{c + 1}", UIcons.settingsCog, () => API.Desktop.OpenNewEmailTo(receiver: kv.Key).FireAndForget())).ToArray());
                            return True(e, true);
                        }
                    }
                    break;

                case "m":
                    if ((e.ctrlKey || e.metaKey) && e.shiftKey == false)
                    {
                        if (App.InterfaceSettings.EnableNotes)
                        {
                            // Only available when notes are enabled; otherwise the key falls
                            // through to the reset.
                            Router.Navigate("#/notes/new", silent: true);
                            return True(e, true);
                        }
                    }
                    break;
                case "k":
                    if ((e.ctrlKey || e.metaKey) && e.shiftKey == false)
                    {
                        if (_activeRenderedHitFromModal is not null)
                        {
                            ShowCommandsSearch(_activeRenderedHitFromModal.GetCommands().Where(c => c.IsOpenNode == false).ToArray(), _activeRenderedHitFromModal);
                        }
                        else
                        if (_activeRenderedHit is not null)
                        {
                            ShowCommandsSearch(_activeRenderedHit.GetCommands().ToArray(), _activeRenderedHit);
                        }
                        else
                        {
                            ShowCommandsSearch(_appCommands);
                        }
                        return True(e, true);
                    }
                    // Without modifiers, k selects the next result and j the previous one, but
                    // never while typing in the search box or a field.
                    if (!arrowModifierPressed && !fromSearchBox && !inputFocused && TryHandleMove(MoveDirection.Next))
                    {
                        return True(e, false);
                    }
                    break;
                case "j":
                    if (!arrowModifierPressed && !fromSearchBox && !inputFocused && TryHandleMove(MoveDirection.Previous))
                    {
                        return True(e, false);
                    }
                    break;
                case "/":
                    if (_activeSearchBox != null && !fromSearchBox && !inputFocused)
                    {
                        _activeSearchBox.Focus();
                        return True(e, false);
                    }
                    break;
                case "Escape":
                    if (NodePreview.TryGetCurrent(out var o))
                    {
                        NodePreview.CloseAny(o);
                        return True(e, false);
                    }
                    break;
                case "Space":
                case " ":
                    // Ctrl+Space opens the search as a modal only outside Electron; if that modal
                    // is already open it returns false before the reset below, so the current
                    // selection stays.
                    if (!ElectronBridge.IsRunningOnElectron() && e.ctrlKey && !e.altKey && !e.metaKey)
                    {
                        if (TryOpenModalSearchBox())
                        {
                            return True(e, true);
                        }
                        return false;
                    }
                    break;
            }

            // Reached for every key nothing consumed: the repeat filter is turned off and the
            // selected hit is dropped, which also puts the hints back to App.
            _ignoreEventWatch = null;
            _lastKeyHandled = null;
            ClearSelectedHit();
            return false;
        }

        static Modal _searchBoxAsModal = null;
        /// <summary>
        /// Returns false when a search modal is already open, so at most one exists at a time; the
        /// field is reset when it hides, which allows the next one.
        /// </summary>
        public static bool TryOpenModalSearchBox()
        {
            if (_searchBoxAsModal != null) return false;
            _searchBoxAsModal = UI.Modal().Class("search-box-as-modal");
            var searchBox = new SearchBoxComponent(null, false, sr =>
            {
                _searchBoxAsModal.Hide();
                Router.Navigate(DefaultRoutes.SearchFor(sr));
            }, null, () => _searchBoxAsModal.Hide(), _searchBoxAsModal);
            _searchBoxAsModal.Width(800.px()).Height(56.px()).NoContentPadding().NoHeader().NoFooter().NoAnimation().LightDismiss().Content(searchBox.S());
            _searchBoxAsModal.Show();
            // Registered after Show, so this reset runs for any way of hiding, including light
            // dismiss and the search box's own close callback.
            _searchBoxAsModal.OnHide(_ =>
            {
                _searchBoxAsModal = null;
            });
            return true;
        }

        /// <summary>
        /// Unmarks the current hit, forgets it and redraws the App hints.
        /// </summary>
        static void ClearSelectedHit()
        {
            if (_activeRenderedHit != null)
                _activeRenderedHit.IsActive = ActivatedBy.NotActive;
            _activeRenderedHit = null;
            UpdateInfoBox(InfoBoxMode.App);
        }

        /// <summary>
        /// Lets a renderer check whether the selected hit belongs to the list it has rendered.
        /// </summary>
        internal static bool IsActiveHitIn(List<RenderedSearchResult> allSearchHitsRenderedSoFar)
        {
            return _activeRenderedHit != null && allSearchHitsRenderedSoFar.Contains(_activeRenderedHit);
        }

        /// <summary>
        /// Shows the commands either as a filterable palette (keyboard source) or as a context menu
        /// at the mouse position (any other source, which then needs sourceEvent). Does nothing for
        /// an empty list.
        /// </summary>
        public static void ShowCommandsSearch(IList<CommandDefinition> commands, RenderedSearchResult activeRenderedHit = null, ContextMenuSource source = ContextMenuSource.Keyboard, Event sourceEvent = null)
        {
            if (commands.Count == 0) return;

            // Captured before the modal takes focus, so closing the palette can return focus there
            // if that element is still mounted.
            var previousActiveElement = document.activeElement.As<HTMLElement>();
            List<CommandDefinition> orderedCommands = new();

            var content = UI.VStack().WS().HS();

            var search = UI.HStack().WS().AlignItemsCenter().Class("commands-search");
            var commandsStack = UI.VStack().WS().H(10).Grow();
            var searchBox = UI.TextBox().UnlockHeight()
                .SetPlaceholder(T.t("Type to search commands"))
                .W(10).Grow()
                .H(50)
                .NoBorder();
            var modal = UI.Modal().Class("commands-bar");
            bool closed = false;
            // Sets closed before hiding so the blur handler below stops pulling focus back into
            // the search box.
            var closeModal = () =>
            {
                closed = true;
                modal.Hide();
                if (previousActiveElement.IsMounted())
                {
                    previousActiveElement.focus();
                }
            };

            search.Add(UI.Icon(UIcons.search, size: TextSize.Small).TextCenter().W(32).ML(12).MR(12));
            search.Add(searchBox);
            content.Add(search);
            content.Add(commandsStack.H(10)
                             .Grow()
                             .ScrollY());


            // Set on each Tab keydown and cleared on keyup, so only the first keyup after a press
            // can run a command.
            bool isFirstTabKeyUp = true;
            searchBox.OnKeyDown((tb, e) =>
            {
                switch (e.key)
                {
                    case "ArrowUp":
                        {
                            // Arrow keys move the active mark through the visible list and wrap:
                            // Up from the first item goes to the last, and Down from the last goes
                            // to the first.
                            int index = orderedCommands.FindIndex(r => r.IsActive);
                            if (index > 0)
                            {
                                orderedCommands[index].IsActive = false;
                                orderedCommands[index - 1].IsActive = true;
                            }
                            else
                            {
                                if (index == 0)
                                    orderedCommands[0].IsActive = false;
                                orderedCommands.Last().IsActive = true;
                            }
                        }
                        break;
                    case "ArrowDown":
                        {
                            int index = orderedCommands.FindIndex(r => r.IsActive);
                            if (index < orderedCommands.Count - 1)
                            {
                                orderedCommands[index].IsActive = false;
                                orderedCommands[index + 1].IsActive = true;
                            }
                            else
                            {
                                orderedCommands.Last().IsActive = false;
                                orderedCommands[0].IsActive = true;
                            }
                        }
                        break;
                    case "Enter":
                        e.StopEvent();
                        var active = orderedCommands.FirstOrDefault(c => c.IsActive);
                        if (active != null)
                        {
                            active.RaiseClick();
                        }
                        break;
                    case "Tab":
                        // Tab is stopped on keydown so focus does not leave the box; the command
                        // runs on keyup instead.
                        isFirstTabKeyUp = true;
                        e.StopEvent();
                        break;
                    case "Escape":
                        e.StopEvent();
                        closeModal();
                        break;
                }
            });

            // Keeps focus in the search box until the palette is closed.
            searchBox.OnBlur((s, e) =>
            {
                if (closed == false)
                {
                    searchBox.Focus();
                }
            });

            // Remembers the last filtered term so keys that do not change the text, such as Shift,
            // skip the rebuild.
            string previousTerm = null;
            searchBox.OnKeyUp((tb, e) =>
            {
                switch (e.key)
                {
                    case "ArrowUp":
                    case "ArrowDown":
                    case "Enter":
                    case "Escape":
                        e.StopEvent();
                        return;
                    case "Tab":
                        e.StopEvent();
                        // Tab runs the active command only when a term has been typed.
                        if (isFirstTabKeyUp && !string.IsNullOrWhiteSpace(searchBox.Text))
                        {
                            var active = orderedCommands.FirstOrDefault(c => c.IsActive);
                            if (active != null)
                            {
                                active.RaiseClick();
                            }
                        }
                        isFirstTabKeyUp = false;
                        return;
                }

                string term = tb.Text.Trim();
                // The term is trimmed first, so adding a trailing space does not rebuild the list.
                if (previousTerm == term)
                {
                    return;
                }
                previousTerm = term;

                // Each command scores itself against the term; commands scoring zero or less are
                // hidden and unmarked.
                var lowerScores = commands.Select(cmd => (cmd, cmd.ScoreAgainst(term)));

                commandsStack.Clear();
                orderedCommands.Clear();
                bool first = true;
                // Highest score first; the first command shown becomes active, so Enter or Tab
                // picks the best match.
                foreach (var tuple in lowerScores.OrderByDescending(c => c.Item2))
                {
                    if (tuple.Item2 > 0)
                    {
                        commandsStack.Add(tuple.cmd);
                        orderedCommands.Add(tuple.cmd);
                        if (first)
                        {
                            tuple.cmd.IsActive = true;
                            first = false;
                        }
                        else
                        {
                            tuple.cmd.IsActive = false;
                        }
                    }
                    else
                    {
                        tuple.cmd.IsActive = false;
                    }
                }
            });

            // Each command is wired to close the palette after a click, and the list starts
            // unfiltered with the first command active.
            if (source == ContextMenuSource.Keyboard)
            {
                foreach (var command in commands)
                {
                    command.AfterClick = closeModal;
                    command.IsActive = false;
                    commandsStack.Add(command);
                    orderedCommands.Add(command);
                }
                commands[0].IsActive = true;
                // Height is 50 per command plus 50 for the search row plus 4; for example, 3
                // commands give 204 px, and 8 give 454, capped at 404.
                modal.Content(content).NoContentPadding().W(600).H(commands.Count * 50 + 50 + 4).MaxHeight(404.px()).LightDismiss();
                searchBox.Render().WhenMounted(() =>
                {
                    searchBox.Focus();
                });
                // 8 to account for padding
                modal.ShowAt(null, null, 8.px(), 8.px());
            }
            else
            {
                var menu = UI.ContextMenu();
                foreach (var command in commands)
                {
                    menu.Add(command.AsContextMenuItem());
                }
                int px = (int)sourceEvent.As<MouseEvent>().x;
                int py = (int)sourceEvent.As<MouseEvent>().y;
                // Shifts the menu left so 320 px fit inside the window; for example, x = 1100 in a
                // 1280 px window becomes 960.
                if (px + 320 > window.innerWidth)
                {
                    px = window.innerWidth - 320;
                }
                menu.ShowAt(px, py, 300);
                UI.StopEvent(sourceEvent);
            }
        }

        /// <summary>
        /// Asks the active renderer to move first; if it cannot, it activates the renderer at the
        /// matching position of the current area map. Returns whether anything moved.
        /// </summary>
        static bool TryHandleMove(MoveDirection moveDirection)
        {
            // An active renderer that is no longer mounted is forgotten before it is used.
            if(_activeSearchRenderer != null)
            {
                if(_activeSearchRenderer.IsMounted() == false)
                {
                    _activeSearchRenderer = null;
                }
            }

            if(_activeSearchRenderer != null)
            {
                if (_activeSearchRenderer.TryHandleMove(moveDirection, isModal: _activeRenderedHitFromModal != null))
                {
                    return true;
                }
            }
            // Each direction activates the neighbouring area at that position, unless it is the
            // renderer that just declined the move.
            if (TryGetActiveMap(out var activeMap))
            { 
                switch (moveDirection)
                {
                    case MoveDirection.Up:
                        if (activeMap.TryGetValue(SearchAreaPosition.Top, out var top) && top != _activeSearchRenderer)
                        {
                            top.Activate(ActivatedBy.Keyboard);
                            return true;
                        }
                        break;
                    case MoveDirection.Down:
                        if (activeMap.TryGetValue(SearchAreaPosition.Bottom, out var bottom) && bottom != _activeSearchRenderer)
                        {
                            bottom.Activate(ActivatedBy.Keyboard);
                            return true;
                        }
                        break;
                    case MoveDirection.Left:
                        if (activeMap.TryGetValue(SearchAreaPosition.Left, out var left) && left != _activeSearchRenderer)
                        {
                            left.Activate(ActivatedBy.Keyboard);
                            return true;
                        }
                        break;
                    case MoveDirection.Right:
                        if (activeMap.TryGetValue(SearchAreaPosition.Right, out var right) && right != _activeSearchRenderer)
                        {
                            right.Activate(ActivatedBy.Keyboard);
                            return true;
                        }
                        break;
                }
                // Down has a fallback: it tries the Full area, then Top, then Left, so focus can
                // enter the areas even when no Bottom area exists.
                switch (moveDirection)
                {
                    case MoveDirection.Down:
                        if (activeMap.TryGetValue(SearchAreaPosition.Full, out var max) && max != _activeSearchRenderer)
                        {
                            max.Activate(ActivatedBy.Keyboard);
                            return true;
                        }
                        else
                        if (activeMap.TryGetValue(SearchAreaPosition.Top, out var etop) && etop != _activeSearchRenderer)
                        {
                            etop.Activate(ActivatedBy.Keyboard);
                            return true;
                        }
                        else
                        if (activeMap.TryGetValue(SearchAreaPosition.Left, out var eleft) && eleft != _activeSearchRenderer)
                        {
                            eleft.Activate(ActivatedBy.Keyboard);
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the areas of the open preview when there is one, or the page areas otherwise;
        /// returns false when no live, mounted renderer remains. An open preview without registered
        /// areas returns false and does not use the page areas.
        /// </summary>
        static bool TryGetActiveMap(out Dictionary<SearchAreaPosition, SearchRenderer> map)
        {
            if (NodePreview.TryGetCurrent(out var uid))
            {
                if (_modalSearchAreas.TryGetValue(uid, out var modalSearchMap))
                {
                    map = Dereference(modalSearchMap);
                    return map.Any();
                }
                else
                {
                    map = null;
                    return false;
                }
            }
            else
            {
                map = Dereference(_visibleSearchAreas);
                return map.Any();
            }
        }
        /// <summary>
        /// Builds a snapshot of live renderers only, skipping entries that were collected or are
        /// unmounted; the stored map itself is not changed.
        /// </summary>
        private static Dictionary<SearchAreaPosition, SearchRenderer> Dereference(Dictionary<SearchAreaPosition, WeakRef<SearchRenderer>> visibleSearchAreas)
        {
            var map = new Dictionary<SearchAreaPosition, SearchRenderer>();
            foreach ((var position, var renderer) in visibleSearchAreas)
            {
                var sr = renderer.Deref();
                if (sr != null && sr.IsMounted())
                {
                    map[position] = sr;
                }
            }
            return map;
        }

        /// <summary>
        /// Drops all registered areas and the selected hit and forgets the active renderer; the
        /// active search box and modal hit are kept.
        /// </summary>
        internal static void ClearCurrent()
        {
            _visibleSearchAreas.Clear();
            _modalSearchAreas.Clear();
            ClearSelectedHit();
            _activeSearchRenderer = null;
        }

        #endregion

        #region for search box
        /// <summary>
        /// Set by the search box that currently owns keyboard focus; it is the target of the slash
        /// key and window refocus.
        /// </summary>
        static SearchBoxComponent _activeSearchBox;
        public static void SetActiveSearchBox(SearchBoxComponent searchBox)
        {
            _activeSearchBox = searchBox;
            UpdateInfoBox(InfoBoxMode.App);
            ClearSelectedHit();
        }

        public static void FocusOnActiveSearchBox()
        {
            if (_activeSearchBox != null)
                _activeSearchBox.Focus();
        }

        public static bool IsActiveSearchBox(SearchBoxComponent searchBox) => _activeSearchBox == searchBox;

        /// <summary>
        /// Only the registered box can unset itself, so a box unmounting late does not clear a
        /// newer one.
        /// </summary>
        public static void UnsetActiveSearchBox(SearchBoxComponent searchBox)
        {
            if (_activeSearchBox == searchBox)
            {
                _activeSearchBox = null;
                UpdateInfoBox(InfoBoxMode.App);
            }
        }
        #endregion

        #region for searchrenderer AND searchbox
        /// <summary>
        /// Renderer that receives moves first in TryHandleMove.
        /// </summary>
        static SearchRenderer _activeSearchRenderer;
        /// <summary>
        /// Hit selected on the page; used by Enter, Tab and Ctrl/⌘ K.
        /// </summary>
        static RenderedSearchResult _activeRenderedHit;
        /// <summary>
        /// Hit selected inside a modal; it takes precedence over the page hit for Tab and Ctrl/⌘ K.
        /// </summary>
        static RenderedSearchResult _activeRenderedHitFromModal;

        /// <summary>
        /// A hit owned by a different renderer is unmarked; ClearSelectedHit then forgets the hit
        /// in every case.
        /// </summary>
        public static void SetActiveRenderer(SearchRenderer searchRenderer)
        {
            if (_activeRenderedHit != null && _activeRenderedHit.Owner != searchRenderer)
                _activeRenderedHit.IsActive = ActivatedBy.NotActive;

            _activeSearchRenderer = searchRenderer;
            ClearSelectedHit();
        }

        public static bool IsActiveRenderer(SearchRenderer searchRenderer) => _activeSearchRenderer == searchRenderer;

        /// <summary>
        /// Moves the selection to the given hit, unmarking any other hit, and makes its renderer
        /// the active one.
        /// </summary>
        public static void SetActiveHit(SearchRenderer searchRenderer, RenderedSearchResult renderedHit, ActivatedBy selectedBy)
        {
            if (_activeRenderedHit != null && _activeRenderedHit != renderedHit)
                _activeRenderedHit.IsActive = ActivatedBy.NotActive;

            _activeSearchRenderer = searchRenderer;
            _activeRenderedHit = renderedHit;
            _activeRenderedHit.IsActive = selectedBy;
        }

        /// <summary>
        /// Also redraws the hints at a fresh z-index so they show above the modal.
        /// </summary>
        public static void SetModalActiveHit(RenderedSearchResult renderedHit)
        {
            _activeRenderedHitFromModal = renderedHit;
            EnsureInfoBoxIsAbove();
        }
        public static void UnsetModalActiveHit(RenderedSearchResult renderedHit)
        {
            if (_activeRenderedHitFromModal == renderedHit)
            {
                _activeRenderedHitFromModal = null;
            }
            EnsureInfoBoxIsAbove();
        }


        /// <summary>
        /// Stores the renderer weakly under its position, either in the page map or in the map of
        /// the given preview.
        /// </summary>
        public static void RegisterSearchArea(SearchRenderer searchRenderer, SearchAreaPosition position, UID128 modalOwner = null)
        {
            Dictionary<SearchAreaPosition, WeakRef<SearchRenderer>> currentMap;

            // determine current hand
            if (UID128.IsNull(modalOwner) == false)
            {
                // The map for a preview is created the first time one of its areas registers.
                if (!_modalSearchAreas.TryGetValue(modalOwner, out currentMap))
                {
                    currentMap = new Dictionary<SearchAreaPosition, WeakRef<SearchRenderer>>();
                    _modalSearchAreas[modalOwner] = currentMap;
                }
            }
            else
            {
                currentMap = _visibleSearchAreas;
            }

            // clear the others if needed, ie: incompatible searchAreas
            switch (position)
            {
                // A side area cannot coexist with Top, Bottom or Full, so those are removed; Left
                // and Right may both stay.
                case SearchAreaPosition.Left:
                    currentMap[position] = new(searchRenderer);
                    currentMap.Remove(SearchAreaPosition.Top);
                    currentMap.Remove(SearchAreaPosition.Bottom);
                    currentMap.Remove(SearchAreaPosition.Full);
                    break;
                case SearchAreaPosition.Right:
                    currentMap[position] = new(searchRenderer);
                    currentMap.Remove(SearchAreaPosition.Top);
                    currentMap.Remove(SearchAreaPosition.Bottom);
                    currentMap.Remove(SearchAreaPosition.Full);
                    break;
                case SearchAreaPosition.Top:
                    currentMap[position] = new(searchRenderer);
                    currentMap.Remove(SearchAreaPosition.Left);
                    currentMap.Remove(SearchAreaPosition.Right);
                    currentMap.Remove(SearchAreaPosition.Full);
                    break;
                case SearchAreaPosition.Bottom:
                    currentMap[position] = new(searchRenderer);
                    currentMap.Remove(SearchAreaPosition.Left);
                    currentMap.Remove(SearchAreaPosition.Right);
                    currentMap.Remove(SearchAreaPosition.Full);
                    break;
                // Full replaces every other position in the map.
                case SearchAreaPosition.Full:
                    currentMap.Clear();
                    currentMap[SearchAreaPosition.Full] = new(searchRenderer);
                    break;
            }
            // The map just used is kept even if its preview does not report as open yet.
            CleanupModals(modalOwner);
        }

        /// <summary>
        /// Removes collected page entries, then drops the area maps of every preview that is no
        /// longer open, except the given one.
        /// </summary>
        private static void CleanupModals(UID128 except)
        {
            foreach (var position in _visibleSearchAreas.Keys.ToArray())
            {
                if (_visibleSearchAreas[position].Deref() is null)
                {
                    _visibleSearchAreas.Remove(position);
                }
            }

            // Keys are copied to an array so entries can be removed while iterating.
            foreach (var uid in _modalSearchAreas.Keys.ToArray())
            {
                if (uid != except && NodePreview.IsOpen(uid) == false)
                {
                    _modalSearchAreas.Remove(uid);
                }
            }
        }

        #endregion
    }
}
