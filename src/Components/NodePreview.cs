/*
 * Opens Mosaik nodes as preview modals laid over the content area and tracks them as a stack of
 * open cards, with the top entry being the newest. For() fetches or receives a node,
 * CreatePreviewModalForAsync asks the type's renderer for card content, and ShowModalAsPreviewFor
 * adds header commands, an icon and show/hide handlers before pushing the card. The OnShow and
 * OnHide handlers keep the shared static state in step: which modal is current, which cards remain
 * open, and the left sidebar listing them. Two flags, _ignoreOnHide and _inhibitRefreshOpenList,
 * let callers hide modals without those handlers closing cards or redrawing the sidebar.
 */
using Mosaik.API;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using static H5.Core.dom;
using static Mosaik.FrontEnd.Components.Keys;
using static Tesserae.UI;
using static TNT.T;

namespace Mosaik.Components
{
    public static class NodePreview
    {
        // Interface for preview renderers to get the parent modal uid
        public static bool TryGetParentModalUID(IComponent element, out UID.UID128 uid)
        {
            // Walks up the ancestors of the rendered element until one carries the data-modal-uid
            // attribute, which ShowModalAsPreviewFor sets on every preview modal it shows.
            var cur = element.Render().parentElement;
            while (cur != null)
            {
                cur = cur.parentElement;

                // The last step can move past the document root; the null check then ends the
                // loop, and the method reports false.
                if (cur is null)
                    continue;

                if (cur.hasAttribute("data-modal-uid"))
                {
                    uid = new UID.UID128(cur.getAttribute("data-modal-uid"));
                    return true;
                }
            }

            uid = null;
            return false;
        }

        // Interface for preview renderers to get the hotkeys scope
        public static string GetHotkeysScopeFor(UID.UID128 nodeUID)
        {
            // Combines a fixed prefix with the node's UID, so each previewed node gets its own
            // hotkey scope.
            return "preview-" + nodeUID;
        }

        /// <summary>
        /// A helper class for the currently opened cards
        /// </summary>
        class OpenCards
        {
            /// <summary>
            /// One entry per preview on the stack. Icon and Color are kept so RefreshOpenList can
            /// reuse the icon in the sidebar and restore its colour once it stops being
            /// highlighted.
            /// </summary>
            public Modal Modal;
            public UID.UID128 UID;
            public H5.Core.dom.HTMLElement Icon;
            public string Color;
            public bool ShowingAsContent;
        }

        /// <summary>
        /// A stack, so Peek gives the most recently pushed card and enumeration runs from newest to
        /// oldest; the sidebar and lookups follow that order.
        /// </summary>
        private static readonly Stack<OpenCards> _openModals = new Stack<OpenCards>();
        /// <summary>
        /// Sidebar element on the document body. It is null whenever no sidebar is attached.
        /// </summary>
        private static HTMLElement _openListSidebarContainer;
        /// <summary>
        /// While true, the OnHide handler only redraws the sidebar and keeps the card open; set
        /// through ActWithoutClosing.
        /// </summary>
        private static bool _ignoreOnHide = false;
        /// <summary>
        /// While true, RefreshOpenList does nothing; CloseAll and CloseBeforeNext set it around
        /// batches of hides.
        /// </summary>
        private static bool _inhibitRefreshOpenList = false;
        /// <summary>
        /// Set by each modal's OnShow and cleared in OnHide when the hidden node owns it;
        /// RefreshOpenList uses it to highlight the active sidebar button.
        /// </summary>
        private static Modal _currentModal;
        private static UID.UID128 _currentModalOwner;

        static NodePreview()
        {
            // Registers DestroyCurrent as a popover tidy-up, so a global tidy-up hides the top
            // preview. Also subscribes to node deletion so that previews of deleted nodes close.
            Helpers.PopoverRemovalList.RegisterPopoverTidyup(DestroyCurrent);
            API.Nodes.NodesDeleted += ((ReadOnlyArray<UID.UID128> uids) =>
            {
                foreach (var uid in uids)
                {
                    CloseAny(uid);
                }
            });
        }

        /// <summary>
        /// Tries to get the UID of the node that is currently previewed
        /// </summary>
        public static bool TryGetCurrent(out UID.UID128 uid)
        {
            // A preview counts as current only after its OnShow has run and until its OnHide
            // clears the owner.
            if (!UID.UID128.IsNull(_currentModalOwner))
            {
                uid = _currentModalOwner;

                return true;
            }

            uid = null;

            return false;
        }

        /// <summary>
        /// Is there any node open?
        /// </summary>
        public static bool IsOpen()
        {
            return _openModals.Count > 0;
        }

        /// <summary>
        /// Is a node with the given uid open?
        /// </summary>
        public static bool IsOpen(UID.UID128 uid)
        {
            // Compares against every open card, not only the top one.
            return _openModals.Any(m => m.UID == uid);
        }

        /// <summary>
        /// Try and get the modal that is open for the given uid
        /// </summary>
        public static bool TryGetOpenFor(UID.UID128 uid, out Modal modal)
        {
            // Searches from the top of the stack, so if one uid has several cards, the newest
            // one's modal is returned.
            modal = _openModals.Where(m => m.UID == uid).FirstOrDefault()?.Modal;
            return modal != null;
        }

        public static void SwitchTo(UID.UID128 uid)
        {
            // Reuses a card that is already open by showing it again. Otherwise it goes through
            // For, which fetches the node before opening a new preview.
            var alreadyOpen = _openModals.FirstOrDefault(m => m.UID == uid);
            if (alreadyOpen != null)
            {
                alreadyOpen.Modal.Show();
            }
            else
            {
                For(uid);
            }
        }

        /// <summary>
        /// Some actions, (like deleting a node) we want to keep the
        /// node open though this triggers a OnHide event which will close it.
        /// Let's inhibit that...
        /// </summary>
        public static void ActWithoutClosing(Action action)
        {
            // The finally block resets the flag even if the action throws. Otherwise later hides
            // would never close cards.
            _ignoreOnHide = true;
            try
            {
                action();
            }
            finally
            {
                _ignoreOnHide = false;
            }
        }

        /// <summary>
        /// Show the node with the given uid in preview mode
        /// </summary>
        public static void For(UID.UID128 uid, Parameters state = null, bool ignoreNotFound = false)
        {
            // Runs in the background. A missing node shows the not-found preview unless
            // ignoreNotFound is set; forbidden access always shows the forbidden preview. In both
            // cases no modal opens.
            Task.Run(async () =>
            {
                Schema.Node node;
                try
                {
                    node = await API.Nodes.GetAsync(uid);
                }
                catch (REQ.NotFoundException)
                {
                    if (!ignoreNotFound)
                    {
                        Views.NotFound.Preview();
                    }
                    return;
                }
                catch (REQ.ForbiddenAccessException)
                {
                    Views.Forbidden.Preview();
                    return;
                }
                // Hands over to the node overload, which starts its own background task.
                For(node, state);
            }).FireAndForget();
        }

        /// <summary>
        /// Display a node using the given renderer for the given type in preview mode
        /// </summary>
        public static void For(Schema.Node node, Parameters state = null, Action<Header> headerModifier = null, RenderedSearchResult renderedHit = null)
        {
            // Does nothing more when the node already has an open card. A null modal from the
            // renderer skips showing, but the open event is still logged in that case.
            Task.Run(async () =>
            {
                // first, try to open an already-opened modal...
                if (TryOpenAlreadyOpenedOrNavigateIfCurrent(node))
                {
                    return;
                }

                // Create the modal
                Modal modal = await CreatePreviewModalForAsync(node, state, headerModifier);
                if (modal is not null)
                {
                    // Activate modal
                    ShowModalAsPreviewFor(node, modal, renderedHit);
                }

                // Log the preview open events...
                API.Aggregated.UserSignals.LogOpenedResult(node.Type);
            }).FireAndForget();
        }

        /// <summary>The preview modal opened with the route state preloaded.</summary>
        public static Task<Modal> CreatePreviewModalForAsync(Schema.Node node, Parameters preloaded) => CreatePreviewModalForAsync(node, preloaded, null);

        /// <summary>
        /// Convert the given node to a preview modal...
        /// </summary>
        public async static Task<Modal> CreatePreviewModalForAsync(Schema.Node node, Parameters state = null, Action<Header> headerModifier = null)
        {
            // Mark as viewed if needed
            var shouldMarkAsViewed = App.SaveViewsOf.Contains(node.Type);
            // A node is marked when its type is in either list; the call tells the server which of
            // the two records to write.
            var shouldLogAuditViewed = App.AuditedNodeTypes.Contains(node.Type);
            if (shouldMarkAsViewed || shouldLogAuditViewed)
            {
                //
                // This will fire/forget
                //
                API.Nodes.MarkNodeAsViewed(node.UID, shouldMarkAsViewed, shouldLogAuditViewed);
            }

            //
            // Get the renderer for this type
            //
            INodeRenderer view = NodeRenderer.GetFor(node.Type);

            //
            // Render the card preview...
            //
            CardContent preview = await view.PreviewAsync(node, state);
            // A renderer can return no content; callers must then treat the null modal as "nothing
            // to show".
            if (preview is null)
            {
                return null;
            }

            // The modal starts at the size the renderer asked for. ShowModalAsPreviewFor later
            // sets min and max bounds on top of that.
            var modal = Class<Modal>(Modal().Height(preview.Height).Width(preview.Width), "node-preview");
            // The modifier runs before the header title is placed in the modal, so changes it
            // makes to the header are what appear.
            if (headerModifier != null)
            {
                headerModifier(preview.Header);
            }

            var flagsHolder = NodeFlags.Holder();
            modal
                .SetHeader(
                    HStack().WS().Children(
                        preview.Header.Title.W(10).Grow(1),
                        flagsHolder
                    )
                )
                .Content(
                    preview.Body.WS()
                );

            // Flags are added after the header holds flagsHolder, which is placed in the header
            // next to the title.
            NodeFlags.AppendAnyFlags(node, modal);

            // store the last rendered modal
            preview.LastRendered = modal;

            return modal;
        }

        /// <summary>
        /// Shows a new modal as the node's preview, built by build(modal, window, sender): the modal, the browser window it
        /// shows in, and the node it previews.
        /// </summary>
        public static Task ShowModalAsPreviewFor(Schema.Node node, Action<Modal, Window, Schema.Node> build)
        {
            // The build callback fills an empty modal before it gets the standard preview setup;
            // no rendered search hit is attached.
            var modal = new Modal();
            build(modal, window, node);
            ShowModalAsPreviewFor(node, modal);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Display a given modal in preview mode
        /// </summary>
        public static void ShowModalAsPreviewFor(Schema.Node node, Modal modal, RenderedSearchResult renderedHit = null)
        {
            // Get the header commands...
            (var aiCommands, var headerCommands) = GetDefaultHeaderCommands(node, modal, renderedHit);
            // Start time used when the modal is hidden to report how long the node was viewed.
            var openTime = DateTime.UtcNow;
            modal
                .SetHeaderCommands(headerCommands)
                .HideCloseButton()
                .LightDismiss();
            // The AI bubble only appears when at least one AI command exists. Clicking it opens a
            // command search limited to those commands.
            if(aiCommands.Any())
            {
                var aiBtn = ChatAIView.GetAIBubbleForEmbedding(null);
                aiBtn.OnClick((b, e) =>
                {
                    CommandManager.ShowCommandsSearch(aiCommands, renderedHit, ContextMenuSource.Mouse, e);
                }, true);
                modal.SetLeftHeaderCommands(aiBtn);
            }

            var nodeRenderer = NodeRenderer.GetStyle(node.Type);

            HTMLElement icon;
            // A custom style picks the icon and colour per node. Other styles use one fixed icon
            // and colour per type.
            if (nodeRenderer is INodeCustomStyle customStyle)
            {
                icon = (
                    Div(_(),
                        I(_("p-2 fal " + customStyle.GetIcon(node)))
                    )
                );
                icon.style.color = customStyle.GetColor(node);
            }
            else
            {
                // Icon names that already contain "fa-" are used unchanged; others get the prefix,
                // so "file" becomes "p-2 fal fa-file".
                if (nodeRenderer.Icon.Contains("fa-"))
                {
                    icon = (
                        Div(_(),
                            I(_("p-2 fal " + nodeRenderer.Icon))
                        )
                    );
                }
                else
                {
                    icon = (
                        Div(_(),
                            I(_("p-2 fal fa-" + nodeRenderer.Icon))
                        )
                    );
                }

                icon.style.color = nodeRenderer.Color;
            }

            // The tooltip shows the node's label, read from the field the style names.
            icon.title = Labels.Get(node, nodeRenderer.LabelField);


            // Bounds in viewport units: at least 60% wide and high, at most 90% wide and 98% high.
            modal
                .MinWidth(60.vw())
                .MinHeight(60.vh())
                .MaxWidth(90.vw())
                .MaxHeight(98.vh());

            modal.ContentHeight(50.vh());

            // File entries get a larger fixed size, 80% wide and 95% high, which overrides the
            // renderer's size.
            if (node.Type == "_FileEntry")
            {
                modal.Width(80.vw()).Height(95.vh()).MaxHeight(95.vh());
            }
            modal.OnHide(s =>
            {
                // Keeps the search result's state in step with its modal on every hide, including
                // hides made inside ActWithoutClosing.
                if (renderedHit is not null)
                {
                    renderedHit.HasOpenModal = false;
                    CommandManager.UnsetModalActiveHit(renderedHit);
                }
                if (_ignoreOnHide)
                {
                    RefreshOpenList();
                }
                else
                {
                    // The current pointer is only cleared if this node owns it, so hiding a
                    // background card leaves the current preview unchanged.
                    if (_currentModalOwner == node.UID)
                    {
                        _currentModalOwner = null;
                        _currentModal = null;
                    }
                    // Removes every stack entry that holds this modal, then brings the new top
                    // card forward, if there is one.
                    _openModals.RemoveAll(o => o.Modal == modal);

                    // Show head of queue...
                    if (_openModals.Count > 0)
                    {
                        var m = _openModals.Peek().Modal;
                        m.Show();
                    }

                    RefreshOpenList();

                    if (App.SaveViewsOf.Contains(node.Type))
                    {
                        // Records the viewing time, rounded up to whole seconds: a preview open
                        // for 2.3 s reports 3.
                        API.Nodes.MarkNodeAsViewedFor(node.UID, (uint)Math.Ceiling(DateTime.UtcNow.Subtract(openTime).TotalSeconds));
                    }
                }
            });
            modal.OnShow((_) =>
            {
                if (renderedHit is not null)
                {
                    renderedHit.HasOpenModal = true;
                    CommandManager.SetModalActiveHit(renderedHit);
                }
                // Whichever modal was shown last becomes current; this is also how switching
                // between cards updates the sidebar highlight.
                _currentModal = modal;
                _currentModalOwner = node.UID;

                RefreshOpenList();
            });
            // The attribute that TryGetParentModalUID looks for when content inside the modal asks
            // for its preview.
            modal.Render().setAttribute("data-modal-uid", node.UID);

            //
            // Present the modal for preview...
            //
            UI.ShowModalOverContentArea(modal.LightDismiss().NoAnimation());

            // Add to queue
            _openModals.Push(new OpenCards()
            {
                Modal = modal,
                Icon = icon,
                UID = node.UID,
                Color = icon.style.color
            });
        }

        internal static void AddCommandsToShow(List<IComponent> finalCommands, CommandDefinition[] commandsToShow)
        {
            // Add commands to the header and show the header...
            if (commandsToShow != null)
            {
                // A null array adds nothing. Each definition is turned into one header component,
                // in array order.
                foreach (var c in commandsToShow)
                {
                    finalCommands.Add(c.ToModalCommand());
                }
            }
        }

        /// <summary>
        /// Get the default header commands for a node of a given type.
        /// </summary>
        static (CommandDefinition[] AICommands, IComponent[]) GetDefaultHeaderCommands(Schema.Node node, Modal parent, RenderedSearchResult renderedHit)
        {
            // Generate the close button and keyboard shortcut
            var btnClose = Button("")
                .SetIcon(UIcons.SquareClose, size: TextSize.Small)
                .LessPadding()
                .Tooltip(VStack().Children(
                    TextBlock(t("Close")).PT(8).PB(12),
                    UI.Keys(Code.Escape).PB(8)
                ).W(80).AlignItemsCenter())
                .OnClick(() =>
                {
                    // Hiding runs the OnHide handler, which closes the card; the sidebar is then
                    // redrawn.
                    parent.Hide();
                    RefreshOpenList();
                });

            IComponent additionalCommands;
            var extraCommandsToShow = renderedHit is not null
                                    ? renderedHit.GetCommands().ToArray()
                                    : RenderedSearchResult.GetCommands(new SearchHit()
                                    {
                                        Node = node,
                                        Pinned = false,
                                        Score = 0f
                                    }, null, Raw((HTMLElement)parent.Render().querySelector<HTMLElement>("tss-modal-header-content"))).ToArray();
            // Commands are split three ways: AI commands, sorted with view-and-preview ones first
            // and then by name; non-AI view-and-preview commands shown inline; and all remaining
            // ones behind the commands button.
            var aiCommands = extraCommandsToShow.Where(c => c.AICommand).OrderBy(c => c.ShowOnViewAndPreview ? 0 : 1).ThenBy(c => c.Name).ToArray();
            var commandsIn = extraCommandsToShow.Where(c => c.ShowOnViewAndPreview && !c.AICommand).ToArray();
            extraCommandsToShow = extraCommandsToShow.Where(c => !c.ShowOnViewAndPreview && !c.AICommand).ToArray();
            // The ellipsis button exists only if some commands are left over; otherwise an empty
            // component keeps the header layout the same.
            if (extraCommandsToShow.Any())
            {
                // We need a highlight button so we can show the extra commands
                var commandsBtn = Button("")
                    .SetIcon(UIcons.SquareEllipsisVertical, size: TextSize.Small)
                    .LessPadding()
                    .Tooltip(VStack().Children(
                        TextBlock(t("Commands")).PT(8).PB(12),
                        UI.Keys(Code.Tab).PB(8)
                    ).W(80).AlignItemsCenter())
                    .OnClick(() =>
                    {
                        CommandManager.ShowCommandsSearch(extraCommandsToShow, renderedHit, ContextMenuSource.Keyboard, null);

                    });

                additionalCommands = commandsBtn;
            }
            else
            {
                additionalCommands = Empty();
            }

            // Inline commands always come first and the close button last.
            var finalCommands = new List<IComponent>();
            AddCommandsToShow(finalCommands, commandsIn);

            // Add commands to the header and show the header...

            // In the desktop app, only the commands and the close button are needed
            if (App.IsDesktopApp)
            {
                finalCommands.Add(additionalCommands);
                finalCommands.Add(btnClose);
            }

            //
            // Otherwise, we need our open full screen button
            //
            else
            {
                finalCommands.Add(Button("")
                        .SetIcon(UIcons.AngleSquareExpand, size: TextSize.Small).LessPadding()
                        .Tooltip(t("Open full screen"))
                        .OnClick(() =>
                        {
                            // All previews close before navigating, so none remain over the
                            // full-screen node view.
                            CloseAll();
                            Router.Navigate(DefaultRoutes.Node(node.UID));

                        })
                    );

                finalCommands.Add(
                    Button("")
                    .SetIcon(UIcons.UpRightFromSquare, size: TextSize.Small).LessPadding()
                    .Tooltip(ElectronBridge.IsRunningOnElectron() ? t("Open in new window") : t("Open in new tab"))
                    .OnClick((_, e) => ElectronBridge.OpenNewWindow(DefaultRoutes.Node(node.UID), true), true)
                );

                finalCommands.Add(additionalCommands);

                finalCommands.Add(btnClose);
            }

            return (aiCommands, finalCommands.ToArray());
        }

        private static bool TryOpenAlreadyOpenedOrNavigateIfCurrent(Schema.Node node)
        {
            // see if the modal is currently being previewed...
            if (_openModals.Count > 0)
            {
                // If the node's card is already on top, nothing needs to happen and the caller
                // stops.
                var top = _openModals.Peek();
                if (top.UID == node.UID)
                {
                    return true;
                }
            }

            // Try and find an open modal with the uid (user may have changed the path manually)
            foreach (var item in _openModals)
            {
                // A card found lower in the stack is brought to the front and no new modal is
                // built.
                if (item.UID == node.UID)
                {
                    // Switch to this...
                    SwitchTo(item);
                    return true;
                }
            }

            return false;
        }

        public static void CloseAll()
        {
            // Sidebar redraws are suppressed for the whole batch of hides; the sidebar is removed
            // directly instead.
            _inhibitRefreshOpenList = true;
            try
            {
                OpenCards current = null;
                if (_openModals.Count > 0)
                {
                    // The top card is held back and hidden last, after the rest and after the
                    // sidebar is gone.
                    current = _openModals.Pop();
                }

                while (_openModals.Count > 0)
                {
                    // Each entry is popped before its modal is hidden, so the OnHide handler no
                    // longer finds it on the stack.
                    var itemLocal = _openModals.Pop();
                    itemLocal.Modal.Hide();
                }

                if (_openListSidebarContainer != null)
                {
                    try
                    {
                        // A failed removal is ignored; the reference is cleared either way, so
                        // later calls make a new container.
                        ElectronBridge.Body.removeChild(_openListSidebarContainer);
                    }
                    catch { }
                    _openListSidebarContainer = null;
                }

                if (current != null)
                {
                    current.Modal.Hide();
                }
            }
            finally
            {
                _inhibitRefreshOpenList = false;
            }
        }

        public static bool CloseAny(UID.UID128 uid)
        {
            bool closedAny = false;
            // Copies the matches first because hiding runs OnHide, which changes the stack during
            // the loop. Returns true when at least one card matched.
            foreach (var modal in _openModals.Where(m => m.UID == uid).ToArray())
            {
                modal?.Modal?.Hide();
                closedAny = true;
            }
            return closedAny;
        }

        /// <summary>
        /// Closes the cards open for uid as the card of another node opens next in their place: the list of open cards is
        /// redrawn by that card, so the search box does not take the focus in between.
        /// </summary>
        public static void CloseBeforeNext(UID.UID128 uid)
        {
            // Suppressing the redraw means the empty-stack branch of RefreshOpenList, which
            // focuses the search box, cannot run while the card is closed.
            _inhibitRefreshOpenList = true;
            try
            {
                CloseAny(uid);
            }
            finally
            {
                _inhibitRefreshOpenList = false;
            }
        }

        private static void RefreshOpenList()
        {
            // With the flag set, the sidebar is left as it is, even if it is now stale.
            if (_inhibitRefreshOpenList)
                return;

            if (_openModals.Count > 0)
            {
                // The container is created again if it was never made or has been removed from the
                // page by other code.
                if (_openListSidebarContainer == null || !Tesserae.UI.IsMounted(_openListSidebarContainer))
                {
                    //
                    // Create the container
                    //
                    _openListSidebarContainer = (
                        Div(_(
                            "align-items-center d-flex position-absolute flex-column pt-2 pb-2 bg-white fade"
                        ))
                    );
                    _openListSidebarContainer.style.left = "0";
                    _openListSidebarContainer.style.top = "0";
                    _openListSidebarContainer.style.bottom = "0";
                    _openListSidebarContainer.style.width = "48px";
                    _openListSidebarContainer.style.boxShadow = "rgba(0, 0, 0, 0.2) 0px 0px 40px 0px";
                    ElectronBridge.Body.appendChild(_openListSidebarContainer);
                }

                // The list is rebuilt from scratch each time: the close-all button first, then one
                // button per card, newest first.
                Tesserae.UI.ClearChildren(_openListSidebarContainer);

                //
                // Create close all button
                //
                var closeAllButton = Button(_("m-0 p-0 tss-btn tss-btn-nobg tss-btn-noborder mb-3", null, null, null, null, null, null, null, null, null, null, null, "Close all"),
                    I(_("fal fa-times p-2 text-danger"))
                );
                closeAllButton.style.minWidth = "100%";
                closeAllButton.title = t("Close all open previews");
                closeAllButton.onclick = (e) =>
                {
                    Tesserae.UI.StopEvent(e);
                    CloseAll();
                };
                _openListSidebarContainer.appendChild(closeAllButton);


                foreach (var item in _openModals)
                {
                    var btn = Button(_("m-0 p-0 tss-btn tss-btn-nobg tss-btn-noborder"),
                        item.Icon
                    );
                    btn.style.minWidth = "100%";

                    // Titles fill in later: the node type, then the label, are fetched with
                    // callbacks and applied when they arrive.
                    API.Aggregated.GetNodeType(item.UID, (type) =>
                    {
                        var style = NodeRenderer.GetStyle(type);
                        API.Aggregated.GetNodeLabel(item.UID, style.LabelField, (lbl) =>
                        {
                            btn.title = t($"Switch to '{lbl}'");
                        }, true, false);
                    });

                    btn.onclick = (e) =>
                    {
                        Tesserae.UI.StopEvent(e);
                        SwitchTo(item);
                    };

                    // The current modal's icon and button get the primary theme colours; the rest
                    // go back to their stored colours.
                    if (item.Modal == _currentModal)
                    {
                        item.Icon.style.color = "var(--tss-primary-foreground-color)";
                        btn.style.background = "var(--tss-primary-background-color)";
                    }
                    else
                    {
                        item.Icon.style.color = item.Color;
                        btn.style.background = "";
                    }

                    _openListSidebarContainer.appendChild(btn);
                }

                // The sidebar is only made visible when two or more previews are open; with one it
                // stays attached but hidden.
                if (_openModals.Count > 1)
                {
                    _openListSidebarContainer.classList.add("show");
                }
                else
                {
                    _openListSidebarContainer.classList.remove("show");
                }

                // Raised above the current top layer on each redraw so it stays above newly shown
                // modals.
                _openListSidebarContainer.style.zIndex = Layers.AboveCurrent();
            }
            else
            {
                if (_openListSidebarContainer != null)
                {
                    ElectronBridge.Body.removeChild(_openListSidebarContainer);
                    _openListSidebarContainer = null;
                }

                // When nothing is open and no modal is current, focus goes back to the active
                // search box.
                if (_currentModal == null)
                {
                    CommandManager.FocusOnActiveSearchBox();
                }
            }
        }

        private static void SwitchTo(OpenCards itemLocal)
        {
            // Skips showing the modal again if it is already current, but redraws the sidebar
            // either way.
            if (_currentModal != itemLocal.Modal)
            {
                UI.ShowModalOverContentArea(itemLocal.Modal);
            }
            RefreshOpenList();
        }

        private static void DestroyCurrent()
        {
            if (_openModals.Count > 0)
            {
                // Only the top card is hidden; its OnHide handler then shows the next card down,
                // if there is one.
                var top = _openModals.Peek();
                top.Modal.Hide();
            }
        }
    }
}
