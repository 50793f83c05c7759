/*
 * Wraps one rendered search hit so that the list, the keyboard and the mouse can treat it as an
 * item. Its active and selected state is kept only as CSS classes on the element that `_content`
 * renders. That element also carries a data-uid attribute and a `renderedHit` back-reference, so
 * static helpers and drag handlers can find the instance again from the DOM. Static properties
 * hold the current drag and the active element for all instances. `GetCommands` builds a lazy,
 * type-dependent list of context commands. `OpenContextMenu` keeps only the commands that every
 * selected result shares, and clones them so one click runs them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using H5;
using static H5.Core.dom;
using Mosaik;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Components.Nodes;
using Mosaik.Core;
using Mosaik.FrontEnd.Admin;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using TNT;
using Tesserae;

namespace Mosaik.Helpers
{
    //must be public here because NativeMenu is within a different namespace and it needs access to it
    public sealed class RenderedSearchResult : IComponent
    {
        /// <summary>
        /// Gates selection. While false, `IsSelected` reads false without touching the DOM, and its
        /// setter only removes the class. `OpenContextMenu` reads this field directly.
        /// </summary>
        internal bool _selectionEnabled = false;
        /// <summary>
        /// Set in each `ondragstart` to the owner component given to `MakeDraggable` and cleared in
        /// `ondragend`. It is static, so any drop target can read where the drag began.
        /// </summary>
        public static IComponent DraggingFrom { get; private set; } = null;
        /// <summary>
        /// The nodes of the current drag. When the dragged element is selected and more than one
        /// result is selected, it holds every selected result's node; otherwise it holds the single
        /// node. It is null between drags.
        /// </summary>
        public static Node[] Dragging { get; private set; } = null;
        /// <summary>
        /// Records whether Ctrl was held when the drag started. `ondragend` never resets it, so it
        /// keeps the last drag's value.
        /// </summary>
        public static bool CtrlDragging { get; private set; } = false;

        /// <summary>
        /// The renderer this hit belongs to. The constructor accepts null and then skips drag
        /// wiring. Selection code reaches the renderer's `_searchResultsRenderer` through it.
        /// </summary>
        internal SearchRenderer Owner { get; private set; }
        /// <summary>
        /// The component whose rendered element holds every state class, the data-uid and the
        /// `renderedHit` back-reference. `ReplaceContent` swaps it out.
        /// </summary>
        IComponent _content;
        /// <summary>
        /// Passed by the instance `GetCommands` as the component whose text the Copy Text command
        /// copies.
        /// </summary>
        internal IComponent _title;
        /// <summary>
        /// The element on which `HookSelectionOnIconClick` listens. A plain click there toggles
        /// selection.
        /// </summary>
        internal IComponent _icon;
        /// <summary>
        /// Together with `_hasTabAction`, decides which shortcut hint the `IsActive` setter asks
        /// `CommandManager` to show.
        /// </summary>
        bool _hasEnterAction;
        bool _hasTabAction;
        /// <summary>
        /// Yielded first by `GetCommands`, ahead of every built-in command. `SetExtraCommands`
        /// replaces it.
        /// </summary>
        CommandDefinition[] _extraCommands;
        /// <summary>
        /// Passed to `GetCommands` as the Open action, so a null value means no Open or Copy
        /// command. `ReplaceContent` overwrites it with a click on the new content.
        /// </summary>
        public Action OnEnter { get; internal set; }
        /// <summary>
        /// Set by the constructor to open this hit's context menu. `ReplaceContent` sets it to null
        /// unless `keepOnTab` is true.
        /// </summary>
        public Action<ContextMenuSource,Event> OnTab { get; internal set; }
        /// <summary>
        /// The hit shown. Its `Node` is read without a null check in the constructor, in
        /// `ReplaceContent` and in `GetCommands`, so it must carry a node.
        /// </summary>
        public SearchHit SearchHit { get; private set; }
        /// <summary>The node of the hit shown.</summary>
        public Node Node => SearchHit?.Node;

        // ###################################
        // rendering logic event triggers
        // ###################################

        // ### rendering logic: when you hit the [commands] box, and this component gets replaced with a new one having the
        // ### same type and same data - render new data into the original component so it won't lose focus
        public Action<SearchHit, bool> RedrawFrom { get; set; }

        /// <summary>
        /// Assigned by `Activate`. Only `Deactivate` on the same instance clears it.
        /// </summary>
        public static RenderedSearchResult ActiveElement { get; private set; }

        /// <summary>
        /// The getter derives state from classes on the content element. An unmounted element
        /// always reads NotActive, even if it still carries the classes. The keyboard class counts
        /// only together with the active class.
        /// </summary>
        public ActivatedBy IsActive {
            get {
                // `Render` on the content component returns the element it renders, so classes
                // added here are the ones the getter reads back.
                HTMLElement element = _content.Render();
                if (!element.IsMounted())
                    return ActivatedBy.NotActive;

                // Keyboard activation adds both classes, so the general class is checked first and
                // the keyboard class only refines it.
                if (element.classList.contains("rendered-search-result-active"))
                {
                    if (element.classList.contains("rendered-search-result-active-by-keyboard"))
                        return ActivatedBy.Keyboard;

                    return ActivatedBy.MouseOver;
                }

                return ActivatedBy.NotActive;
            }
            // The setter writes the classes. Any activated value also refreshes the shortcut info
            // box. NotActive clears both classes and the inline height.
            set {
                HTMLElement element = _content.Render();
                if (value != ActivatedBy.NotActive)
                {
                    // show shortcut info as part of MainContainer
                    InfoBoxMode infoMode = InfoBoxMode.None;

                    // For example, a hit with both an Enter and a Tab action shows EnterTab, one
                    // with only Tab shows Tab, and one with neither shows None.
                    if (_hasEnterAction && _hasTabAction)
                        infoMode = InfoBoxMode.EnterTab;
                    else if (_hasEnterAction)
                        infoMode = InfoBoxMode.Enter;
                    else if (_hasTabAction)
                        infoMode = InfoBoxMode.Tab;

                    // Called on every activation, including a re-activation by `ReplaceContent`,
                    // so the hint follows whichever hit was activated last.
                    CommandManager.UpdateInfoBox(infoMode);
                    
                    element.classList.add("rendered-search-result-active");

                    // MouseOver adds only the general class. A keyboard class left from an earlier
                    // activation is not removed on this path.
                    if (value == ActivatedBy.Keyboard)
                        element.classList.add("rendered-search-result-active-by-keyboard");
                    
                    // The height is fixed only when the element has a descendant with the
                    // search-hit-body class.
                    HTMLElement body = element.querySelector<HTMLElement>(".search-hit-body").As<HTMLElement>();
                    if (body != null)
                    {
                        // Measures the element itself, not the body. For example, a measured
                        // height of 80 adds 64 and writes "144px !important" as the inline height.
                        var height = element.getBoundingClientRect().As<DOMRect>().height;
                        element.style.height = $"{64 + height}px !important";
                    }
                }
                else
                {
                    // Both classes are removed together, so the getter returns NotActive
                    // afterwards even when the element is mounted.
                    element.classList.remove("rendered-search-result-active");
                    element.classList.remove("rendered-search-result-active-by-keyboard");
                    // An empty string drops the inline height set during activation and returns
                    // the element to its stylesheet height.
                    element.style.height = "";
                }
            }
        }
        
        /// <summary>
        /// Selection is stored as the result-selected class, so any code that toggles that class on
        /// the element changes what this property reads.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // Short-circuits before rendering, so a disabled hit never reports selected,
                // whatever classes its element has.
                if (_selectionEnabled == false)
                    return false;

                HTMLElement element = _content.Render();
                return element.classList.contains("result-selected");
            }
            // Every write, allowed or not, ends with `Owner.RefreshSelection`, so the renderer
            // recomputes its selection after each change.
            set
            {
                HTMLElement element = _content.Render();
                if (_selectionEnabled == true)
                {
                    if(value == true)
                        element.classList.add("result-selected");
                    else
                        element.classList.remove("result-selected");

                    // Runs after the class change, so the renderer sees the new state.
                    Owner.RefreshSelection();
                }
                else
                {
                    // not allowed, unselect just to be sure if it was selected
                    element.classList.remove("result-selected");
                    Owner.RefreshSelection();

                }
            }
        }

        /// <summary>
        /// Turning selection off also unselects through the `IsSelected` setter, which refreshes
        /// the owner. Turning it on leaves the element unselected.
        /// </summary>
        public bool IsSelectionEnabled
        {
            get => _selectionEnabled;
            set
            {
                _selectionEnabled = value;

                if (value == false)
                    this.IsSelected = false;
            }
        }

        /// <summary>
        /// Write-only. It only toggles a class on the content element for styling while a modal is
        /// open for this hit.
        /// </summary>
        public bool HasOpenModal
        {
            set
            {
                HTMLElement element = _content.Render();
                if (value)
                    element.classList.add("rendered-search-result-has-open-modal");
                else
                    element.classList.remove("rendered-search-result-has-open-modal");
            }
        }

        /// <summary>
        /// A hit shown by itself, as a node card's page, and not by a search renderer: body is shown in the icon's place.
        /// unlisted and resultRendered tell whether the hit stands in a result list and was rendered by one; such a hit
        /// is neither, so it has no selection and no Enter or Tab action of its own whatever they say.
        /// </summary>
        public RenderedSearchResult(SearchRenderer searchRenderer, IComponent content, IComponent title, IComponent body, SearchHit hit, bool unlisted, bool resultRendered)
            : this(searchRenderer, content, title, body, hit, hasEnterAction: false, hasTabAction: false, onEnter: null, extraCommands: null, enableSelection: false)
        {
        }

        /// <summary>
        /// Renders the content once, to make it draggable and to stamp it with the node UID and a
        /// back-reference. `UnselectAny` and the drag-start handler use these to map a DOM element
        /// back to this instance. Drag wiring is skipped without a renderer. The renderer's
        /// `ResultsContainer` is what `DraggingFrom` reports.
        /// </summary>
        public RenderedSearchResult
            (
                SearchRenderer searchRenderer,
                IComponent content,
                IComponent title,
                IComponent icon,
                SearchHit hit,
                bool hasEnterAction, 
                bool hasTabAction, 
                Action onEnter,
                CommandDefinition[] extraCommands,
                bool enableSelection
            )
        {
            Owner = searchRenderer;
            _content = content;
            _title = title;
            _icon = icon;
            _hasEnterAction = hasEnterAction;
            _hasTabAction = hasTabAction;
            _extraCommands = extraCommands;
            OnEnter = onEnter;
            SearchHit = hit;
            _selectionEnabled = enableSelection;

            // wire logic: drag and drop
            HTMLElement element = _content.Render();
            
            if (searchRenderer != null)
                MakeDraggable(element, hit.Node, searchRenderer.ResultsContainer);

            // The data-uid attribute is what `UnselectAny`'s attribute selector matches, so every
            // rendering of the same node is found.
            element.dataset["uid"] = hit.Node.UID.ToString();
            // Stores the instance on the DOM element itself. `MakeDraggable` and `UnselectAny`
            // read it back with `As<RenderedSearchResult>`.
            element["renderedHit"] = this;
            
            // Tab opens the same per-hit command menu as a context menu. The lambda forwards the
            // source and the triggering event.
            OnTab = (cms, ev) => OpenContextMenu(cms, ev);
        }

        /// <summary>
        /// Meant for lists where the icon acts as a checkbox: `TryHandleSelection` treats an icon
        /// click like a Ctrl-click even without a modifier.
        /// </summary>
        internal void HookSelectionOnIconClick()
        {
            HTMLElement element = _icon.Render();
            // With `isIconClick` true, a plain click on an unselected hit selects it, and a plain
            // click on a selected hit unselects it.
            element.onclick += (MouseEvent e) => TryHandleSelection(e, true);
        }

        /// <summary>
        /// The content click first tries the selection shortcuts. `onClickAfter` runs only for a
        /// click that `TryHandleSelection` did not handle, that is a plain click without Ctrl or
        /// Shift.
        /// </summary>
        internal void HookSelectionOnShiftOrCtrlClick(Action<MouseEvent> onClickAfter)
        {
            HTMLElement element = _content.Render();
            element.onclick += (MouseEvent e) =>
            {
                if (TryHandleSelection(e, false) == false)
                    onClickAfter(e);
            };
        }

        /// <summary>
        /// Returns true when the click was taken as a selection gesture and the event stopped, and
        /// false to let the normal click go on. The anchor `FirstSelected` in the renderer decides
        /// Shift ranges. For example, with A to E listed and B as anchor, a Shift-click on
        /// unselected D selects D, then the range D..B. B stays the anchor.
        /// </summary>
        bool TryHandleSelection(MouseEvent e, bool isIconClick)
        {
            // Any click first makes the hit at least mouse-active. An existing keyboard activation
            // is left untouched.
            if (this.IsActive == ActivatedBy.NotActive)
                this.IsActive = ActivatedBy.MouseOver;

            // if disabled, this function always returns false, allowing for click logic to continue
            if (this.IsSelected)
            {
                // unselect - move possibility in drag and drop
                if (e.shiftKey)
                {
                    // Stops the event before the range work so the click does not also open the
                    // hit.
                    UI.StopEvent(e);

                    // A Shift-click on an already selected hit extends the range from the anchor
                    // but does not change the anchor. Clicking the anchor itself changes nothing
                    // and is still reported as handled.
                    if (Owner._searchResultsRenderer.FirstSelected != this)
                        SelectEverythingBetween(this, Owner._searchResultsRenderer.FirstSelected);

                    return true;
                }
                else if (isIconClick || e.ctrlKey)
                {
                    UI.StopEvent(e);

                    // Ctrl-click or an icon click on a selected hit unselects it.
                    this.IsSelected = false;
                    // The just-unselected hit becomes the anchor, so a later Shift-click ranges
                    // from here.
                    Owner._searchResultsRenderer.FirstSelected = this;

                    return true;
                }
            }
            else
            {
                // The branches below handle an unselected hit. Ctrl is checked before Shift, so
                // Ctrl+Shift behaves as a plain Ctrl toggle.
                if (e.ctrlKey)
                {
                    UI.StopEvent(e);

                    this.IsSelected = true;
                    // A Ctrl-click both selects and moves the anchor here.
                    Owner._searchResultsRenderer.FirstSelected = this;
                    // Drops any text the browser selected on the modifier click.
                    ClearWindowSelection();

                    return true;
                }
                else if (e.shiftKey)
                {
                    UI.StopEvent(e);

                    // Selected before the range call, so this hit is part of the range the
                    // renderer fills.
                    this.IsSelected = true;
                    // The range call is a no-op when there is no anchor yet.
                    SelectEverythingBetween(this, Owner._searchResultsRenderer.FirstSelected);
                    // The anchor is set only when none exists, so repeated Shift-clicks keep
                    // ranging from the same start.
                    if (Owner._searchResultsRenderer.FirstSelected == null)
                        Owner._searchResultsRenderer.FirstSelected = this;

                    ClearWindowSelection();

                    return true;
                }
                else if (isIconClick)
                {
                    UI.StopEvent(e);

                    // With no modifier, an icon click selects just this hit and makes it the
                    // anchor. Other selections stay.
                    this.IsSelected = true;
                    Owner._searchResultsRenderer.FirstSelected = this;
                    ClearWindowSelection();

                    return true;
                }
            }

            // Reached by plain content clicks, and by Shift-less, Ctrl-less clicks on a selected
            // hit's content.
            return false;
        }

        static void ClearWindowSelection()
        {
            // Clears every range in the window's text selection, not only text inside this hit.
            H5.Core.dom.window.getSelection().removeAllRanges();
        }


        /// <summary>
        /// Only forwards to the renderer, which picks the hits between the two. Nothing happens
        /// when there is no anchor or when the anchor belongs to another renderer.
        /// </summary>
        static void SelectEverythingBetween(RenderedSearchResult justSelected, RenderedSearchResult lastSelected)
        {
            if (lastSelected == null || lastSelected.Owner != justSelected.Owner)
                return;

            lastSelected.Owner._searchResultsRenderer.SelectEverythingBetween(justSelected, lastSelected);
        }

        /// <summary>
        /// The menu shows this hit's own commands unless this hit is selected and more than one hit
        /// is selected. In that case it shows only the multi-selection-compatible commands that
        /// every selected hit produced.
        /// </summary>
        void OpenContextMenu(ContextMenuSource source, Event sourceEvent)
        {
            var getCommands = true;
            CommandDefinition[] commands = null;

            if (_selectionEnabled && this.IsSelected)
            {
                // Taken from the shared renderer, so it includes hits other than this one.
                var allSelected = Owner._searchResultsRenderer.GetSelected().ToArray();
                if (allSelected.Length > 1)
                {
                    // Maps each command's `UniqueID` to every instance of that command collected
                    // across the selected hits.
                    var ids = new Dictionary<string, List<CommandDefinition>>();

                    // `Where` is lazy. The final `ToArray` forces `GetCommands` and the filter to
                    // run for every selected hit, which is what fills `ids` before the count below
                    // is taken.
                    var commandsForEach =
                    allSelected
                        .Select(rsr => (rsr, rsr.GetCommands()
                                                .Where(cmd =>
                                                {
                                                    // Commands not marked compatible are dropped here
                                                    // and never count towards the intersection.
                                                    if (cmd.IsMultiSelectionCompatible == true)
                                                    {
                                                        if(ids.TryGetValue(cmd.UniqueID, out List<CommandDefinition> sameCommands) == false)
                                                        {
                                                            sameCommands = new List<CommandDefinition>();
                                                            ids[cmd.UniqueID] = sameCommands;
                                                        }
                                                        
                                                        sameCommands.Add(cmd);

                                                        return true;
                                                    }
                                                    return false;
                                                })
                                                .ToArray()))
                    .ToArray();


                    // Keeps IDs seen as many times as there are selected hits. For example, with 3
                    // selected hits, Download present on two file hits but missing from a contact
                    // counts 2 and is left out.
                    var commandsWeCanShowForAll = ids.Where(kv => kv.Value.Count == allSelected.Length).ToArray();

                    //for common ones, update the callbacks to execute them all
                    commands =
                        commandsWeCanShowForAll
                            .Select(kv =>
                            {
                                // The first instance supplies the label, icon and shortcut of the
                                // clone shown once in the menu.
                                var cmd = kv.Value[0];

                                var cmdClone = cmd.CloneForMulti(() => 
                                {
                                    // A multi-selection handler gets the related nodes of every
                                    // instance in one call. Without one, each instance's own click
                                    // runs in turn, followed by a single success toast.
                                    if (cmd.MultiSelectionHandler != null)
                                    {
                                        cmd.MultiSelectionHandler(kv.Value.Select(n => n.RelatedNode).ToArray());
                                    }
                                    else
                                    {
                                        foreach (var command in kv.Value)
                                            command.RaiseClick();

                                        UI.Toast().Success(T.t("Done!"));
                                    }
                                });

                                return cmdClone;
                            })
                            .ToArray();

                    // Prevents the single-hit path below from replacing the merged list.
                    getCommands = false;
                }
            }
            
            if (getCommands)
                commands = this.GetCommands().ToArray();

            // Passes this instance as context, together with the source and event that opened the
            // menu.
            CommandManager.ShowCommandsSearch(commands, this, source, sourceEvent);
        }
        
        /// <summary>
        /// Unselects every rendered copy of a node, wherever it appears. The match uses the
        /// data-uid stamped on each element. Elements without a `renderedHit` back-reference are
        /// skipped.
        /// </summary>
        public static void UnselectAny(UID.UID128 uid)
        {
            var hits = document.querySelectorAll($"[data-uid='{uid}']");
            foreach (var node in hits)
            {
                // The `As` cast reads the property the constructor and `ReplaceContent` stored on
                // the element.
                var renderedHit = node["renderedHit"].As<RenderedSearchResult>();
                if (renderedHit != null)
                {
                    // Goes through the setter, so each owning renderer refreshes its selection.
                    renderedHit.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Static, so any element and node pair can be made draggable. `allSelected` and
        /// `draggingElement` are captured per element and shared by that element's start and end
        /// handlers. They carry what a drag marked over to the end of that same drag.
        /// </summary>
        public static void MakeDraggable(HTMLElement element, Node node, IComponent owner)
        {
            element.draggable = true;
            // Disables text selection so pressing and moving starts a drag rather than selecting
            // text.
            element.style.userSelect = "none";
            
            RenderedSearchResult[] allSelected = null;
            HTMLElement draggingElement = null;

            element.ondragstart += (DragEvent e) => {
                // Records the modifier for drop targets to read through the static property.
                RenderedSearchResult.CtrlDragging = e.ctrlKey;

                // Reads the class rather than `IsSelected`, because the element need not belong to
                // a `RenderedSearchResult`.
                var isSelected = element.classList.contains("result-selected");
                // The body class lets styles anywhere react while a drag is in progress.
                document.body.classList.add("space-user-is-dragging");

                e.As<DragEvent>().dataTransfer.effectAllowed = "move";

                var setdragImage = true;
                DraggingFrom = owner;

                // A multi-drag needs three things: this element is selected, it has a
                // `renderedHit` back-reference, and its renderer reports more than one selected
                // hit. Otherwise the single-node path below runs.
                if (isSelected == true)
                {
                    var rsr = element["renderedHit"].As<RenderedSearchResult>();
                    if (rsr != null)
                    {
                        allSelected = rsr.Owner._searchResultsRenderer.GetSelected().ToArray();
                        if (allSelected.Length > 1)
                        {
                            setdragImage = false;
                            Dragging = allSelected.Select(sh => sh.SearchHit.Node).ToArray();
                            // The floating label shows the count with group separators; 1234
                            // selected shows as "1,234 items". It is appended to the body so the
                            // browser can use it as the drag image.
                            draggingElement = UI.Div(UI._("dragging-multiple-text", text: T.t($"{allSelected.Length:n0} items")));
                            document.body.appendChild(draggingElement);
                            // The offset of -10 places the image slightly off the pointer. The
                            // same offset is used for single drags.
                            e.As<DragEvent>().dataTransfer.setDragImage(draggingElement, -10, -10);

                            foreach (var c in allSelected)
                            {
                                // Marks every selected hit, not only the one under the pointer, so
                                // the whole selection looks dragged.
                                c._content.Render().classList.add("search-hit-dragging");
                            }
                        }
                    }
                }
                
                if(setdragImage == true)
                {
                    // Resets the captured array so a previous multi-drag's hits are not unmarked
                    // at the end of this single drag.
                    allSelected = null;
                    Dragging = new Node[] { node };
                    // The element itself is the drag image for a single node.
                    e.As<DragEvent>().dataTransfer.setDragImage(element, -10, -10);
                    element.classList.add("search-hit-dragging");
                }
            };

            // Clears the shared drag state for the next drag and undoes the body, label and
            // per-hit classes set at start.
            element.ondragend += (DragEvent e) => {
                Dragging = null;
                DraggingFrom = null;

                document.body.classList.remove("space-user-is-dragging");

                // clear dragging multi element
                if (draggingElement != null)
                {
                    // Removes the floating multi-item label from the body.
                    draggingElement.remove();
                }

                // Uses the captured array to tell a multi-drag from a single one, so the same hits
                // marked at start are unmarked.
                if (allSelected != null)
                {
                    foreach (var c in allSelected)
                    {
                        c._content.Render().classList.remove("search-hit-dragging");
                    }
                }
                else
                {
                    element.classList.remove("search-hit-dragging");
                }
            };
        }

        public HTMLElement Render()
        {
            // Exposes the content element, the one that holds all state classes, as this
            // component's element.
            return _content.Render();
        }

        /// <summary>
        /// Removes the hit from the renderer's rendered list at once, then animates it out.
        /// `previewWasOpen` is passed on to the renderer.
        /// </summary>
        internal void FadeThenCollapseAnimated(bool previewWasOpen)
        {
            Owner.RemoveFromRenderedList(this, previewWasOpen);

            HTMLElement el = _content.Render();
            var height = el.getBoundingClientRect().As<DOMRect>().height;
            // Pins the current height inline so the collapse class has a fixed starting height to
            // animate from.
            el.style.height = $"{height}px";
            // Removes fade and show classes left by earlier animations before the collapse classes
            // are added.
            el.classList.remove("tss-fade-light", "tss-show", "tss-fade", "tss-fade-light-clickable");
            // The fade and collapse classes are added 50 ms later, after the pinned height has
            // been written.
            window.setTimeout((a) => {
                el.classList.add("tss-fade");
                el.classList.add("tss-collapse-animated");
            }, 50);
        }

        /// <summary>
        /// Makes this the static active element and hands it to `CommandManager`. Setting the
        /// active classes is left to that call. Mouse hover never scrolls, so the list does not
        /// jump under the pointer.
        /// </summary>
        public void Activate(ActivatedBy selectedBy)
        {
            ActiveElement = this;

            CommandManager.SetActiveHit(Owner, this, selectedBy);
            
            //hack, avoid having scrolling while mouse is hovering over.
            if (selectedBy != ActivatedBy.MouseOver)
            {
                // `scrollIntoViewIfNeeded` is not part of every browser's DOM. A thrown error
                // falls back to the standard `scrollIntoView`, which always scrolls.
                try
                {
                    _content.Render().scrollIntoViewIfNeeded();
                }
                catch
                {
                    // fallback, not supported by every browser
                    _content.Render().scrollIntoView();
                }
            }
        }

        /// <summary>
        /// Swaps in a re-rendered component without losing state. Active and selected state live in
        /// the old element's classes, so both are read first and re-applied to the new element
        /// afterwards.
        /// </summary>
        public void ReplaceContent(IComponent newComponent, IComponent newTitle, IComponent newIcon, SearchHit searchHit, bool keepOnTab)
        {
            var activeBy = IsActive;
            // False whenever selection is disabled, so a disabled hit is never re-selected below.
            var wasSelected = _selectionEnabled == true && IsSelected == true;

            // ### rendering logic: keep same height so element won't flicker when reloading it
            HTMLElement rendered;
            // The DOM swap is skipped when the old content isn't mounted. Only the fields and
            // stamps are then updated.
            if (_content.IsMounted())
            {
                HTMLElement existingChild = _content.Render();
                var height = existingChild.getBoundingClientRect().As<DOMRect>().height;
                HTMLElement newChild = newComponent.Render();
                // The new child starts at least as tall as the old one so the list does not shrink
                // and jump during the swap. The limit is cleared 50 ms later.
                newChild.style.minHeight = $"{height}px";
                // `replaceChild` puts the new element in the old one's place under the same
                // parent, keeping list order.
                existingChild.parentElement.replaceChild(newChild, existingChild);
                existingChild = newChild;
                window.setTimeout((a) => { newChild.style.minHeight = ""; }, 50);
            }

            _content = newComponent;
            _title = newTitle;
            _icon = newIcon;
            SearchHit = searchHit;

            rendered = _content.Render();
            // Re-stamps the uid and back-reference that `UnselectAny` and the drag handlers depend
            // on.
            rendered.dataset["uid"] = SearchHit.Node.UID.ToString();
            rendered["renderedHit"] = this;

            // wire css in case the new render doesn't have it
            _content.Class("rendered-search-result");

            // `querySelector` searches only descendants. The icon and title get the class unless
            // one of their descendants already has it.
            if (_icon != null && _icon.Render().querySelector(".rendered-search-result-icon") == null)
                _icon.Class("rendered-search-result-icon");

            if (_title != null && _title.Render().querySelector(".rendered-search-result-title") == null)
                _title.Class("rendered-search-result-title");

            // The setter runs even for NotActive, which only clears classes. For an active value
            // it also refreshes the info box.
            IsActive = activeBy;

            // Selection is written back only when enabled. The `IsSelected` setter also refreshes
            // the owner.
            if (_selectionEnabled == true)
                IsSelected = wasSelected;

            // With `keepOnTab` false, Tab no longer opens a menu for this hit.
            if (keepOnTab == false)
                OnTab = null;

            // The new Enter action clicks the first descendant with the tss-card class, or the
            // content element when there is none.
            OnEnter = () =>
            {
                var content = newComponent.Render();
                var result = content.querySelector<HTMLElement>(".tss-card").As<HTMLElement>();
                if (result != null)
                    result.click();
                else
                    content.click();
            };
        }

        /// <summary>
        /// Affects only later calls to `GetCommands`. A menu already built keeps its commands.
        /// </summary>
        public void SetExtraCommands(CommandDefinition[] extraCommands)
        {
            _extraCommands = extraCommands;
        }

        /// <summary>
        /// Uses the title as the Copy Text source and this hit's renderer as owner. No rendered
        /// component is passed, so Hide fades this hit through the renderer's global list.
        /// </summary>
        public IEnumerable<CommandDefinition> GetCommands()
        {
            return GetCommands(SearchHit, OnEnter, _title, _extraCommands, Owner);
        }

        /// <summary>
        /// An iterator: every enumeration rebuilds the list, so callers take `ToArray` once. Order
        /// is fixed: extra commands, Open or clipboard actions, space removal, then branches by
        /// node type or source. After those come calendar or note actions, favorites, AI, spaces,
        /// hide, clipboard and note commands, link and copy commands, and last the admin tools. A
        /// null `ownerSearchRenderer` drops the space removal and the new-tab view registration.
        /// </summary>
        public static IEnumerable<CommandDefinition> GetCommands(SearchHit searchHit, Action onEnter, IComponent copyTextFromComponent, CommandDefinition[] extraCommands = null, SearchRenderer ownerSearchRenderer = null, IComponent renderedComponent = null)
        {
            if (extraCommands != null)
            {
                foreach (var extraCommand in extraCommands)
                    yield return extraCommand;
            }

            // A null `onEnter` yields no Open or Copy command.
            if (onEnter != null)
            {
                // Entries of this type get Copy and Delete in place of Open. Delete keeps the
                // search box open.
                if (searchHit.Node.Type == "_ClipbardEntry")
                {
                    yield return new CommandDefinition(T.t("Copy"), "c", UIcons.Copy, () => {
                        onEnter();
                    });

                    yield return new CommandDefinition(T.t("Delete"), "d", UIcons.Trash, () =>
                    {
                        API.Desktop.DeleteClipboardItem(searchHit.Node.UID).FireAndForget();
                    })
                        .DoNotCloseSearchBoxAfter();
                }
                else
                {
                    // `IsOpenCommand` marks this command as the Open command.
                    yield return new CommandDefinition(T.t("Open"), "o", UIcons.FolderOpen, () => { onEnter(); }).IsOpenCommand();
                }
            }
            
            var node = searchHit.Node;

            // Stays null unless the owner is searching a space. It is also handed to `AddToSpace`
            // so that space is left out of the choices.
            UID.UID128 currentSpaceUID = null;
            //gives the user the possibility to remove from the space easily, when the search mentions it's in the space :)
            if (ownerSearchRenderer != null && ownerSearchRenderer.TryGetEndpoint(out var endpointParams) == true && endpointParams.First() == API.Search.SpacesSearchEndpoint().First())
            {
                currentSpaceUID = new UID.UID128(endpointParams.Skip(1).First());
                yield return new CommandDefinition(T.t("Remove from Space"), "r", UIcons.Minus, () => 
                {
                    // Removes the node from the space, then fades the hit registered for this node
                    // in the renderer's global map.
                    Task.Run(async () =>
                    {
                        await API.Spaces.RemoveFromCollection(currentSpaceUID, node.UID);
                        var renderedHit = SearchRenderer.GlobalRenderedHits[node.UID].Deref();
                        renderedHit.FadeThenCollapse();
                    }).FireAndForget();
                })
                .ShowForMultiSelection("remove-from-space");
            }

            // File entries: the commands depend on file kind, source, platform and settings.
            if (node.Type == "_FileEntry")
            {
                var source = node.GetString("Source");
                var unread = node.GetBool("Unread");

                // needed for compose mail
                var type = FileExtensions.MimeTypeToFileType(node.GetString("ContentType"));
                // Email files get only the actions their source supports. `IsSupportedTaskType`
                // returns feature flags, and each action below checks one of them.
                if (type == FilesType.Email)
                {
                    var supportedEmailAction = Mosaik.Views.FileEntryRendererForEmail.IsSupportedTaskType(source);
                    if (supportedEmailAction.HasFlag(Mosaik.Views.FileEntryRendererForEmail.EmailFeatures.SendMail))
                    {
                        yield return new CommandDefinition(T.t("Reply"), "r", UIcons.Envelope, () =>
                        {
                            Mosaik.Views.FileEntryRendererForEmail.OpenReply(node, null).FireAndForget();
                        })
                        .ShowAlsoOnViewAndPreview()
                        .FlipIcon();

                        // The AI reply opens a second menu of AI commands for this email rather
                        // than acting at once.
                        if (App.InterfaceSettings.HasChatAI)
                        {
                            // The label names the selected assistant template when one is set and
                            // uses "AI Assistant" otherwise.
                            yield return new CommandDefinition(T.t($"Reply with {ChatAIView.SelectedAIAssistantTemplate?.Value?.Name ?? "AI Assistant"}"), "a+i", UIcons.Envelope, () => {
                                CommandManager.ShowCommandsSearch(EmailComposerView.GetChatAICommands(node).ToArray(), null, ContextMenuSource.Keyboard);
                            })
                                .ShowAlsoOnViewAndPreview()
                                .IsAICommand()
                                .FlipIcon();
                        }

                        yield return new CommandDefinition(T.t("Reply All"), "r+a", UIcons.EnvelopePlus, () =>
                        {
                            Mosaik.Views.FileEntryRendererForEmail.OpenReplyAll(node).FireAndForget();
                        })
                        .ShowAlsoOnViewAndPreview();

                        yield return new CommandDefinition(T.t("Forward"), "f", UIcons.EnvelopeForward, () =>
                        {
                            Mosaik.Views.FileEntryRendererForEmail.OpenForwardEmail(node).FireAndForget();
                        })
                        .ShowAlsoOnViewAndPreview()
                        .FlipIcon();
                    }

                    if (supportedEmailAction.HasFlag(Mosaik.Views.FileEntryRendererForEmail.EmailFeatures.Archive))
                    {
                        yield return new CommandDefinition(T.t("Archive"), "a", UIcons.Archive, () =>
                        {
                            Mosaik.Views.FileEntryRendererForEmail.ArchiveEmail(node).FireAndForget();
                        })
                        .DoNotCloseSearchBoxAfter()
                        .ShowAlsoOnViewAndPreview()
                        .ShowForMultiSelection("archive-email");
                    }

                    if (supportedEmailAction.HasFlag(Mosaik.Views.FileEntryRendererForEmail.EmailFeatures.Delete))
                    {
                        yield return new CommandDefinition(T.t("Delete"), "d+t", UIcons.Trash, () =>
                        {
                            Mosaik.Views.FileEntryRendererForEmail.DeleteEmail(node).FireAndForget();
                        })
                        .DoNotCloseSearchBoxAfter()
                        .ShowAlsoOnViewAndPreview()
                        .ShowForMultiSelection("delete-email");
                    }

                    // Only one of the two toggles is offered, picked from the Unread flag read
                    // when the list was built.
                    if (supportedEmailAction.HasFlag(Mosaik.Views.FileEntryRendererForEmail.EmailFeatures.MarkRead))
                    {
                        yield return unread
                            ? new CommandDefinition(T.t("Mark as Read"), "m", UIcons.EnvelopeOpen, () =>
                            {
                                Mosaik.Views.FileEntryRendererForEmail.MarkRead(node, false).FireAndForget();
                            })
                            .DoNotCloseSearchBoxAfter()
                            .ShowAlsoOnViewAndPreview()
                            .ShowForMultiSelection("mark-email-as-read")
                            : new CommandDefinition(T.t("Mark as Unread"), "m", UIcons.Envelope, () =>
                            {
                                Mosaik.Views.FileEntryRendererForEmail.MarkUnread(node).FireAndForget();
                            })
                            .DoNotCloseSearchBoxAfter()
                            .ShowAlsoOnViewAndPreview()
                            .ShowForMultiSelection("mark-email-as-unread");
                    }

                    if (ElectronBridge.IsRunningOnElectron())
                    {
                        var url = node.GetString("Url");
                        if (url?.StartsWith("file://") == true)
                        {
                            // The reveal label comes from `Header`.
                            string revealText = Header.GetRevealText();
                            yield return new CommandDefinition(revealText, "s", UIcons.ShareAlt, () =>
                            {
                                ElectronBridge.ShowItemInFolder(url);
                            }).ShowAlsoOnViewAndPreview();

                            yield return new CommandDefinition(T.t("Copy Path"), "c", UIcons.Copy, () =>
                            {
                                ElectronBridge.CopyToClipboard(url);
                            });

                            yield return new CommandDefinition(T.t("Copy Folder Path"), "c", UIcons.Copy, () =>
                            {
                                ElectronBridge.CopyToClipboard(url.Substring(0, url.LastIndexOf('/')));
                            });
                        }
                        else if (Header.IsOpenableAppSource(source))
                        {
                            yield return new CommandDefinition(Header.GetOpenInText(source), "s", UIcons.ShareAlt, () =>
                            {
                                // The second argument is true when the command list was built
                                // without a renderer.
                                Files.RevealFile(node.UID, ownerSearchRenderer == null).FireAndForget();
                            })
                            .ShowAlsoOnViewAndPreview()
                            .ShowForMultiSelection("open-in-source");
                        }
                    }
                    else
                    {
                        if (Header.IsOpenableAppSource(source))
                        {
                            yield return new CommandDefinition(Header.GetOpenInText(source), "s", UIcons.ShareAlt, () =>
                            {
                                Files.RevealFile(node.UID, ownerSearchRenderer == null).FireAndForget();
                            })
                            .ShowAlsoOnViewAndPreview()
                            .ShowForMultiSelection("open-in-source");
                        }
                    }

                    // Downloads can be switched off for the whole interface.
                    if (!App.InterfaceSettings.DisableDownloads)
                    {
                        yield return new CommandDefinition(T.t("Download"), "d", UIcons.Download, () =>
                        {
                            Files.DownloadFile(node.UID).FireAndForget();
                        })
                        .ShowForMultiSelection("download");
                    }

                    // Move is offered only when the source supports it. The folder list loads when
                    // clicked and then opens as a nested menu.
                    if (supportedEmailAction.HasFlag(Mosaik.Views.FileEntryRendererForEmail.EmailFeatures.Move))
                    {
                        yield return new CommandDefinition(T.t("Move..."), "c", "fal fa-folder-upload", () => {

                            Task.Run(async () =>
                            {
                                var targets = await API.Desktop.PossibleMoveEmailTargets(node.UID);

                                // With no targets, a toast is shown and no menu opens.
                                if (targets.TargetMap.Any() == false)
                                {
                                    UI.Toast().Information(T.t("No other folders to move to"));
                                    return;
                                }

                                // Collects the shortcut prefixes already used, so each folder's
                                // shortcut is built from a letter prefix no earlier folder took.
                                var addedCommands = new HashSet<string>();
                                var commands =
                                    targets.TargetMap
                                           .Select(kv =>
                                           {
                                               var nameLower = kv.Value.DisplayName.ToLower();
                                               var nameFirstLetter = new String(nameLower.Where(char.IsLetter).Take(1).ToArray());
                                               var length = 1;
                                               // Lengthens the prefix until it is unused or the
                                               // name runs out of letters. For "Archive",
                                               // "Accounts" and "Acme" in turn: "a", then "ac",
                                               // then "acm". A name without letters gets an empty
                                               // prefix.
                                               while(addedCommands.Contains(nameFirstLetter) && length < nameLower.Count(char.IsLetter))
                                               {
                                                   length++;
                                                   nameFirstLetter = new String(nameLower.Where(char.IsLetter).Take(length).ToArray());
                                               }

                                               addedCommands.Add(nameFirstLetter);

                                               // Joins the prefix letters with plus signs: "acm"
                                               // becomes the shortcut "a+c+m".
                                               var commandName = string.Join("+", nameFirstLetter.ToCharArray().Select(ch => ch.ToString()));
                                               return new CommandDefinition(kv.Value.DisplayName, commandName, UIcons.FolderOpen, () => {

                                                   Mosaik.Views.FileEntryRendererForEmail.MoveEmail(node, kv.Value.UID, kv.Value.DisplayName).FireAndForget();
                                               });
                                           })
                                .ToArray();

                                CommandManager.ShowCommandsSearch(commands, null, ContextMenuSource.Keyboard);
                            }).FireAndForget();
                        })
                        .DoNotCloseSearchBoxAfter();
                    }

                    // Email files add the AI ask and summarize pair.
                    if (App.InterfaceSettings.HasChatAI)
                    {
                        yield return ChatAIAskCommand(node);
                        yield return ChatAISummarizeCommand(node);
                    }
                }
                else if (App.IsDesktopApp == true)
                {
                    string openInSourceText = Header.GetOpenInText(source);
                    yield return new CommandDefinition(openInSourceText, "o", UIcons.FolderOpen, () => {
                        Files.RevealFile(node.UID).FireAndForget();
                    })
                    .ShowForMultiSelection("open-in-source")
                    .ShowAlsoOnViewAndPreview();


                    // Copy Image is offered only for files whose content type maps to an image.
                    if (type == FilesType.Image)
                    {
                        yield return new CommandDefinition(T.t("Copy Image"), "c+i", UIcons.Copy, () => {
                            API.Desktop.CopyImageFromFileToClipboard(node.UID).FireAndForget();
                        })
                        .ShowAlsoOnViewAndPreview();
                    }

                    //clipboard and drive
                    if (source.Contains("Computer"))
                    {
                        // Open With is offered only on Windows.
                        if (ElectronBridge.OS == OS.Windows)
                        {
                            yield return new CommandDefinition(T.t("Open With"), "c", UIcons.Mouse, () => {
                                Files.RevealFile(node.UID, false, true).FireAndForget();
                            });
                        }

                        yield return new CommandDefinition(T.t("Copy Path"), "c", UIcons.Copy, () => {
                            // The path is fetched from the server when clicked. The continuation
                            // copies the result, or a fallback text when the task did not
                            // complete.
                            API.Files.GetFilePath(node.UID).ContinueWith(t => ElectronBridge.CopyToClipboard(t.IsCompleted ? t.Result : T.t("Error copying path")));
                        })
                        .ShowAlsoOnViewAndPreview();

                        yield return new CommandDefinition(T.t("Copy Folder Path"), "c", UIcons.Copy, () => {
                            // `GetFolderFromPath` cuts at the last slash or backslash.
                            API.Files.GetFilePath(node.UID).ContinueWith(t => ElectronBridge.CopyToClipboard(t.IsCompleted ?
                                RenderedSearchResult.GetFolderFromPath(t.Result)
                                : T.t("Error copying path")));
                        });
                    }

                    //other integrations
                    if (Mosaik.Components.Sources.SupportsOpenInEnclosingFolder(node.GetString("Source")))
                    {
                        string openInFolderText = Header.GetOpenInFolderText(source);
                        yield return new CommandDefinition(openInFolderText, "f", UIcons.ShareAlt, () => {
                            Files.OpenParentFolder(node.UID).FireAndForget();
                        });
                    }

                    // Downloads and exports are offered only for non-local sources.
                    if (source.Contains("Computer") == false)
                    {
                        if (!App.InterfaceSettings.DisableDownloads)
                        {
                            yield return new CommandDefinition(T.t("Download"), "d", UIcons.Download, () => {
                                Files.DownloadFile(node.UID).FireAndForget();
                            })
                            .ShowForMultiSelection("download");

                            if (node.HasOwnProperty("ContentType"))
                            {
                                // Each export entry yields one command. `Item1` is passed to
                                // `DownloadFile`, `Item2` is the label and `Item3` the icon, with
                                // the download icon when null.
                                foreach (var data in Mosaik.Components.Nodes._FileEntryRenderer.GetExportFileInfo(node.GetString("ContentType")))
                                {
                                    yield return new CommandDefinition(data.Item2, "e", data.Item3 ?? UIcons.Download, () => {
                                        Files.DownloadFile(node.UID, data.Item1).FireAndForget();
                                    });
                                }
                            }
                        }
                    }

                    if(App.InterfaceSettings.HasChatAI && IsSupportedChatNodeType(node.Type))
                    {
                        yield return ChatAIAskCommand(node);
                        yield return ChatAISummarizeCommand(node);
                    }

                    // Office desktop commands need a URL or the Computer source, and Windows or
                    // macOS. At most one is yielded: the first that matches the file type and the
                    // enabled app.
                    if ((!string.IsNullOrEmpty(node.GetString("Url")) || (node.TryGetSource(out var nSource) && nSource == "Computer"))
                        && (ElectronBridge.OS == OS.Windows || ElectronBridge.OS == OS.MacOS))
                    {
                        if (type == FilesType.WordDocument && App.InterfaceSettings.HasWord && Header.CanBeOpenedOnOfficeDesktop(source))
                        {
                            yield return new CommandDefinition(T.t("Open in Word (desktop)"), "x", UIcons.File, () =>
                            {
                                Files.OpenInOfficeDesktopApp(node.UID).FireAndForget();
                            }).ShowAlsoOnViewAndPreview().ShowForMultiSelection("open-in-desktop");
                        }
                        else if (type == FilesType.PowerPoint && App.InterfaceSettings.HasPowerPoint && Header.CanBeOpenedOnOfficeDesktop(source))
                        {
                            yield return new CommandDefinition(T.t("Open in PowerPoint (desktop)"), "x", UIcons.FilePpt, () =>
                            {
                                Files.OpenInOfficeDesktopApp(node.UID).FireAndForget();
                            }).ShowAlsoOnViewAndPreview().ShowForMultiSelection("open-in-desktop");
                        }
                        else if (type == FilesType.Sheet && App.InterfaceSettings.HasExcel && Header.CanBeOpenedOnOfficeDesktop(source))
                        {
                            yield return new CommandDefinition(T.t("Open in Excel (desktop)"), "x", UIcons.FileExcel, () =>
                            {
                                Files.OpenInOfficeDesktopApp(node.UID).FireAndForget();
                            }).ShowAlsoOnViewAndPreview().ShowForMultiSelection("open-in-desktop");
                        }
                    }

                    // Forward shortcuts are numbered only over non-empty values. With values Work,
                    // empty and Home, the shortcuts are "f+1" for Work and "f+2" for Home.
                    if (App.InterfaceSettings.EmailTasks?.Any() == true)
                    {
                        int counstSend = 1;
                        foreach (var kv in App.InterfaceSettings.EmailTasks)
                        {
                            if (!string.IsNullOrEmpty(kv.Value))
                            {
                                yield return new CommandDefinition(T.t($"Forward with {kv.Value}"), $"f+{counstSend}", UIcons.Envelopes, () => {
                                    API.Desktop.OpenForwardAttachment(node.UID, kv.Key).FireAndForget();
                                });
                                counstSend++;
                            }
                        }
                    }
                }
                else
                {
                    if (ElectronBridge.IsRunningOnElectron())
                    {
                        var url = node.GetString("Url");
                        if (url?.StartsWith("file://") == true)
                        {
                            string revealText = Header.GetRevealText();
                            yield return new CommandDefinition(revealText, "o", UIcons.ShareAlt, () =>
                            {
                                ElectronBridge.ShowItemInFolder(url);
                            }).ShowAlsoOnViewAndPreview();


                            yield return new CommandDefinition(T.t("Copy Path"), "c", UIcons.Copy, () =>
                            {
                                ElectronBridge.CopyToClipboard(url);
                            }).ShowAlsoOnViewAndPreview();

                            yield return new CommandDefinition(T.t("Copy Folder Path"), "c", UIcons.Copy, () =>
                            {
                                ElectronBridge.CopyToClipboard(url.Substring(0, url.LastIndexOf('/')));
                            });
                        }
                    }

                    if (!App.InterfaceSettings.DisableDownloads)
                    {
                        yield return new CommandDefinition(T.t("Download"), "d", UIcons.Download, () =>
                        {
                            Files.DownloadFile(node.UID).FireAndForget();
                        })
                        .ShowForMultiSelection("download");

                        if (node.HasOwnProperty("ContentType"))
                        {
                            foreach (var data in Mosaik.Components.Nodes._FileEntryRenderer.GetExportFileInfo(node.GetString("ContentType")))
                            {
                                yield return new CommandDefinition(data.Item2, "e", data.Item3 ?? UIcons.Download, () => {
                                    Files.DownloadFile(node.UID, data.Item1).FireAndForget();
                                });
                            }
                        }
                    }

                    if (App.InterfaceSettings.HasChatAI && IsSupportedChatNodeType(node.Type))
                    {
                        yield return ChatAIAskCommand(node); 
                        yield return ChatAISummarizeCommand(node);
                    }
                }

                // Every file entry ends its branch with the extracted-text viewer.
                yield return new CommandDefinition(T.t("View text"), "v+t", UIcons.FileMedical, () => {
                    Files.ViewExtractedContent(node.UID).FireAndForget();
                });
            }
            else if (node.TryGetSource(out var nodeSource))
            {
                string url;
                // Needs a non-blank Url, and skips sources whose name begins with "Email ".
                if (node.UnsafeTryGetAs<string>("Url", out url) == true && !string.IsNullOrWhiteSpace(url) && !nodeSource.StartsWith("Email "))
                {
                    // Notion and Evernote are detected only when the source prefix and the URL
                    // host text both match.
                    var isNotion = nodeSource.StartsWith("Notion") ? url.Contains("notion.so/") : false;
                    var isEvernote = nodeSource.StartsWith("Evernote") ? url.Contains("evernote.com") : false;

                    if (isNotion)
                    {
                        // The preference picks which variant gets the primary "x" shortcut and
                        // also shows on view and preview. The other variant gets "x+w" or "x+a".
                        if (App.InterfaceSettings.PreferNotionDesktopApp)
                        {
                            yield return new CommandDefinition(T.t("Open in Notion"), "x", UIcons.ShareAlt, () => {
                                ElectronBridge.OpenNewWindow(url.Replace("https://", "notion://"), true);
                            })
                                .ShowAlsoOnViewAndPreview()
                                .ShowForMultiSelection("open-in-desktop");

                            yield return new CommandDefinition(T.t("Open in Notion (website)"), "x+w", UIcons.ShareAlt, () => {
                                ElectronBridge.OpenNewWindow(url, true);
                            }).ShowForMultiSelection("open-in-source");
                        }
                        else
                        {
                            yield return new CommandDefinition(T.t("Open in Notion"), "x", UIcons.ShareAlt, () => {
                                ElectronBridge.OpenNewWindow(url, true);
                            })
                            .ShowAlsoOnViewAndPreview()
                            .ShowForMultiSelection("open-in-source");

                            yield return new CommandDefinition(T.t("Open in Notion (app)"), "x+a", UIcons.ShareAlt, () => {
                                ElectronBridge.OpenNewWindow(url.Replace("https://", "notion://"), true);
                            })
                                .ShowForMultiSelection("open-in-desktop");

                        }
                    }
                    else if (isEvernote)
                    {
                        // The Evernote app link is read from the node's Metadata dictionary and
                        // may be absent.
                        var metadata = node.UnsafeGetAs<Dictionary<string, string>>("Metadata");
                        var appUrl = H5.Script.Get(metadata, "EvernoteTask_AppUrl").As<string>();

                        if (App.InterfaceSettings.PreferEvernoteDesktopApp)
                        {
                            yield return new CommandDefinition(T.t("Open in Evernote"), "x", UIcons.ShareAlt, () => {
                                ElectronBridge.OpenNewWindow(appUrl, true);
                            })
                            .ShowAlsoOnViewAndPreview()
                            .ShowForMultiSelection("open-in-desktop");

                            yield return new CommandDefinition(T.t("Open in Evernote (website)"), "x+w", UIcons.ShareAlt, () => {
                                ElectronBridge.OpenNewWindow(url, true);
                            }).ShowForMultiSelection("open-in-source");
                        }
                        else
                        {
                            yield return new CommandDefinition(T.t("Open in Evernote"), "x", UIcons.ShareAlt, () => {
                                ElectronBridge.OpenNewWindow(url, true);
                            })
                            .ShowAlsoOnViewAndPreview()
                            .ShowForMultiSelection("open-in-source");

                            yield return new CommandDefinition(T.t("Open in Evernote (app)"), "x+a", UIcons.ShareAlt, () => {
                                ElectronBridge.OpenNewWindow(appUrl, true);
                            })
                            .ShowForMultiSelection("open-in-desktop");
                        }
                    }
                    else
                    {
                        // Any other sourced URL gets a single open-in command named after the
                        // source.
                        yield return new CommandDefinition(Header.GetOpenInText(nodeSource), "x", UIcons.ShareAlt, () => {
                            ElectronBridge.OpenNewWindow(url, true);
                        })
                            .ShowAlsoOnViewAndPreview()
                            .ShowForMultiSelection("open-in-source");
                    }
                }
                else if (nodeSource == "Computer" && node.Type == "_Folder")
                {
                    yield return new CommandDefinition(Header.GetOpenInText(nodeSource), "x", UIcons.ShareAlt, () =>
                    {
                        API.Files.TryOpenLocalFolder(node.UID);
                    })
                    .ShowAlsoOnViewAndPreview()
                    .ShowForMultiSelection("open-in-source");
                }

                if (App.InterfaceSettings.HasChatAI && IsSupportedChatNodeType(node.Type))
                {
                    yield return ChatAIAskCommand(node);
                    yield return ChatAISummarizeCommand(node);
                }
            }
            else if (node.Type == "_Contact")
            {
                // Reads the email tasks that can send once, and captures them in the closures
                // below.
                var clone = new
                {
                    emailSendTasks = App.InterfaceSettings.GetEmailTasksForSending()
                };

                // Email actions need a non-blank address and at least one sending account.
                if (string.IsNullOrWhiteSpace(node.GetString("Email")) == false && clone.emailSendTasks.Any())
                {
                    // One account gets a single "s+e" command. Several get "s+1", "s+2" and so on,
                    // in the order the accounts are listed.
                    if (clone.emailSendTasks.Length == 1)
                    {
                        yield return new CommandDefinition(T.t("Send email"), "s+e", UIcons.Envelope, () =>
                        {
                            API.Desktop.OpenNewEmailTo(node.UID, clone.emailSendTasks.First().Key).FireAndForget();
                        });
                    }
                    else
                    {
                        int counstSend = 1;
                        foreach (var kv in clone.emailSendTasks)
                        {
                            // Copied to a local before the lambda, so each command sends from its
                            // own account.
                            var emailFrom = kv.Key;
                            yield return new CommandDefinition(T.t($"Send email from {emailFrom}"), $"s+{counstSend}", UIcons.Envelope, () =>
                            {
                                API.Desktop.OpenNewEmailTo(node.UID, emailFrom).FireAndForget();
                            });
                            counstSend++;
                        }
                    }

                    yield return new CommandDefinition(T.t("Copy email address"), "c", UIcons.Copy, () => {
                        ElectronBridge.CopyToClipboard(node.GetString("Email"));
                    });
                }

                // Each external link yields its own command. Slack and Twitter links are
                // recognized by host text, and other non-blank links are labelled with their host.
                if (node.UnsafeTryGetAs<string[]>("ExternalLinks", out var links))
                {
                    foreach (var url in links)
                    {
                        if (url.Contains("slack.com"))
                        {
                            yield return new CommandDefinition(T.t("Open on Slack"), "c", "fab fa-slack", () => {
                                ElectronBridge.OpenNewWindow(url, true);
                            })
                                .ShowAlsoOnViewAndPreview()
                                .ShowForMultiSelection("open-in-source");
                        }
                        else if (url.Contains("twitter.com"))
                        {
                            yield return new CommandDefinition(T.t("Open on Twitter"), "c", "fab fa-twitter", () => {
                                ElectronBridge.OpenNewWindow(url, true);
                            })
                                .ShowAlsoOnViewAndPreview()
                                .ShowForMultiSelection("open-in-source");
                        }
                        else if (!string.IsNullOrWhiteSpace(url))
                        {
                            var host = new URL(url.Contains("://") ? url : "https://" + url).host;

                            yield return new CommandDefinition(T.t($"Open on {host}"), "c", UIcons.ShareAlt, () => {
                                ElectronBridge.OpenNewWindow(url, true);
                            })
                                .ShowAlsoOnViewAndPreview()
                                .ShowForMultiSelection("open-in-source");
                        }
                    }
                }
            }

            // event specific
            if (node.Type == "_CalendarEvent")
            {
                yield return new CommandDefinition(T.t("Email Attendees"), "s", UIcons.Mailbox, () => {
                    Task.Run(async () =>
                    {
                        // The email account and the event load at the same time. The composer
                        // opens only when an account is connected.
                        var emailAccountTask = API.DataSources.GetEmailTask(node.UID);
                        var calendarEventTask = API.Calendar.GetEvent(node.UID, false);

                        await Task.WhenAll(emailAccountTask, calendarEventTask);

                        var emailAccountUID = emailAccountTask.Result;
                        var calendarEvent = calendarEventTask.Result;
                        
                        if (UID.UID128.IsNull(emailAccountUID))
                        {
                            UI.Toast().Information(T.t("Connect your email account first, to send an email to the event attendees."));
                            return;
                        }

                        // The composer is created with the attendees' contact UIDs, the event and
                        // the Forward action.
                        new EmailComposerView(emailAccountUID, null,
                            calendarEvent.Attendees.Select(a => a.ContactUID).ToArray(), null, null, null, calendarEvent, Schema.EmailAction.Forward)
                         .ShowAsModal();
                    }).FireAndForget();
                })
                .ShowAlsoOnViewAndPreview();

                // Edit and delete need the UserCanEdit property to be present and true.
                if (node.HasOwnProperty("UserCanEdit") && node.GetBool("UserCanEdit"))
                {
                    var editCommand = new CommandDefinition(T.t("Edit event"), "x", UIcons.Calendar, () => {
                        new CalendarEventEditor().ShowEditAsync(node.UID,
                            () => NodePreview.CloseAny(node.UID),
                            () => NodePreview.CloseAny(node.UID))
                            .FireAndForget();
                    })
                        .ShowAlsoOnViewAndPreview();

                    // Registers this edit command as the target of a tutorial tip.
                    Tutorial.RegisterTip(UserTips.EditEvent, editCommand, TutorialItem.Tooltip(
                        T.t("Edit Events"),
                        T.t("Event's can be edited in Contoso. They are synced to the cloud."),
                        ""));

                    yield return editCommand;

                    yield return
                        new CommandDefinition(T.t("Delete event"), "d", UIcons.Trash, () => {

                            bool isReccurrent = node.GetBool("IsRecurrent"),
                                 hasAttendees = node.GetBool("HasAttendees");

                            // The recurrence flag decides which delete choices are shown. Any open
                            // preview of the event closes afterwards.
                            CalendarEventEditor.ShowDeleteEventCommands(isReccurrent, node.UID, () =>
                            {
                                NodePreview.CloseAny(node.UID);
                            });
                        }).ShowAlsoOnViewAndPreview();
                }

                yield return
                new CommandDefinition(T.t("Change Attendance"), "a", Icons.AttendanceIcon, () => {

                    bool isReccurrent = node.GetBool("IsRecurrent"),
                         hasAttendees = node.GetBool("HasAttendees");

                    CalendarEventEditor.ShowChangeAttendanceEventCommands(isReccurrent, node.UID, () =>
                    {
                        // The preview reopens only if one was open and was closed by `CloseAny`.
                        if (NodePreview.CloseAny(node.UID) == true)
                            NodePreview.For(node.UID);
                    });
                }).ShowAlsoOnViewAndPreview();
            }
            else if (node.Type == "_Note" && !App.IsDesktopApp)
            {
                // Notes are shareable only outside the desktop app. Clicking makes the note shared
                // before its access list is read.
                yield return new CommandDefinition(T.t("Share"), "s", UIcons.ShareAlt, () =>
                {
                    var title = Labels.Get(searchHit.Node, _NoteRenderer._labelFieldStatic);
                    var icon = node.GetString("Icon");

                    Task.Run(async () =>
                    {
                        await API.Share.MakeShared(node.UID);
                        AccessListResponse accessList = await API.Share.ListAccess(node.UID);

                        // The modal's callbacks map to the share API: add users, remove access,
                        // remove admin, grant admin and make private, in that order.
                        Mosaik.Components.ShareModal.ShowNoteShareModal(
                            title,
                            icon,
                            accessList.Members,
                            accessList.Admins,
                            users =>
                            {
                                return API.Share.AddUserAccess(node.UID, users.Select(u => u.Node.UID).ToArray());
                            },
                            userUID =>
                            {
                                return API.Share.RemoveAccess(node.UID, userUID);
                            },
                            userUID =>
                            {
                                return API.Share.RemoveAdmin(node.UID, userUID);
                            },
                            userUID =>
                            {
                                return API.Share.GrantAdmin(node.UID, userUID);
                            },
                            () =>
                            {
                                return API.Share.MakePrivate(node.UID);
                            }
                        );
                    }).FireAndForget();
                });
            }

            // The label reflects the pin state when the list was built, while the click handler
            // reads `Pinned` again. A hit pinned after the menu opened is therefore unpinned even
            // though the label says Add.
            yield return new CommandDefinition(
                !searchHit.Pinned == true ? T.t("Add to Favorites") : T.t("Remove from Favorites"),
                "f", "fi-sr-star",
                () =>
                {
                    if (searchHit.Pinned == true)
                    {
                        //remove
                        API.Nodes.UnpinNode(searchHit.Node.UID)
                                    .ContinueWith(t =>
                                    {
                                        // Unpinning also hides the node, but only when the search
                                        // box runs as the app command bar.
                                        if (SearchBoxComponent.IsAppCommandBar == true)
                                            HideAnyIfVisible(node, renderedComponent);

                                        searchHit.Pinned = false;
                                        // After the server call, the hit's flag is updated and the
                                        // spaces view reloads.
                                        return Mosaik.Views.SpacesView.LoadDataAsync();
                                    }).FireAndForget();
                    }
                    else
                    {
                        API.Nodes.PinNode(searchHit.Node.UID)
                                .ContinueWith(t =>
                                {
                                    searchHit.Pinned = true;
                                    return Mosaik.Views.SpacesView.LoadDataAsync();
                                }).FireAndForget();
                    }
                }
            )
            .ShowForMultiSelection(!searchHit.Pinned == true ? "add-to-favorites" : "remove-from-favorites");

            // Limited to node types whose name does not start with an underscore, and to supported
            // chat types.
            if(App.InterfaceSettings.HasChatAI && node.Type.StartsWith("_") == false && IsSupportedChatNodeType(node.Type))
            {
                yield return ChatAIAskCommand(node);
                yield return ChatAISummarizeCommand(node);
            }

            // A single node and a multi-selection both go through `AddToSpace`. The space being
            // searched, if any, is left out.
            yield return new CommandDefinition(T.t("Add to Space"), "y", UIcons.Layers, () => {
                AddToSpace(new[] { node }, currentSpaceUID);
            }).ShowForMultiSelection(
                "add-to-space",
                node,
                nodes =>
                {
                    AddToSpace(nodes, currentSpaceUID);
                }
            );

            // Hiding can be switched off. The command keeps the search box open and removes the
            // node from visible lists.
            if (App.InterfaceSettings.DisableHide == false)
            {
                yield return new CommandDefinition(T.t("Hide"), "h", UIcons.EyeCrossed, () =>
                {
                    API.Nodes.HideNodeAsync(node.UID).FireAndForget();
                    UI.Toast().Success(T.t("Item hidden!\nYou can manage hidden items under Preferences"));
                    //remove from ui, hide any visible
                    HideAnyIfVisible(node, renderedComponent);
                })
                .DoNotCloseSearchBoxAfter()
                .ShowForMultiSelection("hide-node");
            }

            if (searchHit.Node.Type == "_ClipboardEntry")
            {
                yield return new CommandDefinition(T.t("Copy"), "c", UIcons.Copy, () => {
                    // Called on the clipboard view before the copy request is sent.
                    ClipboardView.IgnoreUpdateOnce();
                    API.Desktop.CopyToClipboard(node.UID).FireAndForget();
                }).ShowAlsoOnViewAndPreview().ShowForMultiSelection("delete");

                yield return new CommandDefinition(T.t("Delete"), "d", UIcons.Trash, () => {
                    API.Desktop.DeleteClipboardEntry(node.UID).FireAndForget();
                }).ShowAlsoOnViewAndPreview().ShowForMultiSelection("delete");
            }

            // Deleting a note leaves the page for the notes route when the current URL holds the
            // note's UID.
            if (searchHit.Node.Type == "_Note")
            {
                yield return new CommandDefinition(T.t("Delete"), "d", UIcons.Trash, () => {
                    API.Notes.DeleteAsync(node.UID).FireAndForget();

                    // navigate to notes for a quick fix
                    if (window.location.href.Contains((string)node.UID))
                        Router.Navigate("#/notes");

                }).ShowForMultiSelection("delete");
            }
            else if (App.InterfaceSettings.EnableNotes == true)
            {
                // When notes are on, other nodes get a command that creates a note for this node.
                yield return new CommandDefinition(T.t("Add a note"), "n+t", UIcons._note, () => {
                    _NoteRenderer.NewNote(node.UID).FireAndForget();
                });
            }

            // Offered only in a plain browser: not the desktop app, not Electron, and not for file
            // entries.
            if (node.Type != "_FileEntry" && !App.IsDesktopApp && !ElectronBridge.IsRunningOnElectron())
            {
                yield return new CommandDefinition(!ElectronBridge.IsRunningOnElectron() ? T.t("Open in new tab") : T.t("Open in new window"), "t", UIcons.FolderOpen, () => {
                    // Registers the view against the last search query only when a renderer exists
                    // and its query UID looks valid.
                    if (ownerSearchRenderer != null && UID.UID128.LooksValid((string)ownerSearchRenderer.LastSearchQueryUID))
                        Mosaik.Components.Header.RegisterView(node.UID, ownerSearchRenderer.LastSearchQueryUID);

                    ElectronBridge.OpenNewWindow("#/node/" + node.UID + "/");
                })
                .ShowForMultiSelection("open-in-new-tab");
            }

            // generic extra commands
            if (!App.IsDesktopApp)
            {
                // Copy Text takes the text content of the element the component renders when
                // clicked.
                if (copyTextFromComponent != null)
                {
                    yield return new CommandDefinition(T.t("Copy Text"), "c", UIcons.Copy, () => {
                        ElectronBridge.CopyToClipboard(copyTextFromComponent.Render().textContent);
                    });
                }

                yield return new CommandDefinition(T.t("Copy Link"), "l", UIcons.LinkCopy, () => {
                    // The link is everything before the first '#' in the current address, plus the
                    // node route. Several nodes are copied one per line.
                    ElectronBridge.CopyToClipboard(window.location.href.Split('#').First() + "#/node/" + node.UID);
                }).ShowForMultiSelection("copy-link", node, nodes => {
                    var baseUrl = window.location.href.Split('#').First();
                    ElectronBridge.CopyToClipboard(string.Join("\n", nodes.Select(u => baseUrl + $"#/node/{u.UID}")));
                });

                if (App.InterfaceSettings.EnableGraph)
                {
                    yield return new CommandDefinition(T.t("View on graph"), "g", UIcons.Global, () => {
                        Router.Navigate("#/graph?uids=" + node.UID);
                    }).ShowForMultiSelection("view-on-graph", node, nodes => {
                        // The graph route takes every selected UID joined by semicolons.
                        Router.Navigate("#/graph?uids=" + String.Join(";",nodes.Select(n => n.UID.ToString())));
                    });
                }
            }
            else //desktop specific
            {
                // The desktop app copies the node's own Url instead. The same source and Url rules
                // as the open-in branch apply.
                string url;
                if (node.UnsafeTryGetAs<string>("Url", out url) == true && node.TryGetSource(out var source1) && !string.IsNullOrWhiteSpace(url) && !source1.StartsWith("Email "))
                {
                    yield return new CommandDefinition(T.t("Copy Link"), "l", UIcons.Copy, () => {
                        ElectronBridge.CopyToClipboard(url);
                    });
                }
            }


            // admin only
            if (CurrentUser.IsAdmin)
            {
                // Admin copies of UIDs put several on separate lines.
                yield return new CommandDefinition(T.t("Copy UID"), "u", UIcons.Copy, () => {
                    ElectronBridge.CopyToClipboard((string)node.UID);
                }).ShowForMultiSelection("copy-uid", node, nodes => {
                    ElectronBridge.CopyToClipboard(string.Join("\n", nodes.Select(u => u.UID)));
                });
                
                yield return new CommandDefinition(T.t("Copy as json"), "u", UIcons.CodeSimple, () => {
                    // Serializes the node with a two-space indent. The replacer returns every
                    // value unchanged.
                    ElectronBridge.CopyToClipboard(H5.Core.es5.JSON.stringify(node,
                    (k, v) => v, 2));
                });

                yield return new CommandDefinition(T.t("Edit node"), "e", UIcons.Edit, () =>
                {
                    Task.Run(async () =>
                    {
                        // The admin package is loaded before the editor opens. Saving refreshes
                        // the owner's search when there is one.
                        await AdminBridge.LoadAdminPackage();
                        AdminBridge.ShowNodeEditorModal(node, () =>
                        {
                            ownerSearchRenderer?.RefreshSearch();
                        });
                    }).FireAndForget();
                });

                yield return new CommandDefinition(T.t("Delete this node"), "d", UIcons.Trash, () => {
                    // Deletion waits for confirmation. After deleting, it navigates away if the
                    // address hash contains the node's UID.
                    UI.Dialog(T.t($"Do you really want to delete this node?"), true).Dark()
                        .YesNo(() => {
                            Task.Run(async () =>
                            {
                                await API.Nodes.Delete(node.UID);

                                if (window.location.hash.Contains((string)node.UID))
                                    Router.Navigate("/#");
                            });

                        }, () => {
                        }, b => b.SetText(T.t("Delete")).SetIcon("fal fa-trash-alt").Danger(),
                        b => b.SetText(T.t("Cancel")));
                });

                // The Data Hub link is hidden while already inside the admin data pages.
                if (!window.location.href.Contains("#/admin/data"))
                {
                    yield return new CommandDefinition(T.t($"Open type on Data Hub"), "d+h", UIcons.CloudDatabase, () => {
                        Router.Navigate("#/admin/data/nodes?schema=" + node.Type);
                    });
                }
            }
        }

        /// <summary>
        /// The ask command starts a chat with one node, or with all selected nodes through the
        /// multi-selection handler. It opens the chat only when the API returns one.
        /// </summary>
        private static CommandDefinition ChatAIAskCommand(Node node)
        {
            return new CommandDefinition(T.t($"Ask {ChatAIView.SelectedAIAssistantTemplate?.Value?.Name ?? "AI Assistant"}"), "a+i", UIcons.Bolt, () => {
                System.Threading.Tasks.Task.Run(async () => {
                    var result = await API.ChatAI.NewChatWithNode(null, node.UID);
                    if (result != null)
                        Router.Navigate(DefaultRoutes.ChatAI.OpenChat(result.UID));
                });
            })
                .ShowAlsoOnViewAndPreview()
                .IsAICommand()
                .ShowForMultiSelection(
                    "chat-with-nodes",
                    node,
                    (nodes) =>
                    {
                        System.Threading.Tasks.Task.Run(async () => {
                            var result = await API.ChatAI.NewChatWithNodes(null, nodes.Select(n => n.UID).ToArray());
                            if (result != null)
                                Router.Navigate(DefaultRoutes.ChatAI.OpenChat(result.UID));
                        })
                        .FireAndForget();
                    }
                );
        }

        /// <summary>
        /// Lists languages whose order is above zero, highest order first and then by name. Each
        /// choice runs the translate prompt on the node, or on all selected nodes, and opens the
        /// resulting chat.
        /// </summary>
        private static CommandDefinition ChatAITranslateCommand(Node node)
        {
            return new CommandDefinition(T.t($"Translate with {ChatAIView.SelectedAIAssistantTemplate?.Value?.Name ?? "AI Assistant"}"), "a+t", UIcons.Language, () => {
                System.Threading.Tasks.Task.Run(async () => {
                    var languages = new List<CommandDefinition>();
                    // The list is built inside the task, and the language menu opens once every
                    // entry is added.
                    foreach (var l in Enum.GetValues(typeof(Language)).Cast<Language>().Where(l => ChatAIView.GetLanguageOrder(l) > 0).OrderByDescending(l => ChatAIView.GetLanguageOrder(l)).ThenBy(l => l.ToString()))
                    {
                        languages.Add(NodeLanguage(l, () => {
                            System.Threading.Tasks.Task.Run(async () => {

                                var renderer = NodeRenderer.GetFor(node.Type);

                                // A renderer that implements `INodeCustomStyle` supplies the label
                                // instead of the label field.
                                var label = Labels.Get(node, renderer.LabelField);
                                var customRenderer = renderer as INodeCustomStyle;
                                if (customRenderer != null)
                                    label = customRenderer.GetLabel(node);

                                var title = T.t($"Translate {label} to {l.ToString().Replace('_', ' ')}");

                                var result = await API.ChatAI.RunPromptOnNode(null, node.UID, ChatAIView.ActionPrompts.Translate(null, l));
                                if (result != null)
                                    Router.Navigate(DefaultRoutes.ChatAI.OpenChat(result.UID));
                            });
                        }));
                    }
                    CommandManager.ShowCommandsSearch(languages, null, ContextMenuSource.Keyboard);
                });
            })
                .ShowAlsoOnViewAndPreview()
                .IsAICommand()
                .ShowForMultiSelection(
                    "chat-with-nodes",
                    node,
                    (nodes) =>
                    {
                        List<CommandDefinition> languages = new List<CommandDefinition>();
                        foreach (var l in Enum.GetValues(typeof(Language)).Cast<Language>().Where(l => ChatAIView.GetLanguageOrder(l) > 0).OrderByDescending(l => ChatAIView.GetLanguageOrder(l)).ThenBy(l => l.ToString()))
                        {
                            languages.Add(NodeLanguage(l, () => {
                                System.Threading.Tasks.Task.Run(async () => {

                                    var renderer = NodeRenderer.GetFor(node.Type);

                                    var label = Labels.Get(node, renderer.LabelField);
                                    var customRenderer = renderer as INodeCustomStyle;
                                    if (customRenderer != null)
                                        label = customRenderer.GetLabel(node);

                                    var title = T.t($"Translate to {l.ToString().Replace('_', ' ')}");

                                    var result = await API.ChatAI.RunPromptOnNodes(null, nodes.Select(n => n.UID).ToArray(), ChatAIView.ActionPrompts.Translate(null, l));
                                    if (result != null)
                                        Router.Navigate(DefaultRoutes.ChatAI.OpenChat(result.UID));
                                });
                            }));
                        }
                        CommandManager.ShowCommandsSearch(languages, null, ContextMenuSource.Keyboard);
                    }
                );
        }

        /// <summary>
        /// Summarizes one node, or every selected node under a title built from the first node's
        /// label. With 4 nodes the title reads "Summary of X and 3 more".
        /// </summary>
        private static CommandDefinition ChatAISummarizeCommand(Node node)
        {
            return new CommandDefinition(T.t($"Summarize using {ChatAIView.SelectedAIAssistantTemplate?.Value?.Name ?? "AI Assistant"}"), "a+i+s", Schema.Icons.chat_left_quote_fill, () => {
                System.Threading.Tasks.Task.Run(async () => {
                    // The label comes from the node's renderer. A custom-style renderer overrides
                    // it.
                    var renderer = NodeRenderer.GetFor(node.Type);

                    var label = Labels.Get(node, renderer.LabelField);
                    var customRenderer = renderer as INodeCustomStyle;
                    if (customRenderer != null)
                        label = customRenderer.GetLabel(node);

                    var result = await API.ChatAI.SummarizeNode(null, node.UID, T.t($"Summary of {label}"));
                    if (result != null)
                        Router.Navigate(DefaultRoutes.ChatAI.OpenChat(result.UID));
                });
            })
                .ShowAlsoOnViewAndPreview()
                .IsAICommand()
                .ShowForMultiSelection(
                    "summarize-nodes",
                    node,
                    (nodes) =>
                    {
                        System.Threading.Tasks.Task.Run(async () => {
                            var first = nodes.First();
                            var renderer = NodeRenderer.GetFor(first.Type);

                            var label = Labels.Get(first, renderer.LabelField);
                            var customRenderer = renderer as INodeCustomStyle;
                            if (customRenderer != null)
                                label = customRenderer.GetLabel(first);

                            // Counts the nodes after the first: `nodes.Length - 1`, with group
                            // separators.
                            var result = await API.ChatAI.SummarizeNodes(null, nodes.Select(n => n.UID).ToArray(), T.t($"Summary of {label} and {(nodes.Length-1):n0} more"));
                            if (result != null)
                                Router.Navigate(DefaultRoutes.ChatAI.OpenChat(result.UID));
                        })
                        .FireAndForget();
                    }
                );
        }

        /// <summary>
        /// Three built-in types always qualify. Any other type qualifies when its style implements
        /// `INodeStyleWithChat` with at least one chat field; a null field list fails the check.
        /// </summary>
        private static bool IsSupportedChatNodeType(string nodeType)
        {
            // hardlocked for now
            switch (nodeType)
            {
                case "_FileEntry":
                case "_WebPage":
                case "_Note":
                    return true;
            }

            return NodeRenderer.GetStyle(nodeType) is INodeStyleWithChat s && s.ChatFields?.Length > 0;
        }

        private static void AddToSpace(Node[] nodesToAdd, UID.UID128 currentSpaceUID)
        {
            // Only user-defined spaces the user owns are offered as targets.
            var userSpaces = Mosaik.Views.SpacesView.Spaces.Where(s => s.Value is UserDefinedSpaceMetadata u && u.Access == Schema.UserAccess.Owner).Select(s => s.Value as UserDefinedSpaceMetadata);
            var addedCommands = new HashSet<string>();
            // Leaves out the space being searched. The choices have empty shortcuts.
            var commands = userSpaces.Where(userSpace => userSpace.TaskUID != currentSpaceUID).Select(userSpace => {

                // Each choice sends one add request per node without waiting for any of them.
                return new CommandDefinition(userSpace.Format, "", UIcons.Layers, () => {
                    foreach (var node in nodesToAdd)
                        API.Spaces.AddToCollection(userSpace.TaskUID, node.UID).FireAndForget();
                });
            }).ToList();

            // With no space to offer, the new-space modal opens directly. Its callback adds each
            // node in turn, waiting for each request.
            if (!commands.Any())
            {
                Mosaik.Components.SpaceEditorModal.NewSpaceModal(async (addedSpace) =>
                {
                    foreach (var node in nodesToAdd)
                        await API.Spaces.AddToCollection(addedSpace.TaskUID, node.UID);
                }, null, false, null, false);
            }
            else
            {
                // Otherwise a "New Space" entry is inserted at the top of the list, and the list
                // opens as a menu.
                var newSpace = new CommandDefinition(T.t("New Space"), "n+s", UIcons.Plus, () => {
                    Mosaik.Components.SpaceEditorModal.NewSpaceModal(async (addedSpace) =>
                    {
                        foreach (var node in nodesToAdd)
                            await API.Spaces.AddToCollection(addedSpace.TaskUID, node.UID);
                    }, null, false, null, false);
                });
                commands.Insert(0, newSpace);
                CommandManager.ShowCommandsSearch(commands, null, ContextMenuSource.Keyboard);
            }
        }

        private static string GetFolderFromPath(string result)
        {
            // Cuts at the last slash or backslash. "C:\a\b.txt" gives "C:\a".
            var lastIndex = result.LastIndexOfAny(new[] { '/', '\\' });
            return result.Substring(0, lastIndex);
        }

        /// <summary>
        /// Right-clicking the component builds a command list on the spot from a fresh `SearchHit`
        /// wrapping the node. The component is passed as the rendered component, so Hide can fade
        /// it directly.
        /// </summary>
        public static void HookContextMenuFor(Node node, Action onEnter, IComponent component)
        {
            HTMLElement element = component.Render();
            element.oncontextmenu += (PointerEvent e) => {
                UI.StopEvent(e);
                var renderedSearchHit = new SearchHit() { Node = node };
                // No renderer is passed, so space removal and search-query view registration don't
                // apply.
                var commands = GetCommands(renderedSearchHit, onEnter, null, null, null, component).ToArray();
                CommandManager.ShowCommandsSearch(commands, null, ContextMenuSource.Keyboard);
            };
        }

        /// <summary>
        /// Shortcut for when the user performs an action on a node in which the result would be either remove or show in results
        /// ex: mark as ready, or published, or hide, or delete
        /// 
        /// Only hide on app bar - not on search - search will still be up to date when the user reviews it
        /// </summary>
        static void HideAnyIfVisible(Node node, IComponent renderedComponent = null)
        {
            // Closes any open preview of the node, then fades the node's registered search hit,
            // telling the renderer whether a preview had been open.
            NodePreview.TryGetOpenFor(node.UID, out var preview);
            if (preview != null)
                preview.Hide();

            // hide rendered card when needed from both systems
            if (SearchRenderer.GlobalRenderedHits.TryGetValue(node.UID, out var a) && a.Deref() is RenderedSearchResult b)
                b.FadeThenCollapseAnimated(preview != null);

            // The node's autocomplete item in the search box fades as well, if one is registered.
            if (SearchBoxComponent.GlobalRenderedAutocompleteItems.TryGetValue(node.UID, out var x) && x.Deref() is SearchBoxComponent.AutocompleteItem y)
                y.FadeThenCollapseAnimated();

            // A component passed by the caller fades too, covering cards that neither registry
            // knows.
            if (renderedComponent != null)
            {
                renderedComponent.FadeThenCollapse();
            }
        }

        internal static CommandDefinition NodeLanguage(Language language, Action action)
        {
            // The label is the enum name with underscores shown as spaces, so "Pt_Br" would read
            // "Pt Br". The shortcut is null.
            return new CommandDefinition(language.ToString().Replace('_', ' '), null, language, action);
        }

        internal void Deactivate()
        {
            // Only the current active element can deactivate itself, so a late call from an older
            // hit doesn't clear a newer one.
            if (ActiveElement == this)
            {
                ActiveElement = null;
                IsActive = ActivatedBy.NotActive;
                // Resets the shortcut hint to the app-level mode.
                CommandManager.UpdateInfoBox(InfoBoxMode.App);
            }
        }
    }

    /// <summary>
    /// Gives a hit outside any result list its commands. No renderer and no rendered component are
    /// passed, so space removal is absent and Hide falls back to the global registries.
    /// </summary>
    public static class SearchHitCommandsExtensions
    {
        /// <summary>The commands of a hit not shown in a result list, the given extra ones first.</summary>
        public static IEnumerable<CommandDefinition> GetCommands(this SearchHit hit, Action onEnter, IComponent copyTextFromComponent, CommandDefinition[] extra = null)
            => RenderedSearchResult.GetCommands(hit, onEnter, copyTextFromComponent, extra);
    }
}
