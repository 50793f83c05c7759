/*
 * Provides a picker for users and access groups. A text box sits inside a wrapping row, and typing
 * in it runs a debounced search whose results are shown in a floating panel appended to the body.
 * Chosen entries are known users, groups, or raw email addresses found by a regex. They are kept
 * in an observable list, and every change to that list rebuilds the chips in front of the text box
 * and notifies subscribers registered through OnSelected. Keydown handles navigation and picking
 * over the ordered result list, while keyup handles email capture and starting searches. Chips can
 * be dragged from one picker's list into another picker, using static fields that hold the drag
 * state. A per-search marker object makes sure only the newest search response is rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using H5;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Components.Nodes;
using Mosaik.FrontEnd.Components;
using Mosaik.Helpers;
using Tesserae;
using static H5.Core.dom;
using static H5.Core.es5;
using Mosaik.Schema;
using static Mosaik.UI;

namespace Mosaik.FrontEnd.Desktop
{
    using API = Mosaik.API; // namespace Mosaik.FrontEnd.API would hide Mosaik.API here
    using Keys = Mosaik.FrontEnd.Components.Keys; // the static Mosaik.UI.Keys would hide the type here
    /// <summary>
    /// Callers need only the fluent setters, Render, GetItems and OnSelected; everything else is
    /// internal wiring built in the constructor.
    /// </summary>
    public class UserOrGroupPicker : IComponent
    {
        /// <summary>
        /// Holds the chips followed by the text box. SetSelectedUsers replaces its children on
        /// every selection change, and it is also the drop target for dragged chips.
        /// </summary>
        private readonly Stack _searchBoxContainer;
        /// <summary>
        /// Root element returned by Render. When it leaves the DOM, the floating results panel is
        /// removed too.
        /// </summary>
        private readonly Stack _container;

        /// <summary>
        /// Identity token for the current search. Each search captures the object current at its
        /// start, and its results are applied only if this field still holds that same reference,
        /// so slower, older responses are discarded.
        /// </summary>
        private object _autocompleteMarker;
        /// <summary>
        /// Handle of the pending debounce timer in TriggerAutocomplete. It is cleared on every
        /// call, so only the last keystroke within 50 ms starts a search.
        /// </summary>
        private double _autocompleteTimeout = 0;
        /// <summary>
        /// Set by the observer of _autocompleteEntries: true once the list is non-empty, false once
        /// it empties. Enter, Tab and the arrow keys are handled only while it is true.
        /// </summary>
        private bool _autocompleteIsVisible;
        /// <summary>
        /// Cancelled and replaced at the start of every debounced search, so the previous request's
        /// token is signalled.
        /// </summary>
        private CancellationTokenSource _autocompleteCTS;

        /// <summary>
        /// Every change to this list, including each single Add while results stream in, regroups
        /// and redraws the whole results panel.
        /// </summary>
        private readonly ObservableList<AutocompleteItem> _autocompleteEntries;
        /// <summary>
        /// Entries in on-screen order (ungrouped first, then by group key). Arrow-key navigation
        /// indexes this list rather than _autocompleteEntries. It is refilled only while GroupItems
        /// is being enumerated.
        /// </summary>
        private readonly List<AutocompleteItem> _orderedAutocompleteEntries;

        /// <summary>
        /// One timer handle is shared by the show, hide and blur paths, so whichever of them was
        /// scheduled last is the one that runs.
        /// </summary>
        private double _timeoutShowHideAutocomplete;

        /// <summary>
        /// Used both for directory users and for raw addresses. A raw address has a null Node and
        /// an empty DisplayName, and AddUnknownContact checks for duplicates on Email.
        /// </summary>
        public class SelectedUserItem : SelectedItem
        {
            public string Email { get; }

            public SelectedUserItem(IComponent content, Node node, string email, string displayName) :
                base(content, node, displayName)
            {
                Email = email;
            }
        }

        /// <summary>
        /// Wraps one chip. Owner stays null while the chip is in the picker that created it. The
        /// drop handler sets it to the list that received the chip, and the remove closures fall
        /// back to their own picker's list when it is null.
        /// </summary>
        public class SelectedItem : IComponent
        {
            public Node Node { get; }
            public string DisplayName { get; }
            /// <summary>
            /// Assigned only by the drop handler in MakeDropTarget.
            /// </summary>
            internal ObservableList<SelectedItem> Owner { get; set; }

            private IComponent _content;

            public SelectedItem(IComponent content, Node node, string displayName)
            {
                _content = content;
                Node = node;
                DisplayName = displayName;
            }

            public HTMLElement Render() => _content.Render();
        }

        private readonly ObservableList<SelectedItem> _selectedUsers;
        private readonly TextBox _textBox;

        public HTMLElement Render() => _container.Render();

        /// <summary>
        /// One row in the results panel. Its highlighted state is stored as a CSS class on the
        /// rendered element, not in a field.
        /// </summary>
        private class AutocompleteItem : IComponent
        {
            private IComponent _content;

            private IComponent _selectKeys;

            public Action OnSelect { get; private set; }
            public Node Node { get; }
            public string GroupKey { get; }
            public string GroupKeyDisplayName { get; set; }

            /// <summary>
            /// The getter reads the class. Setting true shows the Enter/Tab hint, adds the class
            /// and scrolls the row into view. Setting false collapses the hint and removes the
            /// class.
            /// </summary>
            public bool IsSelected
            {
                get
                {
                    return _content.Render().classList.contains("rendered-search-result-active");
                }
                set
                {
                    var render = _content.Render();
                    if (value)
                    {
                        _selectKeys?.Show();
                        
                        render.classList.add("rendered-search-result-active");
                        // scrollIntoViewIfNeeded is a non-standard DOM method. If calling it
                        // throws, the standard scrollIntoView is used instead.
                        try
                        {
                            render.scrollIntoViewIfNeeded();
                        }
                        catch
                        {
                            render.scrollIntoView();
                        }
                    }
                    else
                    {
                        _selectKeys?.Collapse();

                        render.classList.remove("rendered-search-result-active");
                    }
                }
            }

            /// <summary>
            /// Wires click handling on both the key-hint strip and the whole row. Either one routes
            /// to OnSelect through the shared 25 ms timer.
            /// </summary>
            public AutocompleteItem(string groupKey, string groupKeyDisplayName, IComponent content, Node node, IComponent selectKeys, Action onSelect)
            {
                _content = content;
                _selectKeys = selectKeys;
                OnSelect = onSelect;
                Node = node;
                GroupKey = groupKey;
                GroupKeyDisplayName = groupKeyDisplayName;

                if (_selectKeys != null)
                {
                    var selectKeysRendered = _selectKeys.Render();
                    // Mousedown is stopped on the hint strip and on the row. Selection is driven
                    // by click only.
                    selectKeysRendered.onmousedown += e => e.StopEvent();
                    selectKeysRendered.onclick += e =>
                    {
                        if (OnSelect != null)
                        {
                            e.StopEvent();
                            // Because every item shares the static timer handle, a click handled
                            // by both the hint strip and the enclosing row, or several clicks
                            // within 25 ms, ends in a single OnSelect call.
                            window.clearTimeout(_triggerOnce);
                            _triggerOnce = window.setTimeout((_) => OnSelect(), 25);
                        }
                    };
                }

                var renderedContent = _content.Render();
                renderedContent.onmousedown += e => e.StopEvent();
                renderedContent.onclick += e =>
                {
                    if (OnSelect != null)
                    {
                        e.StopEvent();
                        window.clearTimeout(_triggerOnce);
                        _triggerOnce = window.setTimeout((_) => OnSelect(), 25);
                    }
                };
            }

            /// <summary>
            /// Static, so it is shared by every item of every picker on the page.
            /// </summary>
            static double _triggerOnce;

            public HTMLElement Render() => _content.Render();
        }

        /// <summary>
        /// Builds the view, then attaches the list observers, focus and blur handling, keyboard,
        /// paste and mount hooks. The search box must exist before the observer that positions the
        /// panel runs.
        /// </summary>
        public UserOrGroupPicker()
        {
            _textBox = UI
                      .TextBox("")
                      .Id("contacts-picker")
                      .Grow(1)
                      .H(36)
                      .UnlockHeight()
                      .NoBorder()
                      .Medium()
                      .PR(8)
                      .NoSpellCheck();

            _searchBoxContainer = UI
                                 .HStack()
                                 .Id("contact-picker-container")
                                 .WS()
                                 .MinHeight(41.px())
                                 .Wrap()
                                 .AlignItemsCenter()
                                 .P(2)
                                 .Children(_textBox);
            _searchBoxContainer.Class("embedded-contact-picker");
            // Starts collapsed and is never added to _container. It is appended to
            // ElectronBridge.Body when results appear and removed when they are gone, so it floats
            // over surrounding content.
            var resultsContainer = UI
                                  .VStack()
                                  .Id("contact-picker-results-container")
                                  .WS()
                                  .Margin(10.px())
                                  .P(2)
                                  .Collapse()
                                  .MaxHeight(300.px())
                                  .ScrollY();

            _autocompleteEntries = new ObservableList<AutocompleteItem>();
            _orderedAutocompleteEntries = new List<AutocompleteItem>();
            // Runs on every later change to the result list, never for its initial empty state.
            _autocompleteEntries.ObserveFutureChanges(items =>
            {
                var rce = resultsContainer.Render();
                // Children enumerates GroupItems, and that enumeration also rebuilds
                // _orderedAutocompleteEntries as a side effect.
                resultsContainer.Children((GroupItems(items)));

                if (items.Count > 0)
                {
                    // Places the panel just below the search box, shifted left by the 10px margin.
                    // For a box with top 100, height 41, left 50 and width 400, the panel gets top
                    // 141px, left 40px and width 400px.
                    var bounds = _searchBoxContainer.Render().getBoundingClientRect().As<DOMRect>();
                    rce.style.top = (bounds.top + bounds.height) + "px";
                    rce.style.left = (bounds.left - 10) + "px";
                    rce.style.width = (bounds.width) + "px";

                    // Showing is delayed by 50 ms. Clearing first cancels a pending hide, for
                    // example the one queued when TriggerAutocomplete cleared the list just before
                    // new results arrived.
                    window.clearTimeout(_timeoutShowHideAutocomplete);
                    _timeoutShowHideAutocomplete = window.setTimeout((_) =>
                    {
                        if (!rce.IsMounted())
                        {
                            ElectronBridge.Body.appendChild(resultsContainer.Render());
                            resultsContainer.Show();
                        }
                        
                        // The z-index is recomputed on every show so the panel sits above the
                        // current layer, and focus returns to the text box.
                        rce.style.zIndex = Layers.AboveCurrent();
                        _textBox.Focus();
                    }, 50);
                    // Set immediately, even though the panel is mounted only after the 50 ms
                    // timer, so keys pressed in between already navigate.
                    _autocompleteIsVisible = true;

                    foreach (var entry in items)
                    {
                        double x = 0;
                        double y = 0;
                        var render = entry.Render();
                        // Records where the pointer entered this row so the move handler can
                        // measure how far it has travelled since.
                        render.onmouseenter += e =>
                        {
                            var m = e.As<MouseEvent>();
                            x = m.x;
                            y = m.y;
                        };
                        
                        render.onmousemove += e =>
                        {
                            if (entry.IsSelected) return;
                            var m = e.As<MouseEvent>();
                            // For example, entering at (100,50) and moving to (103,54) gives
                            // 9+16=25, which does not change the highlight, while (104,54) gives
                            // 32 and moves the highlight here.
                            var dx = x - m.x;
                            var dy = y - m.y;
                            
                            // Need more than 5px of movement to change selection, we want to be sure that the user
                            // moved with the mouse onto an item.
                            if (dy*dy + dx*dx > 25)
                            {
                                foreach (var i in _autocompleteEntries.Value)
                                    i.IsSelected = i == entry;
                            }
                        };
                        
                        // Leaving a row clears its highlight, so Enter or Tab then selects nothing
                        // until another row is highlighted.
                        render.onmouseleave += e =>
                        {
                            entry.IsSelected = false;
                        };
                    }
                }
                else
                {
                    // An empty list removes the panel after 50 ms. A show scheduled before then
                    // cancels the removal.
                    window.clearTimeout(_timeoutShowHideAutocomplete);
                    _timeoutShowHideAutocomplete = window.setTimeout((_) =>
                    {
                        if (rce.IsMounted())
                            rce.remove();
                    }, 50);
                    _autocompleteIsVisible = false;
                }
            });

            _selectedUsers = new ObservableList<SelectedItem>();
            // Each change to the selection rebuilds the chip row.
            _selectedUsers.ObserveFutureChanges(items => { SetSelectedUsers(items); });

            _container = UI
                        .VStack()
                        .Children(_searchBoxContainer);

            // Lets chips dragged from any picker, this one included, be dropped onto the search
            // box.
            MakeDropTarget(_searchBoxContainer);

            // The panel lives in the body, outside this component, so it has to be removed
            // explicitly when the picker leaves the DOM.
            DomObserver.WhenRemoved(_container.Render(), () =>
            {
                var rce = resultsContainer.Render();
                if (rce.IsMounted()) rce.remove();
            });

            // On blur, any complete address left in the box is turned into a chip, and the panel
            // is removed 100 ms later unless a later show cancels that timer.
            _textBox = _textBox.OnBlur((tb, __) =>
            {
                TryCaptureEmails(fromOnBlur: true);

                window.clearTimeout(_timeoutShowHideAutocomplete);
                _timeoutShowHideAutocomplete = window.setTimeout((___) =>
                {
                    var rce = resultsContainer.Render();
                    if (rce.IsMounted())
                        rce.remove();
                }, 100);
            });

            // Keydown handles navigation and picking, and keyup handles email capture and
            // searching. An Enter therefore first picks the highlighted row here, and then
            // TryCaptureEmails runs on keyup.
            _textBox = _textBox.OnKeyDown((tb, e) =>
            {
                if (e.key == "Enter" || e.key == "Tab")
                {
                    if (_autocompleteIsVisible)
                    {
                        // If no row is highlighted, the event is not stopped, so Tab moves focus
                        // as usual.
                        var selected = _autocompleteEntries.Value.FirstOrDefault(i => i.IsSelected);
                        if (selected != null && selected.OnSelect != null)
                        {
                            selected.OnSelect();
                            e.StopEvent();
                            _textBox.Focus();
                        }
                    }
                }
                else if (e.key == "Backspace")
                {
                    // Backspace with the caret at position 0 and no text selected removes the last
                    // chip instead of editing text. With chips [A, B] and an empty box, B is
                    // removed.
                    if (_selectedUsers.Count > 0)
                    {
                        // The text box renders a wrapper element; the input element is its first
                        // child.
                        var element = _textBox.Render().As<HTMLElement>().firstElementChild.As<HTMLInputElement>();
                        if (element.selectionStart == 0 && element.selectionEnd == 0)
                        {
                            e.StopEvent();
                            _selectedUsers.RemoveAt(_selectedUsers.Count - 1);
                            _autocompleteEntries.Clear();
                            if (!string.IsNullOrWhiteSpace(tb.Text))
                            {
                                TriggerAutocomplete(tb.Text);
                            }
                            _textBox.Focus();
                        }
                    }
                }
                else if (e.key == "Escape")
                {
                    // Escape is stopped only while results exist, so otherwise it still reaches
                    // outer handlers.
                    if (_autocompleteEntries.Any())
                    {
                        e.StopEvent();
                        CloseAutocomplete();
                    }
                }
                else if (e.key == "ArrowUp")
                {
                    if (_autocompleteIsVisible)
                    {
                        var items = _orderedAutocompleteEntries;
                        // Up wraps around. With three rows and none highlighted, row 0 is
                        // highlighted. From row 0 the index becomes -1, which highlights the last
                        // row.
                        var selectedIndex = items.FindIndex(a => a.IsSelected);
                        if (selectedIndex == -1) 
                            selectedIndex = 0;
                        else 
                            selectedIndex--;
                            
                        items.ForEach(ae => ae.IsSelected = false);
                        if (selectedIndex < 0)
                            items.Last().IsSelected = true;
                        else
                            items[selectedIndex].IsSelected = true;

                        e.StopEvent();
                    }
                }
                else if (e.key == "ArrowDown")
                {
                    if (_autocompleteIsVisible)
                    {
                        var items = _orderedAutocompleteEntries;
                        // Down wraps around. With three rows and row 2 highlighted, the index
                        // becomes 3, which is past the end, so row 0 is highlighted.
                        var selectedIndex = items.FindIndex(a => a.IsSelected);
                        if (selectedIndex == -1) 
                            selectedIndex = 0;
                        else 
                            selectedIndex++;
                        
                        items.ForEach(ae => ae.IsSelected = false);
                        if (selectedIndex >= _orderedAutocompleteEntries.Count)
                            items.First().IsSelected = true;
                        else
                            items[selectedIndex].IsSelected = true;

                        e.StopEvent();
                    }
                }
            });

            // When the paste event fires, the pasted text is not yet in the input, so capture runs
            // 50 ms later.
            var paste = _textBox.Render();
            paste.onpaste += (e) =>
            {
                window.setTimeout((_) =>
                {
                    TryCaptureEmails(false);
                }, 50);
            };
            
            // Enter, Space and Tab try to capture addresses, and the event is stopped only when
            // one was found. Every other key except Escape and the arrows requests a search, which
            // TriggerAutocomplete skips when the text is unchanged.
            _textBox = _textBox
                      .OnKeyUp((tb, e) =>
                       {
                           if (e.key == "Enter")
                           {
                               if (TryCaptureEmails(false))
                                   e.StopEvent();
                           }
                           else if (e.key == " ")
                           {
                               if (TryCaptureEmails(false))
                                   e.StopEvent();
                           }
                           else if (e.key == "Tab")
                           {
                               if (TryCaptureEmails(false))
                                   e.StopEvent();
                           }
                           else
                           {
                               // Returning here keeps Escape from scheduling a search that would
                               // reopen the panel it just closed.
                               if (e.key == "Escape")
                               {
                                   return;
                               }
                               if (e.key == "ArrowUp")
                               {
                                   if (_autocompleteIsVisible)
                                   {
                                       e.StopEvent();
                                   }
                               }
                               else if (e.key == "ArrowDown")
                               {
                                   if (_autocompleteIsVisible)
                                   {
                                       e.StopEvent();
                                   }
                               }
                               else
                               {
                                   TriggerAutocomplete(tb.Text);
                               }
                           }
                       });

            // Moves focus to the text box as soon as the picker is mounted.
            DomObserver.WhenMounted(_container.Render(), () =>
            {
                Focus();
            });
        }


        private bool TryCaptureEmails(bool fromOnBlur)
        {
            var text = _textBox.Text;
            // A cheap check that avoids running the regex on text with no at sign.
            if (text.Contains("@"))
            {
                MatchCollection matches =
                    Regex.Matches(
                            text,
                            @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*",
                            RegexOptions.IgnoreCase);

                var foundAny = false;
                foreach (Match m in matches)
                {
                    AddUnknownContact(m.Value.ToLower());
                    foundAny = true;
                }

                if (foundAny)
                {
                    _textBox.Text = "";

                    // When coming from blur, the focus has already been lost, so there is no need to focus it again.
                    if (!fromOnBlur)
                    {
                        _textBox.Focus();
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a snapshot array, so later changes to the selection do not affect it.
        /// </summary>
        public SelectedItem[] GetItems() => _selectedUsers.Value.ToArray();

        /// <summary>
        /// A lazy iterator. Entries with a null or empty group key come first, then each group in
        /// ascending key order under a header built from its first entry's GroupKeyDisplayName. For
        /// example, users under key "1" appear before teams under key "2". The second loop skips
        /// the empty-key group because its entries were already yielded.
        /// </summary>
        private IEnumerable<IComponent> GroupItems(IReadOnlyList<AutocompleteItem> items)
        {
            _orderedAutocompleteEntries.Clear();
            foreach (var entry in items.Where(i => String.IsNullOrEmpty(i.GroupKey)))
            {
                _orderedAutocompleteEntries.Add(entry);
                yield return entry;
            }
            foreach (var group in items.GroupBy(g => g.GroupKey).OrderBy(g => g.Key))
            {
                if (string.IsNullOrEmpty(group.Key)) continue;
                yield return UI.TextBlock(group.TryGetFirst(out var first) ? first.GroupKeyDisplayName : "")
                             .Tiny().Secondary().PL(10).PT(16);
                foreach (var entry in group)
                {
                    _orderedAutocompleteEntries.Add(entry);
                    yield return entry;
                }
            }
        }

        /// <summary>
        /// Does nothing if the document has focus and the text box is already the active element.
        /// Otherwise it shows the container and focuses the box.
        /// </summary>
        public void Focus()
        {
            if (document.hasFocus() && document.activeElement == _textBox.Render()) return;
            _container.Show();
            _textBox.Focus();
        }

        public UserOrGroupPicker TabIndex(int tabIndex)
        {
            _textBox.TabIndex(tabIndex);
            return this;
        }

        public UserOrGroupPicker Placeholder(string placeholderText)
        {
            _textBox.Placeholder = (placeholderText);
            return this;
        }

        /// <summary>
        /// Clears the text and results and resets _lastAutocomplete to the now-empty text. Existing
        /// chips are kept, and the given UIDs are loaded asynchronously and appended as chips
        /// without opening the panel.
        /// </summary>
        public UserOrGroupPicker SetInitialSelected(UID.UID128[] uids)
        {
            _textBox.Text = "";
            _autocompleteEntries.Clear();
            _lastAutocomplete = _textBox.Text;

            if (uids != null && uids.Any())
            {
                DoRender(uids).FireAndForget();
            }

            return this;
        }

        /// <summary>
        /// Fetches all the given nodes in one query and adds each as a chip in result order. A node
        /// that is neither a user nor a group makes RenderNode throw.
        /// </summary>
        private async Task DoRender(UID.UID128[] users)
        {
            var results = await API.Query.StartAt(users).TakeAll().GetAsync(false);
            foreach (var node in results.Nodes)
            {
                RenderNode(node, null, addToActiveDirectly: true);
            }
        }

        public UserOrGroupPicker AppendToSearchBox(IComponent component)
        {
            _searchBoxContainer.Add(component);

            return this;
        }

        /// <summary>
        /// Clearing the list fires the observer, which hides the panel and resets the visibility
        /// flag.
        /// </summary>
        private void CloseAutocomplete()
        {
            _autocompleteEntries.Clear();
        }

        /// <summary>
        /// Text of the last search whose results were applied, so keys that do not change the text
        /// (Shift, for example) trigger no new search.
        /// </summary>
        string _lastAutocomplete = "";
        /// <summary>
        /// Debounces by 50 ms. When the timer fires, it cancels the previous request, creates a new
        /// token source and marker, and clears the current results before starting the search.
        /// </summary>
        private void TriggerAutocomplete(string text)
        {
            if (_lastAutocomplete == text) return;

            window.clearTimeout(_autocompleteTimeout);
            _autocompleteTimeout = window.setTimeout((_) =>
            {
                if (_autocompleteCTS != null)
                {
                    _autocompleteCTS.Cancel();
                }

                _autocompleteCTS = new CancellationTokenSource();

                var marker = new object();
                _autocompleteMarker = marker;
                _autocompleteEntries.Clear();
                DoAutocompleteSearchFor(text, marker).FireAndForget();
            }, 50);
        }

        /// <summary>
        /// Searches users and access groups for the text. Already-selected nodes and the ignored
        /// UIDs are excluded, results are sorted by query score, and at most 25 are returned.
        /// Results are applied only if the marker is still current, and each one goes through
        /// RenderNode and RenderResult into _autocompleteEntries.
        /// </summary>
        private async Task DoAutocompleteSearchFor(string text, object marker)
        {
            // Raw-address chips have no Node and are therefore not excluded.
            var excludeUIDs = _selectedUsers.Value
                .Where(c => c.Node != null)
                .Select(c => c.Node.UID);

            if (_ignoredNodes != null)
            {
                excludeUIDs = excludeUIDs.Union(_ignoredNodes);
            }

            var request = new SearchRequest("")
                         .WithQuery(text)
                         .SetBeforeTypesFacet("_User", "_AccessGroup")
                         .WithExcludeUIDs(excludeUIDs.ToArray())
                         .WithSortMode(SortModeEnum.QueryScore);
            const int itemsCount = 25;
            var results = await API.Search.SearchAsync(
                request,
                0, itemsCount,
                _autocompleteCTS.Token);

            // A newer search has replaced the marker if these differ, and in that case the
            // response is dropped.
            if (_autocompleteMarker == marker)
            {
                _lastAutocomplete = text;
                if (results.Results.Length > 0)
                {
                    RegExp highlightPattern = null;

                    if (!string.IsNullOrWhiteSpace(results.Highlight))
                    {
                        // The server-supplied highlight string is used directly as a JavaScript
                        // regex with global, multiline and case-insensitive flags.
                        highlightPattern = new RegExp(results.Highlight, "gmi");
                    }

                    foreach (var result in results.Results)
                    {
                        RenderNode(result.Node, highlightPattern);
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds a semibold text block with matches of the pattern highlighted.
        /// </summary>
        private TextBlock GetTitle(string text, RegExp highlightPattern)
        {
            var titleForFilter = UI.TextBlock(text).SemiBold();
            titleForFilter.HighlightComponent(highlightPattern);

            return titleForFilter;
        }

        /// <summary>
        /// Builds views for a user or access-group node. With addToActiveDirectly the node becomes
        /// a chip at once, which is the initial-selection path. Otherwise a result row is created
        /// whose OnSelect adds the chip, empties the box and closes the results. Any other node
        /// type throws.
        /// </summary>
        private void RenderNode(Node node,
            RegExp highlightPattern,
            bool addToActiveDirectly = false)
        {
            var title = (TextBlock)null;
            var titleForFilter = (TextBlock)null;
            var subTitle = (TextBlock)null;
            IComponent imageOrIcon = null;

            switch (node.Type)
            {
                case _UserRenderer.Type:
                {
                    string imageUrl = _UserRenderer.GetUserPhotoUrl(node.UID);
                    var name = Labels.Get(node, _UserRenderer.LabelFieldStatic);
                    var email = node.GetString("Email");
                    if (name.Contains("@") && name.Contains("."))
                    {
                        email = "";
                    }

                    title = UI.TextBlock(name).SemiBold().Ellipsis();
                    // A separate, unhighlighted copy of the name, indented for the chip. The
                    // highlighted title stays in the result row.
                    titleForFilter = UI.TextBlock(name).SemiBold().Ellipsis().PL(8);
                    subTitle = UI.TextBlock(email).PL(8).Ellipsis();
                    title.HighlightComponent(highlightPattern);

                    if (addToActiveDirectly)
                    {
                        AddUser(titleForFilter, imageUrl, node, triggerAutocompleteSearch: false);
                    }
                    else
                    {
                        void OnSelect()
                        {
                            AddUser(titleForFilter, imageUrl, node, triggerAutocompleteSearch: false);
                            _textBox.Text = "";
                            _autocompleteEntries.Clear();
                        }

                        RenderResult(title,
                            node,
                            imageUrl,
                            OnSelect,
                            null, null, null, null, subTitle);

                    }
                }
                    break;
                case _AccessGroupRenderer.Type:
                {
                    // A 24px group picture stands in for the user photo URL.
                    imageOrIcon = _AccessGroupRenderer.GetGroupProfilePic(node.UID, 24.px(), 24.px());
                    var name = node.GetString("Name");
                    var about = node.GetString("Description");

                    title = UI.TextBlock(name).SemiBold().Ellipsis();
                    titleForFilter = UI.TextBlock(name).SemiBold().Ellipsis().PL(8);
                    subTitle = UI.TextBlock(about).PL(8).Ellipsis();
                    title.HighlightComponent(highlightPattern);

                    if (addToActiveDirectly)
                    {
                        AddGroup(titleForFilter, node, triggerAutocompleteSearch: false);
                    }
                    else
                    {
                        void OnSelect()
                        {
                            AddGroup(titleForFilter, node, triggerAutocompleteSearch: false);
                            _textBox.Text = "";
                            _autocompleteEntries.Clear();
                        }

                        RenderResult(title,
                            node,
                            null,
                            OnSelect,
                            null, null, imageOrIcon, null, subTitle);
                    }
                }
                    break;
                default:
                    throw new Exception("Wrong data type: " + node.Type);
            }
        }

        /// <summary>
        /// Appends one result row. It does nothing if the node is already selected. The image is
        /// chosen as the passed component, then an icon, then an image URL, and a source badge is
        /// overlaid when the node has a source image.
        /// </summary>
        private void RenderResult(
            IComponent title,
            Node node,
            string image,
            Action onSelect,
            string icon = null,
            string color = null,
            IComponent imageOrIcon = null,
            IComponent body = null,
            IComponent subTitle = null)
        {
            // no need to show selected contact as a possibility.
            if(_selectedUsers.Count > 0 && _selectedUsers.Any(f => f.Node != null && f.Node.UID == node.UID)) return;
            
            // True only for the first row added after the list was cleared, so the top result of
            // each search is pre-highlighted and Enter picks it at once.
            var newSelected = _autocompleteEntries.Count == 0;

            var selectOrPressKeys = UI.HStack().AlignItemsCenter()
                                      .Children(
                                           UI.TextBlock(TNT.T.t("select"))
                                             .Tiny()
                                             .PR(8)
                                             .Class("rendered-search-result-tip"),

                                           UI.Keys(Keys.Code.Enter).Hover()
                                             .Class("rendered-search-result-key"),
                                           UI.Keys(Keys.Code.Tab).Hover()
                                             .Class("rendered-search-result-key")
                                       );

            if (imageOrIcon == null)
            {
                if (icon == null)
                {
                    imageOrIcon = UI.Image(image)
                                    .W(24).H(24)
                                    .Class("rendered-search-result-image")
                                    .ML(12)
                                    .MR(12)
                                    .Contain();
                    // Photo URLs containing "/users/" get the "face" class.
                    if (image.Contains("/users/"))
                    {
                        ((Image) imageOrIcon).Class("face");
                    }
                }
                else
                {
                    imageOrIcon = UI.Icon(Mosaik.Helpers.JS.FontAwesome.AppendStyle(icon)).Foreground(color)
                                    .Class("rendered-search-result-icon")
                                    .ML(12)
                                    .MR(12);
                }
            }
            else
            {
                imageOrIcon = imageOrIcon
                             .W(24).H(24)
                             .Class("rendered-search-result-image")
                             .ML(12)
                             .MR(12);
            }

            if (node != null)
            {
                // Wraps the picture together with the source's image when the source defines one.
                if (node.TryGetSource(out var source))
                {
                    var sourceDisplay = Sources.GetSourceDisplay(source);
                    if (!string.IsNullOrEmpty(sourceDisplay.Image))
                    {
                        imageOrIcon =
                            UI.Raw(UI.Div(
                                UI._("rendered-search-result-image-with-source"),
                                imageOrIcon.Render(),
                                UI.Image(UI._("result-source-image", src: sourceDisplay.Image))
                            ));
                    }
                }
            }

            var innerResult = UI.HStack()
                                .AlignItemsCenter()
                                .Class("rendered-search-result-inner")
                                .Children(
                                     imageOrIcon,
                                     subTitle == null ?
                                                 (IComponent)title.W(10).Grow(1).Class("rendered-search-result-title")
                                                 : UI.HStack()
                                                     .AlignItemsCenter()
                                                     .Children(
                                                          title.Class("rendered-search-result-title").NoShrink()
                                                               .W(UnitSize.Auto()),
                                                          subTitle.Grow(1).W(1).Class("rendered-search-result-subtitle"))
                                                     .W(10)
                                                     .Grow(1));
            if (selectOrPressKeys != null)
            {
                innerResult.Add(selectOrPressKeys);
            }

            var card = body == null ?
                           (IComponent)innerResult
                           : UI.VStack().WS()
                               .Children(innerResult, body)
                               .Class("rendered-search-result-from-card");

            var result = UI.Wrap(card)
                           .Class("rendered-search-result");

            if (body != null)
            {
                result.Class("rendered-search-result-with-body");
            }

            // The key decides which section the row appears in, and the display name becomes that
            // section's header.
            var (groupKey, groupKeyDisplayName) = GetGroupKey(node);
            var autocompleteItem = new AutocompleteItem(groupKey, groupKeyDisplayName,
                result,
                node,
                selectOrPressKeys,
                onSelect)
            {
                IsSelected = newSelected
            };

            // Each Add fires the observer, which redraws and repositions the whole panel.
            _autocompleteEntries.Add(autocompleteItem);
        }

        /// <summary>
        /// Keys sort the sections: users "1" come before teams "2". Any other type gets "0" with an
        /// empty header.
        /// </summary>
        private (string, string) GetGroupKey(Node node)
        {
            return node.Type switch
            {
                _UserRenderer.Type => ("1", TNT.T.t("Users")),
                _AccessGroupRenderer.Type => ("2", TNT.T.t("Teams")),
                _ => ("0", ""),
            };
        }

        /// <summary>
        /// Adds a group chip. Right-clicking it removes every entry with this UID from whichever
        /// list the chip currently belongs to. selectedGroup is assigned after the closure is built
        /// and is read only when the click happens. With triggerAutocompleteSearch, an empty-text
        /// search starts at once, without the debounce.
        /// </summary>
        private void AddGroup(IComponent nameOrEmpty, Node node, bool triggerAutocompleteSearch)
        {
            var icon = _AccessGroupRenderer.GetGroupProfilePic(node.UID, 24.px(), 24.px());
            var group = node.GetString("Name");
            SelectedItem selectedGroup = null;
            var contact = UI.Button("")
                            .SkipTab()
                            .Class("contacts-picker-contact")
                            .ReplaceContent(UI.HStack().Children(icon.W(24).H(24),
                                nameOrEmpty))
                            .OnContextMenu(() => (selectedGroup.Owner ?? _selectedUsers).RemoveAll(f => f.Node != null && f.Node.UID == node.UID));
            contact.Tooltip(
                UI.TextBlock(TNT.T.t("Right Click to remove.")),
                placement: TooltipPlacement.Top);

            selectedGroup = new SelectedItem(contact, node, group);
            MakeDraggable(selectedGroup);
            _selectedUsers.Add(selectedGroup);
            if (triggerAutocompleteSearch)
            {
                _textBox.Text = "";
                _autocompleteEntries.Clear();
                _autocompleteMarker = new object();
                DoAutocompleteSearchFor("", _autocompleteMarker).FireAndForget();
            }
        }

        /// <summary>
        /// Same as AddGroup, but for a user: the chip shows the photo, and its tooltip shows the
        /// email. The stored SelectedUserItem carries the email and label so duplicates can be
        /// checked.
        /// </summary>
        private void AddUser(IComponent nameOrEmpty, string imgUrl, Node node, bool triggerAutocompleteSearch)
        {
            var img = UI.Image(imgUrl);
            var name = Labels.Get(node, _UserRenderer.LabelFieldStatic);
            var email = node.GetString("Email");
            SelectedUserItem selectedUser = null;
            var contact = UI.Button("")
                            .SkipTab()
                            .Class("contacts-picker-contact")
                            .ReplaceContent(UI.HStack().Children((img.W(24).H(24)), nameOrEmpty))
                            .OnContextMenu(() => (selectedUser.Owner ?? _selectedUsers).RemoveAll(f => f.Node != null && f.Node.UID == node.UID));
            contact.Tooltip(
                UI.VStack().Children(
                    UI.TextBlock(email),
                    UI.TextBlock(TNT.T.t("Right Click to remove."))),
                placement: TooltipPlacement.Top);
            selectedUser = new SelectedUserItem(contact, node, email, name);
            MakeDraggable(selectedUser);
            _selectedUsers.Add(selectedUser);
            if (triggerAutocompleteSearch)
            {
                _textBox.Text = "";
                _autocompleteEntries.Clear();
                _autocompleteMarker = new object();
                DoAutocompleteSearchFor("", _autocompleteMarker).FireAndForget();
            }
        }

        /// <summary>
        /// Registers a callback for future selection changes only; it is not called with the
        /// current selection. Each call adds another observer.
        /// </summary>
        public void OnSelected(Action<IReadOnlyList<SelectedItem>> onSelected)
        {
            _selectedUsers.ObserveFutureChanges(selectedUsers => onSelected(selectedUsers));
        }

        /// <summary>
        /// Adds a chip for a bare address unless any selected user item already has that email,
        /// ignoring case. That includes directory users whose Email matches. Right-clicking removes
        /// items whose Email is exactly equal to this one.
        /// </summary>
        private void AddUnknownContact(string email)
        {
            if(_selectedUsers.Any(s => s is SelectedUserItem u && String.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))) return;
            
            var img = UI.Icon("fal fa-user");
            SelectedUserItem emailItem = null;
            var contact = UI.Button("")
                            .SkipTab()
                            .Class("contacts-picker-contact")
                            .ReplaceContent(UI.HStack()
                                              .Children(img.W(24).H(24),
                                                   UI.TextBlock(email).SemiBold().Ellipsis().PL(8)))
                            .OnContextMenu(() => (emailItem.Owner ?? _selectedUsers).RemoveAll(f => f is SelectedUserItem u && u.Email == email));
            contact.Tooltip(
                UI.VStack().Children(
                    UI.TextBlock(email),
                    UI.TextBlock(TNT.T.t("Right Click to remove."))),
                placement: TooltipPlacement.Top);
            
            emailItem = new SelectedUserItem(contact, null, email, "");
            MakeDraggable(emailItem);
            _selectedUsers.Add(emailItem);
        }

        /// <summary>
        /// Static, so a drag started in one picker can be dropped on another. These hold the
        /// dragged chip and the action that removes it from its source list.
        /// </summary>
        private static SelectedItem _dragging;
        private static Action _wasDragged;

        /// <summary>
        /// Makes a chip draggable as a move, with a body class set while the drag runs.
        /// </summary>
        private void MakeDraggable(SelectedItem newItem)
        {
            var element = newItem.Render();
            element.draggable = true;
            element.style.userSelect = "none";

            element.ondragstart += (e) =>
            {
                document.body.classList.add("contact-user-is-dragging");

                _dragging = newItem;
                // Captured at drag start so that the drop handler removes the chip from the list
                // it belonged to when the drag began.
                _wasDragged = () => (newItem.Owner ?? _selectedUsers).Remove(newItem);
                e.As<DragEvent>().dataTransfer.effectAllowed = "move";
                e.As<DragEvent>().dataTransfer.setDragImage(element, -10, -10);
                element.classList.add("search-hit-dragging");
            };
            element.ondragend += (e) =>
            {
                // Runs whether or not a drop happened, so an abandoned drag leaves nothing marked
                // as dragging.
                _dragging = null;
                element.classList.remove("search-hit-dragging");
                document.body.classList.remove("contact-user-is-dragging");
            };
        }

        /// <summary>
        /// Reacts only while a chip from some picker is being dragged, so unrelated drags over the
        /// box are ignored.
        /// </summary>
        private void MakeDropTarget(IComponent component)
        {
            var element = component.Render();
            element.classList.add("contact-drop-target");

            element.ondragover += (e) =>
            {
                if (_dragging != null)
                {
                    e.StopEvent(); // MUST HAPPEN or drop won't fire
                    element.classList.add("drag-is-over-contact");
                    e.As<DragEvent>().dataTransfer.dropEffect = "move";
                }
            };
            element.ondragenter += (e) =>
            {
                if (_dragging != null)
                {
                    e.StopEvent(); // MUST HAPPEN or drop won't fire
                }
            };
            element.ondragleave += (e) =>
            {
                if (_dragging != null)
                {
                    element.classList.remove("drag-is-over-contact");
                }
            };
            // Removes the chip from its source list first, then adopts it here by setting Owner
            // and appending it. Dropping a chip on its own picker moves it to the end of the list.
            element.ondrop += (e) =>
            {
                if (_dragging != null)
                {
                    _wasDragged();
                    _dragging.Owner = _selectedUsers;
                    _selectedUsers.Add(_dragging);
                    _dragging = null;
                    _wasDragged = null;
                    element.classList.remove("drag-is-over-contact");
                }
            };
        }

        /// <summary>
        /// Removes all chips and results, which hides the panel, and refocuses the box.
        /// </summary>
        public void Clear()
        {
            _selectedUsers.Clear();
            _autocompleteEntries.Clear();
            _textBox.Focus();
        }

        /// <summary>
        /// UIDs left out of every search, in addition to the ones already selected.
        /// </summary>
        UID.UID128[] _ignoredNodes = null;

        public UserOrGroupPicker SetIgnoredNodes(UID.UID128[] ignoredNodes)
        {
            _ignoredNodes = ignoredNodes;
            return this;
        }

        /// <summary>
        /// Rebuilds the search row as chips followed by the text box, so the input always stays
        /// last.
        /// </summary>
        private void SetSelectedUsers(IReadOnlyList<SelectedItem> items)
        {
            if (items.Count > 0)
            {
                _searchBoxContainer
                   .Children(items, _textBox);
            }
            else
            {
                _searchBoxContainer
                   .Children(_textBox);
            }
        }
    }
}
