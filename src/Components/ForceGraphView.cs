/*
 * Wraps a 2D force-directed graph canvas as a Tesserae component. It keeps C# indexes of the
 * plotted nodes and edges next to the graph's own data, and turns pointer, keyboard and hover
 * input into selection and click events. Adding or replacing data goes through the private
 * AddData. AddData rebuilds or extends NodeMap, LinksOut and LinksIn, sets edge curvature and node
 * radius, flags nodes for zooming, seeds positions for new nodes and hands the combined arrays to
 * the graph. Collapse and remove read the graph's current data, filter it with those indexes,
 * write it back through SetData, then prune the selection and highlight sets. RenderNode draws
 * each node from the selection, highlight and hover state, while engine tick and zoom callbacks
 * control when links and labels are drawn and run a deferred zoom-to-fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using H5.Core;
using static H5.Core.dom;
using Mosaik.Core;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Desktop;
using Mosaik.FrontEnd.Helpers;
using Mosaik.Helpers;
using Mosaik.Helpers.JS;
using Mosaik.Helpers.JS.ForceGraph.Graph2D;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Components
{
    public class ForceGraphView : Tesserae.IComponent
    {
        /// <summary>
        /// Hotkey scope name shared by every instance. Each mount deletes and rebinds this scope,
        /// so the bindings act on the most recently mounted non-embedded view.
        /// </summary>
        const string _forceGraphHotkeyScope = "ForceGraphView";

        /// <summary>
        /// The events are private: handlers are added only through the fluent On... methods at the
        /// end of the class, and each of those returns this for chaining. Events that carry arrays
        /// receive the whole current selection, not just the nodes that changed.
        /// </summary>
        private event ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode>> onNodeClick;

        private event ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode>> onNodeDoubleClick;

        private event ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode[]>> onNodesUnselect;

        private event ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode[]>> onNodesSelect;

        private event ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode>> onNodeShiftAltClick;

        private event ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode>> onNodeAltClick;

        private event ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode>> onNodeContextMenu;

        private event ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode[]>> onStateChange;

        /// <summary>
        /// Writes the node's current viewport position into screenX/screenY and returns the same
        /// instance, so event payloads carry where the node is on screen. Graph coordinates are
        /// truncated to int before the conversion.
        /// </summary>
        private GraphExplorerNode AppendCurrentScreenCoords(GraphExplorerNode n)
        {
            (int x, int y) = Graph2ScreenCoords((int)n.x, (int)n.y);
            n.screenX = x;
            n.screenY = y;
            return n;
        }

        /// <summary>
        /// Re-reads the theme CSS variables into the cached color strings and reapplies the
        /// background. RenderNode calls this whenever the zoom scale changes, so a theme switch
        /// shows up at the next zoom change.
        /// </summary>
        private void RefreshColors()
        {
            _cachedDefaultBorderColor = Color.EvalVar("var(--tss-default-border-color)");
            _cachedSecondaryForegroundColor = Color.EvalVar("var(--tss-secondary-foreground-color)");
            _cachedSecondaryBackgroundColor = Color.EvalVar("var(--tss-secondary-background-color)");
            _forceGraph.BackgroundColor = _cachedSecondaryBackgroundColor;
            _cachedHighlightBackgroundColor = Color.EvalVar("var(--tss-default-background-color)");
            _cachedPrimaryColor = Color.EvalVar("var(--tss-primary-background-color)");
        }

        /// <summary>
        /// Switches link styling between a merged look and a detailed look. The merged look has no
        /// arrows, one uniform translucent color, no hover label and straight lines. The detailed
        /// look has arrows, per-edge color, the spaced-out type name as label, and curvature from
        /// each edge's Curvature field, which AddCurvature sets. In both looks a link is drawn 3
        /// wide only when it is not faded and both endpoints are in the highlight set; otherwise it
        /// is 0.5.
        /// </summary>
        public void SetCurrentEdgeViewMode(bool mergeAllEdges)
        {
            _simpleEdgeView = mergeAllEdges;
            if (_simpleEdgeView)
            {
                _forceGraph
                    .LinkDirectionalArrowLength(0)
                    .LinkColor(l => l.FadedOut ? _cachedFadeOutColor : _cachedSimpleEdgeColor)
                    .LinkWidth(l => (!l.FadedOut && _highlightedNodeIds.Contains(l.SourceUID) && _highlightedNodeIds.Contains(l.TargetUID)) ? 3f : 0.5f)
                    .LinkLabel(l => null)
                    .LinkCurvature(0);
            }
            else
            {
                // The arrow length is read from the cache at call time, so it reflects the scale
                // at the last RenderNode call; before the first render it is still 0.
                _forceGraph
                    .LinkDirectionalArrowLength(_cachedEdgeArrowLength)
                    .LinkColor(l => l.FadedOut ? _cachedFadeOutColor : l.Color)
                    .LinkWidth(l => (!l.FadedOut && _highlightedNodeIds.Contains(l.SourceUID) && _highlightedNodeIds.Contains(l.TargetUID)) ? 3f : 0.5f)
                    .LinkLabel(l => l.FadedOut ? null : l.EdgeTypeName.InsertSpaceBeforeUpperCase())
                    .LinkCurvature("Curvature");
            }
        }

        /// <summary>
        /// Collects the distinct edge type names of a schema node. The result holds no duplicates,
        /// and its order is whatever the HashSet enumerates.
        /// </summary>
        private static string[] GetEdgeTypes(Schema.Node node)
        {
            HashSet<string> edgeTypeNames = new HashSet<string>();
            foreach (var edge in node.Edges)
            {
                edgeTypeNames.Add(edge.Type);
            }
            return edgeTypeNames.ToArray();
        }

        /// <summary>
        /// Removes the neighbours of the given nodes that have no links to anything outside the
        /// collapse set, and returns the ids removed. Example: collapsing A and B, where C links
        /// only to A and B and D links to A and E, removes C and keeps D.
        /// </summary>
        public string[] CollapseNodes(UID.UID128[] nodes)
        {
            List<string> removeNodeIds = new List<string>();
            // String form of the UIDs; the Except and Contains checks below compare against these
            // strings.
            HashSet<string> collapseNodeIds = nodes.Select(n => (string)n).ToHashSet();
            (ReadOnlyArray<GraphExplorerNode> existingNodes, ReadOnlyArray<GraphExplorerEdge> existingLinks) = _forceGraph.GetData();
            // The neighbours of every collapsed node are candidates. The collapsed nodes
            // themselves are never removed. Indexing LinksIn and LinksOut directly requires every
            // passed node to have entries in both: one with no links there on screen gets an empty one.
            foreach (var nodeUID in collapseNodeIds)
            {
                LinksIn.GetOrAdd(nodeUID, (s) => new Dictionary<string, List<GraphExplorerEdge>>());
                LinksOut.GetOrAdd(nodeUID, (s) => new Dictionary<string, List<GraphExplorerEdge>>());
            }
            // Union of in- and out-neighbour ids across all collapsed nodes, minus the collapsed
            // nodes themselves.
            IEnumerable<string> nodeIdsToRemove = nodes.SelectMany(nodeUID => LinksIn[(string)nodeUID]
                .Keys
                .Union(LinksOut[(string)nodeUID].Keys))
                .Except(collapseNodeIds);
            // Keeps a candidate only if every neighbour it has in either map is itself being
            // collapsed. A candidate missing from a map counts as having no links in that
            // direction.
            var nodeIdsToRemoveConverted = nodeIdsToRemove
                .Where(nodeId =>
                    (!LinksIn.ContainsKey(nodeId) ||
                    !LinksIn[nodeId]
                        .Any(n => !collapseNodeIds.Contains(n.Key))) &&
                    (!LinksOut.ContainsKey(nodeId) ||
                    !LinksOut[nodeId]
                        .Any(n => !collapseNodeIds.Contains(n.Key))))
                .ToHashSet();
            // The filter returns true for nodes that stay and records each dropped node in
            // removeNodeIds as a side effect. This happens while ToArray runs inside SetData, so
            // the list is filled by the time ChangesCheck returns. SetData then rebuilds NodeMap,
            // LinksIn and LinksOut from the kept data, and the toast shows when the node and edge
            // id sets are unchanged.
            ChangesCheck(() => SetData(existingNodes.Where(n =>
            {
                var remove = !nodeIdsToRemoveConverted.Contains(n.id);
                if (!remove) removeNodeIds.Add(n.id);
                return remove;
            }).ToArray(),
            existingLinks.Where(l => !nodeIdsToRemoveConverted.Contains(l.TargetUID) && !nodeIdsToRemoveConverted.Contains(l.SourceUID)).ToArray()), () => UI.Toast().Information("No nodes to collapse!"));

            // Dropped ids leave the highlight and selection sets too; unlike RemoveNodes, no
            // unselect event is raised.
            _highlightedNodeIds.RemoveRange(removeNodeIds);
            SelectedNodeIds.RemoveRange(removeNodeIds);
            return removeNodeIds.ToArray();
        }

        /// <summary>
        /// Same flow as CollapseNodes for one node. Example: collapsing A, where B links only to A
        /// in either direction and C links to A and D, removes B alone.
        /// </summary>
        public string[] CollapseNode(string nodeUID)
        {
            List<string> removedNodeIds = new List<string>();
            (ReadOnlyArray<GraphExplorerNode> existingNodes, ReadOnlyArray<GraphExplorerEdge> existingLinks) = _forceGraph.GetData();
            // The single-node form: a neighbour is removed only if its only links are to nodeUID.
            // This also requires entries for nodeUID in both maps: an empty one where it has no
            // links there on screen.
            LinksIn.GetOrAdd(nodeUID, (s) => new Dictionary<string, List<GraphExplorerEdge>>());
            LinksOut.GetOrAdd(nodeUID, (s) => new Dictionary<string, List<GraphExplorerEdge>>());
            // Neighbour ids in either direction; the GetOrAdd calls above make sure both lookups
            // succeed.
            var nodeIds = LinksIn[nodeUID].Keys.Union(LinksOut[nodeUID].Keys).Distinct();
            var nodeIdsToRemove = nodeIds
                .Where(nodeId =>
                    (!LinksIn.ContainsKey(nodeId) ||
                    !LinksIn[nodeId]
                        .Any(n => n.Key != nodeUID)) &&
                    (!LinksOut.ContainsKey(nodeId) ||
                    !LinksOut[nodeId]
                        .Any(n => n.Key != nodeUID)));
            var nodeIdsToRemoveConverted = nodeIdsToRemove
                .ToHashSet();
            // Same side-effecting filter as CollapseNodes: the predicate keeps nodes outside the
            // removal set and records the others in removedNodeIds while SetData materializes the
            // array.
            ChangesCheck(() => SetData(existingNodes.Where(n =>
            {
                var remove = !nodeIdsToRemoveConverted.Contains(n.id);
                if (!remove) removedNodeIds.Add(n.id);
                return remove;
            }
            ).ToArray(), existingLinks.Where(
                l => !nodeIdsToRemoveConverted.Contains(l.TargetUID) &&
                !nodeIdsToRemoveConverted.Contains(l.SourceUID)).ToArray()), () => UI.Toast().Information("No nodes to collapse!"));
            _highlightedNodeIds.RemoveRange(removedNodeIds);
            SelectedNodeIds.RemoveRange(removedNodeIds);
            return removedNodeIds.ToArray();
        }

        /// <summary>
        /// Deletes the given nodes and every edge touching them, then reports the remaining
        /// selection through the unselect event. Returns the ids that were actually on screen; ids
        /// not present are ignored.
        /// </summary>
        public string[] RemoveNodes(UID.UID128[] nodes)
        {
            (ReadOnlyArray<GraphExplorerNode> existingNodes, ReadOnlyArray<GraphExplorerEdge> existingLinks) = _forceGraph.GetData();
            List<string> removedNodeIds = new List<string>();
            var nodesSet = nodes.Select(n => (string)n).ToHashSet();
            var links = existingLinks.Where(l => !nodesSet.Contains(l.SourceUID) && !nodesSet.Contains(l.TargetUID));
            // Despite the name, this sequence holds the nodes that stay; the ones filtered out are
            // collected into removedNodeIds when ToArray runs below.
            var removedNodes = existingNodes.Where(n =>
            {
                var remove = !nodesSet.Contains(n.id);
                if (!remove) removedNodeIds.Add(n.id);
                return remove;
            }
            );
            SetData(removedNodes.ToArray(), links.ToArray());
            // The removed ids must leave SelectedNodeIds before the event below. SetData has
            // already rebuilt NodeMap without them, so the NodeMap lookup would throw for a
            // missing id.
            _highlightedNodeIds.RemoveRange(removedNodeIds);
            SelectedNodeIds.RemoveRange(removedNodeIds);
            onNodesUnselect?.Invoke(this, new GraphClickEvent<GraphExplorerNode[]>(SelectedNodeIds.Select(nodeId => AppendCurrentScreenCoords(NodeMap[nodeId])).ToArray()));
            return removedNodeIds.ToArray();
        }

        /// <summary>
        /// Single-id form of RemoveNodes with the same ordering rule: the selection is pruned
        /// before the event looks nodes up in the rebuilt NodeMap.
        /// </summary>
        public string[] RemoveNode(string nodeUID)
        {
            (ReadOnlyArray<GraphExplorerNode> existingNodes, ReadOnlyArray<GraphExplorerEdge> existingLinks) = _forceGraph.GetData();
            List<string> removedNodeIds = new List<string>();
            var links = existingLinks.Where(l => l.SourceUID != nodeUID && l.TargetUID != nodeUID);
            var removedNodes = existingNodes.Where(n =>
            {
                var remove = n.id != nodeUID;
                if (!remove) removedNodeIds.Add(n.id);
                return remove;
            }
            );
            SetData(removedNodes.ToArray(), links.ToArray());
            _highlightedNodeIds.RemoveRange(removedNodeIds);
            SelectedNodeIds.RemoveRange(removedNodeIds);
            onNodesUnselect?.Invoke(this, new GraphClickEvent<GraphExplorerNode[]>(SelectedNodeIds.Select(nodeId => AppendCurrentScreenCoords(NodeMap[nodeId])).ToArray()));
            return removedNodeIds.ToArray();
        }

        /// <summary>
        /// enableInteraction turns on pointer, zoom/pan and drag handling, plus the click, hover
        /// and box-select listeners; isEmbeddedView only suppresses the keyboard shortcuts.
        /// </summary>
        public ForceGraphView(bool enableInteraction, bool isEmbeddedView)
        {
            LinksOut = new Dictionary<string, Dictionary<string, List<GraphExplorerEdge>>>();
            LinksIn = new Dictionary<string, Dictionary<string, List<GraphExplorerEdge>>>();
            NodeMap = new Dictionary<string, GraphExplorerNode>();
            SelectedNodeIds = new HashSet<string>();
            _boxSelectSelecting = false;
            _boxSelectTriggered = false;
            _highlightedNodeIds = new JsSet();
            _hoveredNodeId = null;
            _simpleEdgeView = false;
            _zoomActionOnEngineRunning = null;

            // -1 never equals a real zoom scale, so the first RenderNode call always fills the
            // scale-dependent caches.
            _currentGlobalScale = -1;
            _drawNodeLabels = true;

            // Fixed translucent colors for faded nodes and merged edges. The other colors come
            // from theme variables and are refreshed by RefreshColors.
            _cachedFadeOutColor = "#10101010";
            _cachedFadeOutBorderColor = "#f0f0f030";
            _cachedSimpleEdgeColor = "#10101020";
            _cachedDefaultBorderColor = Color.EvalVar("var(--tss-default-border-color)");
            _cachedSecondaryForegroundColor = Color.EvalVar("var(--tss-secondary-foreground-color)");
            _cachedSecondaryBackgroundColor = Color.EvalVar("var(--tss-secondary-background-color)");
            _cachedHighlightBackgroundColor = Color.EvalVar("var(--tss-default-background-color)");
            _cachedPrimaryColor = Color.EvalVar("var(--tss-primary-background-color)");
            // Relative positioning gives the absolutely positioned box-select overlay the
            // container as its reference.
            _graphContainer = UI.Raw().HS().Render();
            UI.SetStyle(_graphContainer, (style) => style.position = "relative");
            _forceGraph = new ForceGraph2D<GraphExplorerNode, GraphExplorerEdge>(_graphContainer);
            _forceGraph.EnablePointerInteraction(enableInteraction);
            _forceGraph.EnableZoomPanInteraction(enableInteraction);
            _forceGraph.EnableNodeDrag(enableInteraction);
            _forceGraph.BackgroundColor = _cachedSecondaryBackgroundColor;
            // Nodes are keyed by their id property and links resolve their endpoints through
            // SourceUID and TargetUID, so NodeMap, LinksIn and LinksOut use the same strings.
            // Warmup ticks run before the first frame, and the simulation stops rendering after
            // 1000 ms.
            _forceGraph.CenterAt(0, 0, 0)
                .CooldownTime(1000)
                .WarmupTicks(50)
                .SetNodeId("id")
                .LinkSource("SourceUID")
                .LinkTarget("TargetUID")
                .LinkVisibility(l => !_engineIsRunning && !_zoomIsAnimating && !l.Hidden)
                .LinkWidth(l => (!l.FadedOut && _highlightedNodeIds.Contains(l.SourceUID) && _highlightedNodeIds.Contains(l.TargetUID)) ? 3 : 1)
                .LinkLabel(l => l.FadedOut ? null : l.EdgeTypeName.InsertSpaceBeforeUpperCase())
                .NodeVisibility(n => !n.Hidden)
                .NodeLabel(n => IContainerExtensions.Children(IComponentExtensions.Margin(UI.VStack(), 8.px()), UI.TextBlock(n.Label),
                IContainerExtensions.Children(UI.HStack(),
                IComponentExtensions.PR(UI.Icon(FontAwesome.AppendStyle(n._cachedNodeIcon), n.Color), 8), UI.TextBlock(NodeRenderer.GetDisplayName(n.NodeType)))))
                .NodeCanvasObjectMode(a => "replace")
                .NodeCanvasObject(RenderNode)
                .OnZoom(() => { _zoomIsAnimating = true; })
                .OnZoomEnd(() => { _zoomIsAnimating = false; })
                .OnEngineTick(() =>
                {
                    // While this flag is set, links and node icons/labels are not drawn; they
                    // return after OnEngineStop.
                    _engineIsRunning = true;
                    // A pending zoom action runs on the next tick and the field is cleared right
                    // after, so a stored action runs at most once.
                    _zoomActionOnEngineRunning?.Invoke();
                    _zoomActionOnEngineRunning = null;
                })
                .OnEngineStop(() => { _engineIsRunning = false; });
            // Applies the merged edge style by default. This also replaces the 3/1 link width set
            // in the chain above with the 3/0.5 rule.
            SetCurrentEdgeViewMode(true);
            if (enableInteraction)
            {
                if (!isEmbeddedView)
                {
                    // Hotkeys are bound only once the container is in the DOM. The removal
                    // callback is registered first, so the scope is dropped when the view leaves
                    // the page.
                    DomObserver.WhenMounted(_graphContainer, () =>
                    {
                        DomObserver.WhenRemoved(_graphContainer, () =>
                        {
                            Hotkeys.DeleteScope(_forceGraphHotkeyScope);
                        });
                        // Deleting before setting clears bindings left in the shared scope by an
                        // earlier mount, so each key ends up with one handler.
                        Hotkeys.DeleteScope(_forceGraphHotkeyScope);
                        Hotkeys.SetScope(_forceGraphHotkeyScope);
                        Hotkeys.Bind("delete", new Hotkeys.Option { scope = _forceGraphHotkeyScope }, (e, h) =>
                        {
                            // The event is stopped only when there is something to remove, so the
                            // key behaves normally with an empty selection.
                            if (SelectedNodeIds != null && SelectedNodeIds.Any())
                            {
                                UI.StopEvent(e);
                                RemoveNodes(SelectedNodeIds.Select(n => new UID.UID128(n)).ToArray());
                            }
                        });
                        Hotkeys.Bind("Control+a", new Hotkeys.Option { scope = _forceGraphHotkeyScope }, (e, h) =>
                        {
                            UI.StopEvent(e);
                            // Selects every node in NodeMap, including hidden or faded ones, which
                            // box select skips, and discards any box selection in progress.
                            SelectedNodeIds = NodeMap.Keys.ToHashSet();
                            _boxSelectSelecting = false;
                            _boxSelectTriggered = false;
                            RemoveSelectionBoxes();
                            onNodesSelect?.Invoke(this, new GraphClickEvent<GraphExplorerNode[]>(SelectedNodeIds.Select(nodeId => AppendCurrentScreenCoords(NodeMap[nodeId])).ToArray()));
                        });
                    });
                }
                // Node, hover and drag handlers are wired to the graph; box selection and
                // double-click use raw DOM listeners on the container instead.
                _forceGraph.OnNodeClick(OnNodeClick)
                .OnNodeRightClick(n =>
                {
                    onNodeContextMenu?.Invoke(this, new GraphClickEvent<GraphExplorerNode>(AppendCurrentScreenCoords(n)));
                })
                .OnLinkHover(OnLinkHover)
                .OnNodeHover(OnNodeHover)
                .OnNodeDrag(OnNodeDrag)
                .OnNodeDragEnd(OnNodeDragEnd)
                .OnBackgroundClick(e =>
                {
                    // Clicking the background reclaims the shared hotkey scope for this view
                    // before clearing the selection.
                    Hotkeys.SetScope(_forceGraphHotkeyScope);
                    UnselectAllNodes();
                });

                // Pointer down arms box selection, pointer move draws the rectangle, and pointer
                // up applies it.
                _graphContainer.addEventListener("pointerdown", OnSelectPointerDown);
                _graphContainer.addEventListener("pointermove", OnSelectPointerMove);
                _graphContainer.addEventListener("pointerup", OnSelectPointerUp);
                _graphContainer.addEventListener("dblclick", OnNodeDoubleClick);
            }
        }

        /// <summary>
        /// Outgoing adjacency: source id, then target id, then the edges between them. SetData
        /// rebuilds it and AddData extends it.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<GraphExplorerEdge>>> LinksOut;

        /// <summary>
        /// Incoming adjacency, the mirror of LinksOut: target id, then source id, then edges.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<GraphExplorerEdge>>> LinksIn;

        /// <summary>
        /// Every node known to the view, by id. Lookups from selection ids assume each selected id
        /// is present here.
        /// </summary>
        public Dictionary<string, GraphExplorerNode> NodeMap;

        /// <summary>
        /// Ids of selected nodes. They are rendered with a blue ring and moved together when any
        /// node is dragged.
        /// </summary>
        public HashSet<string> SelectedNodeIds;

        /// <summary>
        /// True while the selection rectangle is on screen.
        /// </summary>
        bool _boxSelectSelecting;

        /// <summary>
        /// Set by a shift+left press; the rectangle appears only once the pointer then moves more
        /// than 10 px.
        /// </summary>
        bool _boxSelectTriggered;

        /// <summary>
        /// Ids lit by the current hover: the hovered node plus its out-neighbours, or the two ends
        /// of a hovered link. The set drives ring drawing, thick links and double-click.
        /// </summary>
        private JsSet _highlightedNodeIds;

        private string _hoveredNodeId;

        private bool _simpleEdgeView;

        /// <summary>
        /// Deferred action run by the next engine tick; AddData sets it.
        /// </summary>
        private Action _zoomActionOnEngineRunning;

        /// <summary>
        /// Zoom scale that the cached thicknesses, font and arrow length were computed for.
        /// </summary>
        float _currentGlobalScale;
        bool _drawNodeLabels;

        string _cachedFadeOutColor;
        string _cachedFadeOutBorderColor;
        string _cachedSimpleEdgeColor;
        string _cachedDefaultBorderColor;
        string _cachedSecondaryForegroundColor;
        string _cachedSecondaryBackgroundColor;
        string _cachedHighlightBackgroundColor;
        string _cachedPrimaryColor;

        /// <summary>
        /// Exports the canvas as a PNG by clicking a temporary link whose download attribute
        /// supplies the file name. The data URL's MIME type is swapped to octet-stream. The link is
        /// kept nearly invisible and removed after 10 seconds.
        /// </summary>
        public void RenderAndDownload()
        {
            var canvas = _graphContainer.getElementsByTagName("canvas").As<HTMLCanvasElement[]>()[0];
            var uri = canvas.toDataURL("image/png");
            var link = UI.A(UI._(href: uri.Replace("image/png", "image/octet-stream")));
            link.setAttribute("download", $"Graph View {DateTime.Now:yyyy-MM-dd-hh-mm-ss}.png");
            link.style.position = "absolute";
            link.style.height = "1px";
            link.style.width = "1px";
            link.style.right = "-1px";
            link.style.left = "-1px";
            link.style.opacity = "0.01";
            ElectronBridge.Body.appendChild(link);
            link.click();

            window.setTimeout((args) =>
            {
                link.remove();
            }, 10 * 1000);
        }

        /// <summary>
        /// Does nothing when nothing is selected, so no unselect event fires then. Otherwise it
        /// also cancels any box selection in progress and reports an empty selection.
        /// </summary>
        public void UnselectAllNodes()
        {
            if (SelectedNodeIds.Any())
            {
                _boxSelectSelecting = false;
                _boxSelectTriggered = false;
                RemoveSelectionBoxes();
                SelectedNodeIds.Clear();
                onNodesUnselect?.Invoke(this, new GraphClickEvent<GraphExplorerNode[]>(new GraphExplorerNode[] { }));
            }
        }

        /// <summary>
        /// Pins the dragged node where it was dropped by setting its fixed position, so the
        /// simulation no longer moves it.
        /// </summary>
        private void OnNodeDragEnd(GraphExplorerNode node, Translate translate)
        {
            node.fx = node.x;
            node.fy = node.y;
        }

        /// <summary>
        /// Moves every other selected node by the same step as the dragged one, first pinning
        /// unpinned nodes at their current position. Example: a selected node at (10,5) with a step
        /// of (2,-1) ends with fx=12 and fy=4. These nodes stay pinned after the drag.
        /// </summary>
        private void OnNodeDrag(GraphExplorerNode node, Translate translate)
        {
            // The dragged node is excluded because the graph already moves it.
            foreach (var nodeId in SelectedNodeIds.Except(new[] { node.id }).Distinct())
            {
                if (!NodeMap[nodeId].fx.HasValue)
                {
                    NodeMap[nodeId].fx = NodeMap[nodeId].x;
                }
                if (!NodeMap[nodeId].fy.HasValue)
                {
                    NodeMap[nodeId].fy = NodeMap[nodeId].y;
                }
                NodeMap[nodeId].fx += translate.x;
                NodeMap[nodeId].fy += translate.y;
            }
        }

        /// <summary>
        /// Highlights only the two endpoints of the hovered link. A null link, when the hover
        /// leaves, or a faded link just clears the highlight.
        /// </summary>
        private void OnLinkHover(GraphExplorerEdge link)
        {
            _highlightedNodeIds.Clear();
            if (link != null && !link.FadedOut)
            {
                _highlightedNodeIds.Add(link.TargetUID);
                _highlightedNodeIds.Add(link.SourceUID);
            }
        }

        /// <summary>
        /// Highlights the hovered node and its out-neighbours only; in-neighbours are not lit, so
        /// links coming into the node stay thin. The cursor style is reset on every hover change.
        /// </summary>
        private void OnNodeHover(GraphExplorerNode targetNode, GraphExplorerNode previousNode)
        {
            _highlightedNodeIds.Clear();
            _graphContainer.style.cursor = null;
            if (targetNode != null && !targetNode.FadedOut)
            {
                _highlightedNodeIds.Add(targetNode.id);
                if (LinksOut.ContainsKey(targetNode.id))
                {
                    foreach (var n in LinksOut[targetNode.id])
                    {
                        _highlightedNodeIds.Add(n.Key);
                    }
                }
            }
            // Null when the pointer leaves a node, which turns off the hover ring.
            _hoveredNodeId = targetNode?.id;
        }

        /// <summary>
        /// Shift alone toggles the node in the selection and reports the whole selection. Alt, with
        /// or without shift, raises the matching alt event without touching the selection. A plain
        /// click clears the selection, reports it empty, then raises the click event. Faded nodes
        /// ignore clicks.
        /// </summary>
        private void OnNodeClick(GraphExplorerNode targetNode, PointerEvent e)
        {
            if (targetNode.FadedOut)
            {
                return;
            }
            if (e.shiftKey && !e.altKey)
            {
                if (SelectedNodeIds.Contains(targetNode.id))
                {
                    SelectedNodeIds.Remove(targetNode.id);
                    onNodesUnselect?.Invoke(this, new GraphClickEvent<GraphExplorerNode[]>(SelectedNodeIds.Select(nodeId => AppendCurrentScreenCoords(NodeMap[nodeId])).ToArray()));
                }
                else
                {
                    SelectedNodeIds.Add(targetNode.id);
                    onNodesSelect?.Invoke(this, new GraphClickEvent<GraphExplorerNode[]>(SelectedNodeIds.Select(nodeId => AppendCurrentScreenCoords(NodeMap[nodeId])).ToArray()));
                }
            }
            else if (e.altKey)
            {
                if (e.shiftKey)
                {
                    onNodeShiftAltClick?.Invoke(this, new GraphClickEvent<GraphExplorerNode>(AppendCurrentScreenCoords(targetNode)));
                }
                else
                {
                    onNodeAltClick?.Invoke(this, new GraphClickEvent<GraphExplorerNode>(AppendCurrentScreenCoords(targetNode)));
                }
            }
            else
            {
                SelectedNodeIds.Clear();
                onNodesUnselect?.Invoke(this, new GraphClickEvent<GraphExplorerNode[]>(new GraphExplorerNode[] { }));
                onNodeClick?.Invoke(this, new GraphClickEvent<GraphExplorerNode>(AppendCurrentScreenCoords(targetNode)));
            }
        }

        /// <summary>
        /// Draws a node in place of the default. On the shadow context only a disc slightly larger
        /// than the node is painted, and faded nodes paint nothing there. Visible layers go
        /// outward-in: a white highlight ring, a blue selection ring, an opaque base disc, then the
        /// node color with alpha, and finally icon and label when zoomed in enough.
        /// </summary>
        private void RenderNode(GraphExplorerNode node, CanvasRenderingContext2D ctx, float currentGlobalScale, bool isShadowContext)
        {
            var isSelected = SelectedNodeIds.Contains(node.id);
            var isHighlighted = _highlightedNodeIds.Contains(node.id);
            var isHovered = _hoveredNodeId != null && node.id == _hoveredNodeId;

            // The font is 14/scale graph units, so it always renders at 14 screen pixels. Rings
            // and arrows use the square root of 1/scale, so they grow on screen when zooming in,
            // but more slowly than the node. Example: at scale 1 the highlight ring is about 3.87,
            // the selected ring 4, the inner ring 1.41 and arrows about 4.47; at scale 4 these are
            // about 1.94, 2, 0.71 and 2.24.
            if (_currentGlobalScale != currentGlobalScale)
            {
                _cachedHighlightThickness = (float)Math.Sqrt(15 / currentGlobalScale);
                _cachedSeletedThickness = (float)Math.Sqrt(16 / currentGlobalScale);
                _cachedSeletedThicknessInner = (float)Math.Sqrt(2 / currentGlobalScale);
                _currentGlobalScale = currentGlobalScale;
                _cachedFontForText = $"{14 / currentGlobalScale}px Sans-Serif";
                _cachedEdgeArrowLength = (float)Math.Sqrt(20 / _currentGlobalScale);
                // The color refresh rides on the scale change, so theme colors are re-read only
                // when the zoom changes.
                RefreshColors();
                console.log(_currentGlobalScale);
            }

            // Faded nodes get an opaque background disc first, so edges behind do not show through
            // the translucent fade fill and border.
            if (node.FadedOut)
            {
                if (!isShadowContext)
                {
                    var r = node.radius;
                    ctx.save();
                    ctx.beginPath();
                    ctx.arc(node.x, node.y, r, 0, 2 * Math.PI, false);
                    ctx.fillStyle = _cachedSecondaryBackgroundColor;
                    ctx.fill();
                    ctx.restore();
                    ctx.save();
                    ctx.beginPath();
                    ctx.arc(node.x, node.y, r, 0, 2 * Math.PI, false);
                    ctx.fillStyle = _cachedFadeOutColor;
                    ctx.strokeStyle = _cachedFadeOutBorderColor;
                    ctx.fill();
                    ctx.stroke();
                    ctx.restore();
                }
            }
            else
            {
                if (isShadowContext)
                {
                    ctx.save();
                    ctx.beginPath();
                    ctx.arc(node.x, node.y, node.radius + 1, 0, 2 * Math.PI, false);
                    ctx.fillStyle = "black";
                    ctx.fill();
                    ctx.restore();
                }
                else
                {
                    // When the node is also selected, the white ring extends past the selection
                    // ring so both stay visible.
                    if (isHighlighted || isHovered)
                    {
                        ctx.save();
                        ctx.beginPath();
                        ctx.arc(node.x, node.y, (node.radius + _cachedHighlightThickness) + (isSelected ? _cachedSeletedThickness : 0), 0, 2 * Math.PI, false);
                        ctx.fillStyle = "white";
                        ctx.fill();
                        ctx.restore();
                    }
                    if (isSelected)
                    {
                        ctx.save();
                        ctx.beginPath();
                        ctx.arc(node.x, node.y, node.radius + _cachedSeletedThickness, 0, 2 * Math.PI, false);
                        ctx.fillStyle = "blue";
                        ctx.fill();
                        ctx.restore();
                    }
                    ctx.save();
                    ctx.beginPath();
                    // For selected nodes this base disc covers the inner part of the blue disc,
                    // leaving a visible blue ring of width selected minus inner, about 2.59 at
                    // scale 1.
                    ctx.arc(node.x, node.y, node.radius + (isSelected ? _cachedSeletedThicknessInner : 0), 0, 2 * Math.PI, false);
                    ctx.fillStyle = (isHighlighted || isHovered) ? _cachedHighlightBackgroundColor : _cachedSecondaryBackgroundColor;
                    ctx.fill();
                    ctx.restore();
                    ctx.save();
                    ctx.beginPath();
                    ctx.arc(node.x, node.y, node.radius, 0, 2 * Math.PI, false);
                    // Appends "50" to the color string; for a six-digit hex color this yields an
                    // eight-digit hex with partial alpha over the base disc.
                    ctx.fillStyle = (node.Color ?? _cachedPrimaryColor) + "50";
                    ctx.fill();
                    ctx.restore();
                }
                // Icons and labels are skipped while the simulation runs, while a zoom animates,
                // and at scale 3 or below.
                if (!isShadowContext && !_engineIsRunning && !_zoomIsAnimating && _currentGlobalScale > 3)
                {
                    ctx.save();
                    ctx.font = node._cachedNodeIconFont;
                    ctx.textAlign = "center";
                    ctx.textBaseline = "middle";
                    ctx.fillStyle = node.Color ?? _cachedHighlightBackgroundColor;
                    ctx.fillText(node.Icon, node.x, node.y);
                    ctx.restore();
                    // The label starts at the node's edge, pushed further out by the selection
                    // ring when the node is selected; the hanging baseline puts the text top
                    // there.
                    var r = node.radius;
                    if (isSelected) r += _cachedSeletedThickness;
                    if (_drawNodeLabels)
                    {
                        ctx.save();
                        ctx.font = _cachedFontForText;
                        ctx.textAlign = "center";
                        ctx.textBaseline = "hanging";
                        ctx.fillStyle = _cachedSecondaryForegroundColor;
                        ctx.fillText(node.ShortLabel, node.x, node.y + r);
                        ctx.restore();
                    }
                }
            }
        }

        /// <summary>
        /// Double-click is resolved from the hover state, not the pointer position: the first id in
        /// the highlight set is reported if it is still in NodeMap. Nothing fires when nothing is
        /// highlighted.
        /// </summary>
        private void OnNodeDoubleClick(object ev)
        {
            GraphExplorerNode node;
            if (_highlightedNodeIds.Any() && NodeMap.TryGetValue(_highlightedNodeIds.First(), out node))
            {
                onNodeDoubleClick?.Invoke(this, new GraphClickEvent<GraphExplorerNode>(AppendCurrentScreenCoords(node)));
            }
        }

        /// <summary>
        /// Only shift plus the primary button arms box selection. The event is stopped, and the
        /// start point is recorded in offset coordinates.
        /// </summary>
        private void OnSelectPointerDown(object ev)
        {
            MouseEvent e = ev as MouseEvent;
            if (e.shiftKey && e.button == 0)
            {
                UI.StopEvent(e);
                RemoveSelectionBoxes();
                _boxSelectStartX = e.offsetX;
                _boxSelectStartY = e.offsetY;
                _boxSelectTriggered = true;
            }
        }

        /// <summary>
        /// The rectangle is created only after the pointer moves more than 10 px in Manhattan
        /// distance from the start. Example: from (100,100) to (104,107) gives 4+7=11, which
        /// creates it. While selecting, left/top take the smaller coordinate and width/height the
        /// absolute difference, so dragging in any direction works.
        /// </summary>
        private void OnSelectPointerMove(object ev)
        {
            MouseEvent e = ev as MouseEvent;
            if (_boxSelectSelecting)
            {
                UI.StopEvent(e);
                if (e.offsetX < _boxSelectStartX)
                {
                    _boxSelectElement.style.left = e.offsetX.ToString() + "px";
                    _boxSelectElement.style.width = (_boxSelectStartX - e.offsetX).ToString() + "px";
                }
                else
                {
                    _boxSelectElement.style.left = _boxSelectStartX.ToString() + "px";
                    _boxSelectElement.style.width = (e.offsetX - _boxSelectStartX).ToString() + "px";
                }
                if (e.offsetY < _boxSelectStartY)
                {
                    _boxSelectElement.style.top = e.offsetY.ToString() + "px";
                    _boxSelectElement.style.height = (_boxSelectStartY - e.offsetY).ToString() + "px";
                }
                else
                {
                    _boxSelectElement.style.top = _boxSelectStartY.ToString() + "px";
                    _boxSelectElement.style.height = (e.offsetY - _boxSelectStartY).ToString() + "px";
                }
            }
            else if (_boxSelectTriggered && (Math.Abs(_boxSelectStartX - e.offsetX) + Math.Abs(_boxSelectStartY - e.offsetY)) > 10)
            {
                UI.StopEvent(e);
                RemoveSelectionBoxes();
                _boxSelectElement = UI.Div(UI._("boxSelect"));
                _boxSelectElement.style.left = e.offsetX.ToString() + "px";
                _boxSelectElement.style.top = e.offsetY.ToString() + "px";
                _graphContainer.appendChild(_boxSelectElement);
                _boxSelectSelecting = true;
            }
        }
        /// <summary>
        /// On a left release, normalizes the rectangle into left/right/top/bottom, selects the
        /// nodes inside it (or unselects them when alt is held) and removes the overlay. The armed
        /// flag is cleared on every release, so a press that never moved far enough does nothing.
        /// </summary>
        private void OnSelectPointerUp(object ev)
        {
            MouseEvent e = ev as MouseEvent;
            if (_boxSelectSelecting && e.button == 0)
            {
                UI.StopEvent(e);
                double left, bottom, top, right;
                if (e.offsetX < _boxSelectStartX)
                {
                    left = e.offsetX;
                    right = _boxSelectStartX;
                }
                else
                {
                    left = _boxSelectStartX;
                    right = e.offsetX;
                }
                if (e.offsetY < _boxSelectStartY)
                {
                    top = e.offsetY;
                    bottom = _boxSelectStartY;
                }
                else
                {
                    top = _boxSelectStartY;
                    bottom = e.offsetY; 
                }
                BoxSelect((int)left, (int)bottom, (int)top, (int)right, e.altKey);
                RemoveSelectionBoxes();
                _boxSelectSelecting = false;
            }
            _boxSelectTriggered = false;
        }

        private void RemoveSelectionBoxes()
        {
            var existing = _graphContainer.getElementsByClassName("boxSelect");
            for (uint i = 0; i < existing.length; i++)
            {
                existing[i]?.remove();
            }
        }

        /// <summary>
        /// Converts the two screen corners to graph coordinates and tests each node strictly inside
        /// them; hidden and faded nodes are never included. The resulting event carries the full
        /// selection after the change, not only the nodes inside the box.
        /// </summary>
        private void BoxSelect(int left, int bottom, int top, int right, bool isUnselect = false)
        {
            (int x, int y) = _forceGraph.Screen2GraphCoords(left, top);
            (int xw, int yh) = _forceGraph.Screen2GraphCoords(right, bottom);
            (ReadOnlyArray<GraphExplorerNode> nodes, ReadOnlyArray<GraphExplorerEdge> links) = _forceGraph.GetData();
            foreach (var n in nodes)
            {
                // The test assumes graph y grows downward like screen y, with top mapping to y and
                // bottom to yh.
                if (x < n.x && n.x < xw && yh > n.y && n.y > y && !n.Hidden && !n.FadedOut)
                {
                    if (isUnselect)
                    {
                        SelectedNodeIds.Remove(n.id);
                    }
                    else
                    {
                        SelectedNodeIds.Add(n.id);
                    }
                }
            }
            if (isUnselect)
            {
                onNodesUnselect?.Invoke(this, new GraphClickEvent<GraphExplorerNode[]>(SelectedNodeIds.Select(nodeId => AppendCurrentScreenCoords(NodeMap[nodeId])).ToArray()));
            }
            else
            {
                onNodesSelect?.Invoke(this, new GraphClickEvent<GraphExplorerNode[]>(SelectedNodeIds.Select(nodeId => AppendCurrentScreenCoords(NodeMap[nodeId])).ToArray()));
            }
        }

        /// <summary>
        /// The radius grows with the fourth root of the edge count, with a cap: min(10,
        /// EdgeCount^0.25 / 2) + 3. Example: 0 edges give 3, 16 edges give 4, and 10000 edges give
        /// 8. The icon font size is set to the radius.
        /// </summary>
        private void AddSizeBasedOnEdgeCount(IEnumerable<GraphExplorerNode> nodes)
        {
            foreach (var node in nodes)
            {
                node.radius = (float)Math.Min(10, Math.Sqrt(Math.Sqrt(node.EdgeCount)) / 2) + 3;
                node._cachedNodeIconFont = $"300 {node.radius}px 'Font Awesome 6 Pro'";
            }
        }

        /// <summary>
        /// Gives repeated edges increasing curvature: the nth edge for a given target-plus-source
        /// key gets n * 0.1. Example: three edges from A to B get 0.1, 0.2 and 0.3, while an edge
        /// from B to A uses a separate key and starts again at 0.1. Every edge gets a curvature,
        /// including a lone one.
        /// </summary>
        private void AddCurvature(IEnumerable<GraphExplorerEdge> links)
        {
            Dictionary<string, int> linkCounter = new Dictionary<string, int>();
            foreach (var l in links)
            {
                int val = linkCounter.GetOrAdd(l.TargetUID + l.SourceUID, (v) => 0) + 1;
                l.Curvature = val * 0.1f;
                linkCounter[l.TargetUID + l.SourceUID] = val;
            }
        }

        /// <summary>
        /// Applies in-place edits to the graph's current node and edge objects and pushes them
        /// back. This skips AddData, so NodeMap, the link maps, sizes, curvature and zoom flags are
        /// left as they are.
        /// </summary>
        public void UpdateData(Action<GraphExplorerNode> updateNode, Action<GraphExplorerEdge> updateEdge = null)
        {
            var (nodes, links) = _forceGraph.GetData();
            foreach (var node in nodes)
            {
                updateNode(node);
            }
            if (updateEdge != null)
            {
                foreach (var link in links)
                {
                    updateEdge(link);
                }
            }
            _forceGraph.SetData(nodes, links);
        }

        /// <summary>
        /// Replaces all data: the null existing arrays make AddData reset NodeMap and both link
        /// maps, then rebuild them from these arrays. Nodes already on screen keep their positions.
        /// </summary>
        public void SetData(ReadOnlyArray<GraphExplorerNode> nodes, ReadOnlyArray<GraphExplorerEdge> links) => AddData(nodes, links, null, null);

        /// <summary>
        /// Merges with what is on screen: existing nodes and edges keep their objects, and only ids
        /// not yet present are added.
        /// </summary>
        public void AddData(ReadOnlyArray<GraphExplorerNode> nodes, ReadOnlyArray<GraphExplorerEdge> links)
        {
            (ReadOnlyArray<GraphExplorerNode> existingNodes, ReadOnlyArray<GraphExplorerEdge> existingLinks) = _forceGraph.GetData();
            AddData(nodes, links, existingNodes, existingLinks);
        }

        /// <summary>
        /// Snapshots node and edge ids, awaits the change, then calls onNoChanges only if both
        /// counts match and both id sets enumerate the same. With a null onNoChanges no snapshot is
        /// taken and the change just runs.
        /// </summary>
        internal async Task ChangesCheck(Func<Task> doGraphChanges, Action onNoChanges)
        {
            var dataBeforeChanges = _forceGraph.GetData();
            HashSet<string> nodeUIDsBeforeChanges = null;
            HashSet<string> edgeUIDsBeforeChanges = null;
            if (onNoChanges != null)
            {
                nodeUIDsBeforeChanges = dataBeforeChanges.Item1.Select(n => n.id).ToHashSet();
                edgeUIDsBeforeChanges = dataBeforeChanges.Item2.Select(n => n.UID).ToHashSet();
            }
            await doGraphChanges();
            if (onNoChanges != null)
            {
                var dataAfterChanges = _forceGraph.GetData();
                if (dataAfterChanges.Item1.Length == nodeUIDsBeforeChanges.Count && dataAfterChanges.Item2.Length == edgeUIDsBeforeChanges.Count)
                {
                    if (dataAfterChanges.Item1.Select(n => n.id).ToHashSet().SequenceEqual(nodeUIDsBeforeChanges)
                        && dataAfterChanges.Item2.Select(n => n.UID).ToHashSet().SequenceEqual(edgeUIDsBeforeChanges))
                    {
                        onNoChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Synchronous counterpart with the same comparison, used by the collapse methods.
        /// </summary>
        internal void ChangesCheck(Action doGraphChanges, Action onNoChanges)
        {
            var dataBeforeChanges = _forceGraph.GetData();
            HashSet<string> nodeUIDsBeforeChanges = null;
            HashSet<string> edgeUIDsBeforeChanges = null;
            if (onNoChanges != null)
            {
                nodeUIDsBeforeChanges = dataBeforeChanges.Item1.Select(n => n.id).ToHashSet();
                edgeUIDsBeforeChanges = dataBeforeChanges.Item2.Select(n => n.UID).ToHashSet();
            }
            doGraphChanges();
            if (onNoChanges != null)
            {
                var dataAfterChanges = _forceGraph.GetData();
                if (dataAfterChanges.Item1.Length == nodeUIDsBeforeChanges.Count && dataAfterChanges.Item2.Length == edgeUIDsBeforeChanges.Count)
                {
                    if (dataAfterChanges.Item1.Select(n => n.id).ToHashSet().SequenceEqual(nodeUIDsBeforeChanges)
                        && dataAfterChanges.Item2.Select(n => n.UID).ToHashSet().SequenceEqual(edgeUIDsBeforeChanges))
                    {
                        onNoChanges();
                    }
                }
            }
        }

        /// <summary>
        /// With no existing arrays it starts over with empty indexes; otherwise it extends the
        /// current ones. Nodes are matched by id and edges by UID, and edges whose endpoints are
        /// not both in NodeMap are dropped. Curvature and radius are recomputed over everything,
        /// and positions are seeded before the arrays go to the graph.
        /// </summary>
        private void AddData(ReadOnlyArray<GraphExplorerNode> nodes, ReadOnlyArray<GraphExplorerEdge> links, ReadOnlyArray<GraphExplorerNode> existingNodes = null, ReadOnlyArray<GraphExplorerEdge> existingLinks = null)
        {
            if (nodes == null)
                throw new ArgumentNullException(nameof(nodes));
            if (links == null)
                throw new ArgumentNullException(nameof(links));
            if (existingNodes == null && existingLinks == null)
            {
                existingNodes = new ReadOnlyArray<GraphExplorerNode>(new GraphExplorerNode[] { });
                existingLinks = new ReadOnlyArray<GraphExplorerEdge>(new GraphExplorerEdge[] { });
                NodeMap = new Dictionary<string, GraphExplorerNode>();
                LinksOut = new Dictionary<string, Dictionary<string, List<GraphExplorerEdge>>>();
                LinksIn = new Dictionary<string, Dictionary<string, List<GraphExplorerEdge>>>();
            }

            // Positions come from what the graph holds now, even in reset mode, so a node that
            // survives a SetData keeps its place.
            var existingNodePositions = _forceGraph.GetData().Item1.ToDictionary(n => n.id, n => (n.x, n.y));

            // In reset mode existingNodes is empty, so every node counts as new and is flagged for
            // the next zoom-to-fit.
            var currentlyAdded = nodes.ExceptBy(existingNodes, n => n.id).ToArray();
            foreach (var n in currentlyAdded)
            {
                n.JustAddedForZoom = true;
                // An id already in NodeMap keeps its earlier object.
                if (!NodeMap.ContainsKey(n.id))
                {
                    NodeMap[n.id] = n;
                }
            }
            // Edges are indexed only after all new nodes are in NodeMap, so an edge to a node
            // arriving in the same call is kept.
            var newEdges = links.ExceptBy(existingLinks, l => l.UID).Where(l => NodeMap.ContainsKey(l.TargetUID) && NodeMap.ContainsKey(l.SourceUID)).ToArray();
            foreach (var edge in newEdges)
            {
                LinksOut.GetOrAdd(edge.SourceUID, (s) => new Dictionary<string, List<GraphExplorerEdge>>()).GetOrAdd(edge.TargetUID, (l) => new List<GraphExplorerEdge>()).Add(edge);
                LinksIn.GetOrAdd(edge.TargetUID, (s) => new Dictionary<string, List<GraphExplorerEdge>>()).GetOrAdd(edge.SourceUID, (l) => new List<GraphExplorerEdge>()).Add(edge);
            }
            // Curvature counters are rebuilt over all edges on each call, so repeated edges
            // between the same pair stay numbered 1, 2, 3 and so on.
            AddCurvature(existingLinks.Union(newEdges));
            AddSizeBasedOnEdgeCount(existingNodes.Union(currentlyAdded));
            var totalNodes = existingNodes.Union(currentlyAdded).ToArray();
            var totalLinks = existingLinks.Union(newEdges).ToArray();

            (totalNodes, totalLinks) = AddNodesZoomContext(totalNodes, totalLinks);
            (totalNodes, totalLinks) = AddNodesZoomContext(totalNodes, totalLinks);
            // The two AddNodesZoomContext passes above spread the zoom flag outward from new
            // nodes. Here, nodes already on screen get their previous position back, and new nodes
            // are seeded from neighbours that already have one.
            foreach (var node in totalNodes)
            {
                if (existingNodePositions.ContainsKey(node.id))
                {
                    (var x, var y) = existingNodePositions[node.id];
                    node.x = x;
                    node.y = y;
                }
                else
                {
                    IEnumerable<string> linksInIds = LinksIn.ContainsKey(node.id) ? LinksIn[node.id].Keys.AsEnumerable() : new string[] { }, linksOutIds = LinksOut.ContainsKey(node.id) ? LinksOut[node.id].Keys.AsEnumerable() : new string[] { };
                    var nodeIds = linksInIds.Union(linksOutIds).Where(neighborId => existingNodePositions.ContainsKey(neighborId)).ToArray();
                    // With two or more placed neighbours, the node starts at their centroid.
                    // Example: neighbours at (0,0) and (10,20) put it at (5,10).
                    if (nodeIds.Length > 1)
                    {
                        double sumX = 0, sumY = 0;
                        int count = 0;
                        foreach (var neighborId in nodeIds)
                        {
                            sumX += existingNodePositions[neighborId].x;
                            sumY += existingNodePositions[neighborId].y;
                            count += 1;
                        }
                        node.x = (sumX / count);
                        node.y = (sumY / count);
                    }
                    else if (nodeIds.Length == 1)
                    {
                        // With one placed neighbour, the node starts at a random point 30 units
                        // from it.
                        double r = Random.Shared.NextDouble() * 2 * Math.PI;
                        node.x = (Math.Sin(r) * 30) + existingNodePositions[nodeIds.First()].x;
                        node.y = (Math.Cos(r) * 30) + existingNodePositions[nodeIds.First()].y;
                    }
                    else
                    {
                        // With no placed neighbour, the node starts at a random point on a circle
                        // of radius 30 around the origin.
                        double r = Random.Shared.NextDouble() * 2 * Math.PI;
                        node.x = (Math.Sin(r) * 30);
                        node.y = (Math.Cos(r) * 30);
                    }
                }
            }

            // Queues ZoomToFitJustAdded for the next engine tick, and state listeners receive
            // every node in NodeMap.
            _forceGraph.SetData(totalNodes, totalLinks);
            _zoomActionOnEngineRunning = ZoomToFitJustAdded;
            onStateChange?.Invoke(this, new GraphClickEvent<GraphExplorerNode[]>(NodeMap.Values.ToArray()));
        }

        /// <summary>
        /// Takes effect on the next redraw; labels also need a scale above 3 and a stopped
        /// simulation.
        /// </summary>
        internal void SetLabelsVisibility(bool shouldShowLabels)
        {
            _drawNodeLabels = shouldShowLabels;
        }

        /// <summary>
        /// Sets JustAddedForZoom on every in- and out-neighbour of a flagged node, changing the
        /// node objects in place and returning the same arrays. A node flagged earlier in the loop
        /// is checked again when the loop reaches it, so one pass can spread more than one hop,
        /// depending on order. Every neighbour id must be present in nodes, or the lookup throws.
        /// </summary>
        public (GraphExplorerNode[] nodes, GraphExplorerEdge[] links) AddNodesZoomContext(GraphExplorerNode[] nodes, GraphExplorerEdge[] links)
        {
            var existingNodesMap = nodes.ToDictionary(n => n.id, n => n);
            foreach (var node in nodes)
            {
                if (node.JustAddedForZoom)
                {
                    if (LinksIn.ContainsKey(node.id))
                    {
                        foreach (var neighborId in LinksIn[node.id].Keys)
                        {
                            existingNodesMap[neighborId].JustAddedForZoom = true;
                        }
                    }
                    if (LinksOut.ContainsKey(node.id))
                    {
                        foreach (var neighborId in LinksOut[node.id].Keys)
                        {
                            existingNodesMap[neighborId].JustAddedForZoom = true;
                        }
                    }
                }
            }
            return (nodes, links);
        }

        /// <summary>
        /// Stores the internal zoom as the pending engine-tick action instead of zooming now.
        /// </summary>
        public void ZoomToFitJustAdded()
        {
            _zoomActionOnEngineRunning = ZoomToFitJustAddedInternal;
        }

        /// <summary>
        /// Each call cancels the pending timer and waits 200 ms. The zoom frames only flagged
        /// nodes, and the filter clears each flag as it reads it, so a node is framed once. With
        /// fewer than two nodes the padding is 40% of the smaller side, capped at 500; an 800x600
        /// view gives 240.
        /// </summary>
        private void ZoomToFitJustAddedInternal()
        {
            window.clearTimeout(_zoomToFitTimeout);
            _zoomToFitTimeout = window.setTimeout((args) =>
            {
                if (NodeMap.Count < 2)
                {
                    var pad = (float)Math.Min(500, Math.Min(_forceGraph.Width, _forceGraph.Height) * 0.4);
                    _forceGraph.ZoomToFit(150, pad, n =>
                    {
                        var val = n.JustAddedForZoom;
                        n.JustAddedForZoom = false;
                        return val;
                    });
                }
                else
                {
                    _forceGraph.ZoomToFit(150, 50, n =>
                    {
                        var val = n.JustAddedForZoom;
                        n.JustAddedForZoom = false;
                        return val;
                    });
                }
            }, 200.0);
        }

        /// <summary>
        /// Shares the 200 ms timer with the just-added zoom, so either call cancels the other. With
        /// fewer than two nodes only visible, unfaded nodes are framed, with padding capped at 800;
        /// otherwise every node is framed with 50 px padding.
        /// </summary>
        public void ZoomToFit()
        {
            window.clearTimeout(_zoomToFitTimeout);
            _zoomToFitTimeout = window.setTimeout((args) =>
            {
                if (NodeMap.Count < 2)
                {
                    var pad = (float)Math.Min(800, Math.Min(_forceGraph.Width, _forceGraph.Height) * 0.4);
                    _forceGraph.ZoomToFit(150, pad, n => !n.Hidden && !n.FadedOut);
                }
                else
                {
                    _forceGraph.ZoomToFit(150, 50, n => true);
                }
            }, 200.0);
        }

        private HTMLElement _graphContainer;

        private ForceGraph2D<GraphExplorerNode, GraphExplorerEdge> _forceGraph;

        private HTMLElement _boxSelectElement;
        private double _boxSelectStartX;
        private double _boxSelectStartY;

        /// <summary>
        /// Timer handle shared by both zoom-to-fit methods.
        /// </summary>
        private double _zoomToFitTimeout;

        /// <summary>
        /// Set on each simulation tick and cleared when the simulation stops; together with
        /// _zoomIsAnimating it keeps links, icons and labels from being drawn.
        /// </summary>
        private bool _engineIsRunning;
        private bool _zoomIsAnimating;

        /// <summary>
        /// Scale-dependent sizes filled by RenderNode; they stay zero until the first node is
        /// drawn.
        /// </summary>
        private string _cachedFontForText;
        private float _cachedHighlightThickness;
        private float _cachedSeletedThickness;
        private float _cachedSeletedThicknessInner;
        private float _cachedEdgeArrowLength;

        public HTMLElement Render() => _graphContainer;

        /// <summary>
        /// Converts graph coordinates to viewport coordinates by adding the container's client rect
        /// origin to the canvas-relative result. Example: a canvas point at (50,40) in a container
        /// at (200,100) gives (250,140).
        /// </summary>
        public (int X, int Y) Graph2ScreenCoords(int x, int y)
        {
            (int X, int Y) = _forceGraph.Graph2ScreenCoords(x, y);
            var rect = _graphContainer.getBoundingClientRect();
            X += (int)rect.x;
            Y += (int)rect.y;
            return (X, Y);
        }

        /// <summary>
        /// AddData raises this with every node in NodeMap after each data change.
        /// </summary>
        public ForceGraphView OnStateChange(ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode[]>> onStateChangeHandler)
        {
            onStateChange += onStateChangeHandler;
            return this;
        }

        /// <summary>
        /// Raised by a plain click on an unfaded node, after the selection has been cleared.
        /// </summary>
        public ForceGraphView OnNodeClick(ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode>> onNodeClickHandler)
        {
            onNodeClick += onNodeClickHandler;
            return this;
        }

        /// <summary>
        /// Raised from the container's dblclick listener, based on the hover state.
        /// </summary>
        public ForceGraphView OnNodeDoubleClick(ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode>> onNodeDoubleClickHandler)
        {
            onNodeDoubleClick += onNodeDoubleClickHandler;
            return this;
        }

        /// <summary>
        /// Raised on right-click of any node, faded or not.
        /// </summary>
        public ForceGraphView OnNodeContextClick(ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode>> onNodeContextClickHandler)
        {
            onNodeContextMenu += onNodeContextClickHandler;
            return this;
        }

        /// <summary>
        /// Handlers receive the remaining selection, or an empty array when everything is cleared.
        /// </summary>
        public ForceGraphView OnNodeUnselect(ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode[]>> onNodesUnselectHandler)
        {
            onNodesUnselect += onNodesUnselectHandler;
            return this;
        }

        public ForceGraphView OnNodeSelect(ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode[]>> onNodesSelectHandler)
        {
            onNodesSelect += onNodesSelectHandler;
            return this;
        }

        /// <summary>
        /// Raised by a shift+alt click on an unfaded node.
        /// </summary>
        public ForceGraphView OnNodeShiftAltClick(ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode>> onNodesRemovedHandler)
        {
            onNodeShiftAltClick += onNodesRemovedHandler;
            return this;
        }

        /// <summary>
        /// Raised by an alt click without shift on an unfaded node.
        /// </summary>
        public ForceGraphView OnNodeAltClick(ComponentEventHandler<ForceGraphView, GraphClickEvent<GraphExplorerNode>> onNodesCollapsedHandler)
        {
            onNodeAltClick += onNodesCollapsedHandler;
            return this;
        }
    }
}
