/*
 * Builds an interactive force-directed graph explorer around a ForceGraphView and loads its data
 * through the Mosaik node APIs. Entry points create an instance, seed it with StartAt, and then
 * expand it; every path that adds data converts UIDs into styled nodes with UIDToNode, adds them
 * to the view, zooms to what was added, and merges the new types into the shared _viewFilter. The
 * ObserveViewFilter observer reacts to each filter change by fading nodes and edges. Context
 * menus, modals and toolbar buttons all run the same expand, collapse and remove operations on
 * user input. Most network work runs in Task.Run blocks that are fired and forgotten, so menus and
 * modals appear before their data arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5.Core;
using Mosaik.Components.Nodes;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Helpers.JS;
using Mosaik.Schema;
using Tesserae;
using UID;
using static H5.Core.dom;
using static TNT.T;

namespace Mosaik.Components
{
	using UI = Tesserae.UI;

	/// <summary>
	/// UI component that owns one ForceGraphView and builds one of three layouts (full page,
	/// embedded interactive, or read-only) in its constructor; Render hands back that layout.
	/// </summary>
	public class GraphExplorerView : IComponent
	{
		/// <summary>
		/// Options for ComponentFor; nodes are expanded on load only when NodeTypes and EdgeTypes
		/// are both set and Limit is greater than zero.
		/// </summary>
		public class GraphExplorerViewArguments
		{
			public bool EnableInteraction { get; set; }
			public string[] NodeTypes { get; set; }
			public string[] EdgeTypes { get; set; }
			public int Limit { get; set; }
		}

		private IComponent _mainComponent;

		private ForceGraphView _graphView;

		/// <summary>
		/// Node-type and edge-type visibility flags shared by the filter panel and
		/// ObserveViewFilter; UpdateExpandFilterState only adds keys, so a flag the user turned off
		/// stays off.
		/// </summary>
		private SettableObservable<(Dictionary<string, bool> NodeTypes, Dictionary<string, bool> EdgeTypes)> _viewFilter = new SettableObservable<(Dictionary<string, bool>, Dictionary<string, bool>)>((new Dictionary<string, bool>(), new Dictionary<string, bool>()));

		/// <summary>
		/// Neighbor count above which a double-click opens the expand modal instead of expanding
		/// directly.
		/// </summary>
		private const int NUMBER_NODES_ASK_USER_THRESHOLD = 50;

		private SettableObservable<bool> _graphFilterShown = new SettableObservable<bool>(false);

		/// <summary>
		/// Opens the explorer as a full page: interaction on, URL kept in sync with the visible
		/// nodes, not embedded.
		/// </summary>
		public async static Task ViewAsync(params UID128[] uids)
		{
			// load the 2dforcegraph library
			await ExternalLibraries.Load2DForceGraphAsync();

			GraphExplorerView graphExplorer = new GraphExplorerView(true, true, false);

			// With no UIDs the page opens on an empty graph, and nodes can then be added through
			// the add-nodes modal.
			if (uids.Any())
			{
				await graphExplorer.StartAt(uids);
				await graphExplorer.FetchEdgesAsync(uids);
			}

			var container = Mosaik.UI.HubStack(t("Graph"), "#/graph", "#/").S().Section(graphExplorer);

			App.ShowDefault(container, "Graph");
		}

		public static IComponent ComponentFor(GraphExplorerViewArguments args, params UID128[] uids) => ComponentFor(args.EnableInteraction, args.NodeTypes, args.EdgeTypes, args.Limit, uids);

		/// <summary>
		/// Embedded variant that never rewrites the URL; UI.Defer lets the component appear before
		/// the graph library and data have loaded.
		/// </summary>
		public static IComponent ComponentFor(bool enableInteraction, string[] nodeTypes = null, string[] edgeTypes = null, int limit = -1, params UID128[] uids) => UI.Defer(async () =>
		{
			await ExternalLibraries.Load2DForceGraphAsync();

			GraphExplorerView graphExplorer = new GraphExplorerView(enableInteraction, false, true);

			if (uids.Any())
			{
				await graphExplorer.StartAt(uids);

				// Example: limit 0 or -1 skips the expansion and shows only the start nodes with
				// the edges that StartAt fetched.
				if (nodeTypes != null && edgeTypes != null && limit > 0)
				{
					await graphExplorer.ExpandNodesAsync(uids, nodeTypes, edgeTypes, limit);
				}
			}

			return graphExplorer.S();
		}).S();

		/// <summary>
		/// The constructor wires the graph events and picks the layout; _mainComponent is assigned
		/// in every branch, so Render can always use it.
		/// </summary>
		private GraphExplorerView(bool enableInteraction = true, bool shouldUpdateUrl = false, bool isEmbeddedView = false)
		{
			_graphView = new ForceGraphView(enableInteraction, isEmbeddedView);

			var graphContainer = UI.VStack().H(300.px()).Grow(1).Children(_graphView);

			// The open-in-new-tab link carries the visible node UIDs, sorted and joined with ';',
			// as the "uids" query parameter of the graph route.
			var openInNewTabButton = UI.Button("").SetIcon(UIcons.Arrow_up_right_from_square, "").OnClick(() =>
			{
				var downloadUrl = DefaultRoutes.WithQueryParams("#/graph", new Dictionary<string, string>
				{
					{ "uids", string.Join(";", VisibleNodeUIDs(_graphView.NodeMap.Values)) }
				});

				dom.window.open(downloadUrl);
			});

			if (enableInteraction)
			{
				_graphView.OnNodeContextClick(ShowContextMenu);

				_graphView.OnNodeDoubleClick((gv, nodeClickEvent) =>
				{
					Task.Run(async () =>
					{
						var nodeUID = new UID128(nodeClickEvent.NodeData.id);

						// The transposed summary is used as node type, then edge type, then
						// neighbor count, as EdgeCount and the filters below read it.
						Dictionary<string, Dictionary<string, int>> summary = (await Mosaik.API.Nodes.GetNodesNeighborsSummary(new[] { nodeUID })).Transpose();

						// With no filters EdgeCount adds up every count, e.g. {Person:{knows:3},
						// Company:{owns:4}} gives 7.
						int edgeCount = EdgeCount(summary);

						if (edgeCount <= NUMBER_NODES_ASK_USER_THRESHOLD)
						{
							// Expands with the node types that pass ShouldCheckByDefault and every
							// distinct edge type; if no node type passes, ExpandNodesAsync throws
							// an ArgumentException inside this task.
							await ExpandNodesAsync(new[] { nodeUID },
								summary.Keys.Where(nt => NodeTypesEdgeTypesFilter.ShouldCheckByDefault(nt, AdminDebugMode.Value)).ToArray(),
								summary.Values.SelectMany(etc => etc.Keys).Distinct().ToArray());
						}
						else
						{
							ShowExpandCustomFilterSingleNodeModal(new UID128(nodeClickEvent.NodeData.id));
						}
					}).FireAndForget();
				});

				var addNodesButton = UI.Button("").Tooltip(t("Add nodes")).NoBorder().NoBackground().SetIcon(UIcons.Plus, "").OnClick(ShowSearchToAddNodesModal);

				var queryButton = UI.Button("").Tooltip(t("Run queries")).NoBorder().NoBackground().SetIcon(UIcons.Search_alt, "");

				// Current selection; it drives the unselect button, the search tab title and the
				// search targets.
				var selectedNodes = new SettableObservable<UID128[]>();

				// The unselect button shows only while at least one node is selected; otherwise an
				// empty raw element fills its place.
				var unselectAllButton = UI.Defer(selectedNodes, currentlySelectedNodes => currentlySelectedNodes is not null && currentlySelectedNodes.Any() ?
					               UI.Button("Unselect nodes")
					                                   .Tooltip(t("Unselect all currently selected nodes"))
					                                   .SetIcon(UIcons.Copy)
					                                   .OnClick(() => _graphView.UnselectAllNodes()).AsTask() :
					               UI.Raw().AsTask());

				// Select and unselect both replace the observable's value with the node list the
				// event carries.
				_graphView.OnNodeSelect((gv, selectedNodesEvent) => selectedNodes.Value = selectedNodesEvent.NodeData.Select(n => new UID128(n.id)).ToArray());

				_graphView.OnNodeUnselect((gv, selectedNodesEvent) => selectedNodes.Value = selectedNodesEvent.NodeData.Select(n => new UID128(n.id)).ToArray());

				// The filter observer is wired only for interactive views, so read-only views
				// never fade nodes.
				ObserveViewFilter();

				if (!isEmbeddedView)
				{
					// Holds the last chosen filter tab; FilterTabs passes it back in each time it
					// builds the filter, so the choice survives rebuilds.
					NodeTypesEdgeTypesFilter.FilterPivots selectedFilterTab = NodeTypesEdgeTypesFilter.FilterPivots.NodeTypes;

					// SearchPivot and FilterTabs are local functions declared further down, which
					// C# allows to be referenced before their declaration.
					var filterPivot = UI.Pivot()
						.Pivot("search", SelectedSearchPivot, SearchPivot)
						.Pivot("filter", Mosaik.UI.PivotTitle(t("Filters"), UIcons.Filter), FilterTabs);

					SettableObservable<bool> showSimpleEdges = new SettableObservable<bool>(true);

					showSimpleEdges.Observe((shouldShowSimpleEdges) =>
					{
						_graphView.SetCurrentEdgeViewMode(shouldShowSimpleEdges);
					});

					SettableObservable<bool> showLabels = new SettableObservable<bool>(true);

					showLabels.Observe((shouldShowLabels) =>
					{
						_graphView.SetLabelsVisibility(shouldShowLabels);
					});

					var closePanelButton = UI.Button("").SetIcon("fal fa-arrow-to-left", "").Tooltip(t("Open panel"));

					// Tracks the side panel state for the toggle handler; it starts false to match
					// the zero-width right pane set below.
					var panelIsOpen = false;

					// Only admins get the toggle for the static AdminDebugMode, which every
					// ShouldCheckByDefault call here reads.
					IComponent adminDebugButton = CurrentUser.IsAdmin ?
						UI.Defer(AdminDebugMode, currentlyDebugging => currentlyDebugging ?
							   UI.Button("").Tooltip(t("Show all node types")).SetIcon("fal fa-bug", "var(--tss-primary-background-color)").OnClick(() => AdminDebugMode.Value = false).AsTask() :
							   UI.Button("").Tooltip(t("Show filtered node types")).SetIcon("fal fa-debug", "var(--tss-danger-background-color)").OnClick(() => AdminDebugMode.Value = true).AsTask()) :
						UI.Empty();

					// The right pane (search and filter pivots) starts collapsed at width 0 and
					// opens through closePanelButton.
					var splitPaneView = UI.SplitView().NotResizable().RightIsSmaller(0.px()).Left(UI.VStack().Children(
							/**/UI.HStack().Background("var(--tss-secondary-background-color)").Children(
								/******/UI.HStack().Children(
								/******/UI.Button("").Tooltip(t("Shortcuts")).SetIcon(UIcons.Keybinds, "").OnClick(() =>
										UI.Modal(t("Shortcuts")).LightDismiss().Content(UI.VStack().Children(ShortcutTips().PB(8))).Show()),
								/******/addNodesButton,
								/******/queryButton,
								/******/UI.Button("").Tooltip(t("Fit view to nodes")).SetIcon(UIcons.Expand, "").OnClick(() => _graphView.ZoomToFit()),
								/******/UI.Button("").Tooltip(t("Download as image")).SetIcon(UIcons.Data_transfer, "").OnClick(() => _graphView.RenderAndDownload()),
								/******/UI.Defer(showSimpleEdges, shouldShowSimpleEdges =>
										{
											// The icon colour shows the current edge mode and the
											// tooltip names the mode a click switches to.
											return !shouldShowSimpleEdges ?
												UI.Button("").Tooltip(t("Just show connections")).SetIcon("fal fa-chart-network", "var(--tss-primary-background-color)").OnClick(() => showSimpleEdges.Value = true).AsTask() :
												UI.Button("").Tooltip(t("Show all edges")).SetIcon("fal fa-chart-network", "var(--tss-danger-background-color)").OnClick(() => showSimpleEdges.Value = false).AsTask();
										}),
								/******/UI.Defer(showLabels, shouldShowLabels =>
										{
											return !shouldShowLabels ?
												UI.Button("").Tooltip(t("Show node labels")).SetIcon("fal fa-tag", "var(--tss-danger-background-color)").OnClick(() => showLabels.Value = true).AsTask() :
												UI.Button("").Tooltip(t("Hide node labels")).SetIcon("fal fa-tag", "var(--tss-primary-background-color)").OnClick(() => showLabels.Value = false).AsTask();
										}),
								/******/adminDebugButton,
								/******/unselectAllButton),
								/******/closePanelButton).JustifyContent(ItemJustify.SpaceBetween),
							/**/ graphContainer)).Right(filterPivot);

					// The handler is attached after splitPaneView exists, because opening and
					// closing resize that split view.
					closePanelButton.OnClick(() =>
					{
						if (panelIsOpen)
						{
							panelIsOpen = false;

							splitPaneView.RightIsSmaller(0.px());

							closePanelButton.SetIcon("fal fa-arrow-to-left", "").Tooltip(t("Open panel"));
						}
						else
						{
							panelIsOpen = true;

							// Opening gives the right pane a width set by 30vw and 400px, and the
							// button flips to a close icon.
							splitPaneView.RightIsSmaller(30.vw(), 400.px());

							closePanelButton.SetIcon("fal fa-arrow-to-right", "").Tooltip(t("Close panel"));
						}
					});

					_mainComponent = splitPaneView;

					IComponent SelectedSearchPivot() => UI.Defer(selectedNodes, currentlySelectedNodes => (currentlySelectedNodes is not null && currentlySelectedNodes.Any() ?
						UI.Button(t("Selected Nodes")).NoBackground().Regular().SetIcon(UIcons.List, "") :
						UI.Button(t("Nodes")).NoBackground().Regular().SetIcon(UIcons.List, "")).AsTask());

					IComponent SearchPivot()
					{
						// Starting targets are every node in the graph and every distinct node
						// type.
						UID128[] targetUIDs = _graphView.NodeMap.Keys.Select(nuid => new UID128(nuid)).ToArray();
						string[] targetNodeTypes = _graphView.NodeMap.Values.Select(n => n.NodeType).Distinct().ToArray();

						SearchArea sa = Mosaik.UI.SearchArea(true).NoSearchBox().Renderer(renderer => renderer.WithoutRanking().WithCardCustomizer((node, card) =>
						{
							card.Header.OnClick = () => NodePreview.For(node);

							card.Header.Title = Header.CreateDefaultNodeTitle(NodeRenderer.GetStyle(node.Type), node);
						}));

						// The search reruns whenever the graph changes or the selection changes,
						// so results follow the graph.
						_graphView.OnStateChange((s, e) => FindNodesToSearchFor());

						selectedNodes.Observe(currentlySelectedNodes => FindNodesToSearchFor());

						void FindNodesToSearchFor()
						{
							// A non-empty selection narrows the search to the selected nodes;
							// otherwise every node in the graph is targeted.
							if (selectedNodes.Value is not null && selectedNodes.Value.Any())
							{
								targetUIDs = selectedNodes.Value;
							}
							else
							{
								targetUIDs = _graphView.NodeMap.Keys.Select(nuid => new UID128(nuid)).ToArray();
							}

							// Allowed types always come from the whole graph, even when the
							// selection narrows the UIDs.
							targetNodeTypes = _graphView.NodeMap.Values.Select(n => n.NodeType).Distinct().ToArray();

							// The query text is empty; results come only from the target UIDs, and
							// the request is marked as having no results when there are no
							// targets.
							sa.SearchFor(new SearchRequest(string.Empty).WithTargetUIDs(targetUIDs).MarkAsNoResultsIf(targetUIDs is null || !targetUIDs.Any()).SetOnlyTypes(targetNodeTypes));
						}

						return sa;
					}

					IComponent FilterTabs() => new NodeTypesEdgeTypesFilter(_viewFilter, null).BindSelectedTab(selectedFilterTab, selected => selectedFilterTab = selected);
				}
				else
				{
					// Embedded interactive layout: a toolbar above the graph, with the
					// open-in-new-tab button and no side panel.
					_mainComponent = UI.VStack().Children(UI.HStack().Children(UI.HStack().Children(
							UI.Button("").Tooltip(t("Fit the view to see include all nodes")).SetIcon(UIcons.Expand, "").OnClick(() => _graphView.ZoomToFit()),
							addNodesButton,
							queryButton,
							openInNewTabButton),
							unselectAllButton
						).JustifyContent(ItemJustify.SpaceBetween), graphContainer);
				}
			}
			else
			{
				// Read-only layout: only the graph, with the open-in-new-tab button floating at
				// the bottom left.
				_mainComponent = UI.VStack().S().Children(graphContainer.S(), UI.Float(openInNewTabButton, Float.Position.BottomLeft));
			}

			if (shouldUpdateUrl)
			{
				_graphView.OnStateChange((graph, graphState) =>
				{
					Task.Run(() =>
					{
						// Drops any existing query string, e.g. "#/graph?uids=a" becomes
						// "#/graph", then sets "uids" to the nodes that are visible now.
						string[] currentHrefParts = dom.window.location.href.Split(new char[] { '?' }).ToArray();

						string currentHref = currentHrefParts.First();

						currentHref = DefaultRoutes.WithQueryParams(currentHref, new Dictionary<string, string>
						{
							{ "uids", string.Join(";", VisibleNodeUIDs(graphState.NodeData)) }
						});

						Router.Replace(currentHref);
					}).FireAndForget();
				});
			}
		}

		#region Private API

		/// <summary>
		/// Turns a UID into a display node: style by UID, label from the style's label field or the
		/// UID itself, and edge count from the aggregated API, with custom styles given the last
		/// word on colour, icon and label.
		/// </summary>
		private async static Task<GraphExplorerNode> UIDToNode(UID128 nodeUID)
		{
			INodeStyle nodeStyle = await NodeRenderer.GetNodeStyleAsync(nodeUID);

			string label;

			if (string.IsNullOrWhiteSpace(nodeStyle.LabelField))
			{
				label = nodeUID;
			}
			else
			{
				label = await Mosaik.API.Aggregated.GetNodeLabelAsync(nodeUID, nodeStyle.LabelField, true);
			}

			var edgeCount = await Mosaik.API.Aggregated.GetNodeEdgeCountAsync(nodeUID);

			(string color, string icon) = (nodeStyle.Color, nodeStyle.Icon);

			if (nodeStyle is INodeCustomStyle customStyle)
			{
				Node node;

				// File entries get a minimal Node built from the label and its MIME type instead
				// of a fetch; other custom styles fetch the full node.
				if (customStyle is _FileEntryRenderer)
				{
					node = new { OriginalName = label, Type = "_FileEntry", ContentType = label.GetMimeType() }.As<Node>();
				}
				else
				{
					node = await Mosaik.API.Nodes.GetAsync(nodeUID);
				}

				color = customStyle.GetColor(node);
				icon = customStyle.GetIcon(node);

				label = customStyle.GetLabel(node);
			}

			string shortLabel = label;

			// Labels longer than 20 characters get a shortened ShortLabel; Label keeps the full
			// text.
			if (shortLabel.Length > 20)
			{
				shortLabel = shortLabel.ShrinkText(NUMBER_NODES_ASK_USER_THRESHOLD, 10);
			}

			// An edge count of zero or less is stored as 10; Icon holds the font glyph and
			// _cachedNodeIcon the icon name it came from.
			return new GraphExplorerNode()
			{
				id = nodeUID,
				Label = label,
				ShortLabel = shortLabel,
				NodeType = nodeStyle.NodeType,
				Icon = FontAwesome.GetUnicode(icon),
				_cachedNodeIcon = icon,
				Color = color,
				EdgeCount = edgeCount > 0 ? edgeCount : 10,
			};
		}

		/// <summary>
		/// Loads every response node in parallel through UIDToNode and maps each edge to its
		/// endpoints and type, with a per-type colour.
		/// </summary>
		private async static Task<(ReadOnlyArray<GraphExplorerNode> Nodes, ReadOnlyArray<GraphExplorerEdge> Edges)> ToGraphDataAsync(ExpandResponseWithEdges responseNodes)
		{
			GraphExplorerNode[] nodes = await Task.WhenAll(responseNodes.NodesUIDs.Select(UIDToNode).ToArray());

			GraphExplorerEdge[] edges = responseNodes.Edges.Select(edge => new GraphExplorerEdge()
			{
				UID = edge.UID,
				SourceUID = edge.From,
				TargetUID = edge.To,
				EdgeTypeName = edge.EdgeName,
				Color = GetColorForEdgeType(edge.EdgeName)
			}).ToArray();

			return (nodes, edges);
		}

		/// <summary>
		/// Static cache shared by all instances, so an edge type keeps the same colour across
		/// views; one entry is added per distinct type.
		/// </summary>
		private static Dictionary<string, string> _colorByType = new Dictionary<string, string>();

		/// <summary>
		/// The first call for a type derives the colour with LighterFor and stores it; later calls
		/// return the stored value.
		/// </summary>
		public static string GetColorForEdgeType(string type)
		{
			if (!_colorByType.TryGetValue(type, out string color))
			{
				_colorByType[type] = color = type.LighterFor();
			}

			return color;
		}


		/// <summary>
		/// Synchronous colour lookup by node type; custom styles may pick a colour per node.
		/// </summary>
		internal static string GetColorForNode(Mosaik.Schema.Node node)
		{
			INodeStyle nodeStyle = NodeRenderer.GetStyle(node.Type);

			if (nodeStyle is INodeCustomStyle customStyle)
			{
				return customStyle.GetColor(node);
			}
			else
			{
				return nodeStyle.Color;
			}
		}

		/// <summary>
		/// Merges the types found around the given nodes into _viewFilter, each added as visible;
		/// existing entries keep their value.
		/// </summary>
		private async Task UpdateExpandFilterState(IEnumerable<GraphExplorerNode> nodes)
		{
			HashSet<string> typesOnGraph = new HashSet<string>(nodes.Select(n => n.NodeType));

			NodeNeighborsSummary summaryResponse = await Mosaik.API.Nodes.GetNodesNeighborsSummary(nodes.Select(n => new UID128(n.id)));

			Dictionary<string, Dictionary<string, int>> summary = summaryResponse.Transpose();

			// An empty summary leaves the filter untouched, even for the types of the given nodes.
			if (summary.Any())
			{
				_viewFilter.Update(ntetf =>
				{
					foreach (string nt in summary.Keys)
					{
						// Neighbor node types are added only when one of the given nodes already
						// has that type; every edge type from the summary is added.
						if (typesOnGraph.Contains(nt))
						{
							if (!ntetf.NodeTypes.ContainsKey(nt))
								ntetf.NodeTypes.Add(nt, true);
						}
					}

					foreach (GraphExplorerNode n in nodes)
					{
						if (typesOnGraph.Contains(n.NodeType))
						{
							if (!ntetf.NodeTypes.ContainsKey(n.NodeType))
								ntetf.NodeTypes.Add(n.NodeType, true);
						}
					}

					foreach (var et in summary.Values.SelectMany(ec => ec.Keys).Distinct())
					{
						if (!ntetf.EdgeTypes.ContainsKey(et))
							ntetf.EdgeTypes.Add(et, true);
					}
				});
			}
		}

		/// <summary>
		/// Whenever the filter changes, each node is faded unless its type is present and true, and
		/// each edge is faded unless its type is present and true and neither endpoint is faded.
		/// </summary>
		private void ObserveViewFilter()
		{
			_viewFilter.Observe(value =>
			{
				_graphView.UpdateData(node =>
				{
					if (value.NodeTypes.ContainsKey(node.NodeType) && value.NodeTypes[node.NodeType])
					{
						node.FadedOut = false;
					}
					else
					{
						// A node that becomes faded is also dropped from the selection, so
						// selection actions skip hidden types.
						_graphView.SelectedNodeIds.Remove(node.id);

						node.FadedOut = true;
					}
				},
				edge =>
				{
					// Example: with {Person:true, Company:false}, an edge from a Person to a
					// Company fades even if its edge type is on, because the Company endpoint is
					// faded; this rule reads the node flags.
					if (value.EdgeTypes.ContainsKey(edge.EdgeTypeName) && value.EdgeTypes[edge.EdgeTypeName]
						&& !_graphView.NodeMap[edge.SourceUID].FadedOut && !_graphView.NodeMap[edge.TargetUID].FadedOut)
					{
						edge.FadedOut = false;
					}
					else
					{
						edge.FadedOut = true;
					}
				});
			});
		}

		#region Start At / Add data

		/// <summary>
		/// Replaces the whole graph with the given nodes (SetData), then loads their edges and
		/// neighbors; "Start from" menu items use this to reset the view.
		/// </summary>
		private async Task StartAt(params UID128[] uids)
		{
			GraphExplorerNode[] nodes = await Task.WhenAll(uids.Select(UIDToNode).ToArray());

			_graphView.SetData(nodes, new GraphExplorerEdge[0]);

			await FetchEdgesAsync(uids);

			_graphView.ZoomToFitJustAdded();

			await UpdateExpandFilterState(nodes);
		}

		/// <summary>
		/// Expands the given UIDs with empty type filters and passes the current node set as
		/// VisibleUIDs; the response nodes and edges are added to the view and merged into the
		/// filter.
		/// </summary>
		private async Task FetchEdgesAsync(UID128[] uids)
		{
			var expandRequest = new ExpandWithEdgesRequest()
			{
				UIDs = uids,
				VisibleUIDs = _graphView.NodeMap.Keys.Select(uid => new UID128(uid)).ToArray(),
				FilterNodeTypes = new string[] { },
				FilterEdgeTypes = new string[] { }
			};

			var response = await Mosaik.API.Nodes.ExpandWithEdgesAsync(expandRequest);

			var graphData = await ToGraphDataAsync(response);

			_graphView.AddData(graphData.Nodes.ToArray(), graphData.Edges.ToArray());

			_graphView.ZoomToFitJustAdded();

			await UpdateExpandFilterState(graphData.Nodes);
		}

		/// <summary>
		/// Expands with whitelists of node and edge types; both must be non-empty or an
		/// ArgumentException is thrown before any request.
		/// </summary>
		private async Task ExpandNodesAsync(UID128[] uids, string[] nodeTypes, string[] edgeTypes, int limit = -1)
		{
			if (!nodeTypes.Any()) throw new ArgumentException("Filter to expand a node is a whitelist, if no node types are given, the call fails");

			if (!edgeTypes.Any()) throw new ArgumentException("Filter to expand a node is a whitelist, if no edges are given, the call fails");

			var expandRequest = new ExpandWithEdgesRequest()
			{
				UIDs = uids,
				VisibleUIDs = _graphView.NodeMap.Keys.Select(uid => new UID128(uid)).ToArray(),
				FilterNodeTypes = nodeTypes,
				FilterEdgeTypes = edgeTypes
			};

			// A negative limit (default -1) leaves Skip and Limit unset; zero or more sets Skip 0
			// and that Limit.
			if (limit >= 0)
			{
				expandRequest.Skip = 0;
				expandRequest.Limit = limit;
			}

			var response = await Mosaik.API.Nodes.ExpandWithEdgesAsync(expandRequest);

			var graphData = await ToGraphDataAsync(response);

			// Adds the data through ChangesCheck, which is also given a toast saying there is
			// nothing new to show.
			_graphView.ChangesCheck(
				() => _graphView.AddData(graphData.Nodes.ToArray(), graphData.Edges.ToArray()),
				() => Tesserae.UI.Toast().Information("Nothing new to show!"));

			_graphView.ZoomToFitJustAdded();

			await UpdateExpandFilterState(graphData.Nodes);
		}

		#endregion

		#region Expand API
		/// <summary>
		/// Sums neighbor counts, keeping node types whose nodeFilter entry is true and edge types
		/// whose edgeFilter entry is true; a null filter keeps everything. Example:
		/// {Person:{knows:3, worksAt:2}, Company:{owns:4}} with nodes {Person:true, Company:false}
		/// and null edges gives 5.
		/// </summary>
		private int EdgeCount(Dictionary<string, Dictionary<string, int>> summary, Dictionary<string, bool> nodeFilter = null, Dictionary<string, bool> edgeFilter = null) => summary
			.Where(ntetc => nodeFilter is null || (nodeFilter.ContainsKey(ntetc.Key) && nodeFilter[ntetc.Key])).Select(ntetc => ntetc.Value).SelectMany(etcs => etcs.Where(etc => edgeFilter is null || (edgeFilter.ContainsKey(etc.Key) && edgeFilter[etc.Key])).Select(etc => etc.Value)).Sum();

		/// <summary>
		/// Builds the expand dialog: type filters, a limit slider, and an expand button that runs
		/// ExpandNodesAsync with the checked types and the limit.
		/// </summary>
		private Modal ExpandModal(string title, UID128[] uids, string expandButtonText, SettableObservable<(Dictionary<string, bool> NodeTypes, Dictionary<string, bool> EdgeTypes)> expandFilter, Dictionary<string, Dictionary<string, int>> summary)
		{
			// Resets the filter so every edge type, and every node type with a non-blank
			// NodeTypeGroup, starts checked.
			expandFilter.Value = (
				summary.Keys.Where(nt => !string.IsNullOrWhiteSpace(NodeTypesEdgeTypesFilter.NodeTypeGroup(nt)))
				.ToDictionary(nt => nt, nt => true),

				summary.Values.SelectMany(etc => etc.Keys).Distinct()
				.ToDictionary(et => et, et => true));

			var slider = UI.Slider(100).PaddingTop(6.px());
			var limit = new SettableObservable<int>(0);

			Button expandButton;

			// The filter control gets the summary so it can show counts, and the label re-renders
			// to show the current limit.
			var modal = UI.Modal(title).W(60.vw()).H(60.vh()).LightDismiss().Content(
				UI.Stack(Stack.Orientation.Vertical).S().Children(
					new NodeTypesEdgeTypesFilter(expandFilter, summary).Grow(1).H(10.px()),
					UI.Label(UI.Defer(limit, currentLimit => UI.TextBlock(t($"Limit Nodes: {currentLimit}")).AsTask())).SetContent(slider.WS())));

			// expandButton is assigned inside this call, so the slider and limit handlers below
			// can enable or disable it.
			modal.SetFooterCommands(expandButton = UI.Button(expandButtonText).Primary().SetIcon(UIcons.Expand_arrows_alt, "").OnClick(() =>
			{
				modal.Hide();
				Task.Run(async () =>
				{
					// Checked node types are filtered again through ShouldCheckByDefault, so types
					// hidden outside debug mode are never requested.
					await ExpandNodesAsync(uids,
						expandFilter.Value.NodeTypes.Where(ntf => ntf.Value).Select(ntf => ntf.Key).Where(nt => NodeTypesEdgeTypesFilter.ShouldCheckByDefault(nt, AdminDebugMode.Value)).ToArray(),
						expandFilter.Value.EdgeTypes.Where(etf => etf.Value).Select(etf => etf.Key).ToArray(),
						limit.Value);
				}).FireAndForget();
			}));

			slider.OnInput((s, e) =>
			{
				limit.Value = s.Value;

				// A limit below 1 disables the expand button, e.g. when the chosen filters leave
				// no edges.
				expandButton.Disabled(limit.Value < 1);
			});

			limit.Observe(value => expandButton.Disabled(value < 1));

			// Each filter change sets the slider range and value to the matching edge count, e.g.
			// unchecking Company in the example above moves both to 5.
			expandFilter.Observe(filter =>
			{
				int edgeCount = EdgeCount(summary, filter.NodeTypes, filter.EdgeTypes);

				slider.SetMax(edgeCount);
				slider.SetValue(edgeCount);
				limit.Value = edgeCount;
			});

			return modal;
		}

		/// <summary>
		/// Fetches the neighbor summary of one node, then opens the expand modal, or shows a toast
		/// when the node has no neighbors.
		/// </summary>
		private void ShowExpandCustomFilterSingleNodeModal(UID128 uid)
		{
			Task.Run(async () =>
				{
					var typesPreferences = new SettableObservable<(Dictionary<string, bool> NodeTypes, Dictionary<string, bool> EdgeTypes)>();

					var neighborTypes = await Mosaik.API.Nodes.GetNodeNeighborsSummary(uid);

					Dictionary<string, Dictionary<string, int>> neighborSummary = neighborTypes.Transpose();

					if (neighborSummary.Any())
					{
						ExpandModal(t("Expand Node"), new UID128[] { uid }, "Expand", typesPreferences, neighborSummary).Show();
					}
					else
					{
						Tesserae.UI.Toast().Information(t("This Node does not have any outgoing edges"));
					}
				}).FireAndForget();
		}

		/// <summary>
		/// Same as the single-node modal, but for several nodes; the button text shows how many
		/// will be expanded.
		/// </summary>
		private async Task ExpandCustomFilterNodesAsync(UID128[] uids)
		{
			Task.Run(async () =>
				{
					var typesPreferences = new SettableObservable<(Dictionary<string, bool> NodeTypes, Dictionary<string, bool> EdgeTypes)>();

					var neighborTypes = await Mosaik.API.Nodes.GetNodesNeighborsSummary(uids);

					Dictionary<string, Dictionary<string, int>> neighborSummary = neighborTypes.Transpose();

					if (neighborSummary.Any())
					{
						ExpandModal(t("Expand Nodes"), uids, t($"Expand {uids.Length} Nodes"), typesPreferences, neighborSummary).Show();
					}
					else
					{
						Tesserae.UI.Toast().Information(t("These Nodes do not have any outgoing edges"));
					}
				}).FireAndForget();
		}

		/// <summary>
		/// Menu entry for one neighbor node type with its count; a click expands only that type,
		/// across every edge type the summary lists for it, without a limit.
		/// </summary>
		private ContextMenu.Item ExpandNodeTypeButton(UID128[] nodeUIDs, string nodeType, int nodeTypeCount, Dictionary<string, Dictionary<string, int>> neighborSummary)
		{
			INodeRenderer renderer = NodeRenderer.GetFor(nodeType);

			return UI.ContextMenuItem(UI.HStack().WS().AlignItemsCenter().JustifyContent(ItemJustify.SpaceBetween).Children(
				UI.Button(NodeRenderer.GetDisplayName(nodeType)).Compact().NoMinSize()
				.Color("none", renderer.Color, "none", renderer.Color)
				.SetIcon(renderer.Icon.AppendStyle(), "", false).ML(0).PL(0),
				Mosaik.UI.Badge(nodeTypeCount)))
					.OnClick((a, __) => Task.Run(async () =>
					await ExpandNodesAsync(nodeUIDs, new string[] { nodeType },
						neighborSummary[nodeType].Keys.ToArray(), -1)).FireAndForget());
		}

		/// <summary>
		/// Returns an empty submenu at once and fills it once the summary arrives; Clear removes
		/// anything already in it first.
		/// </summary>
		private ContextMenu CreateExpandSubmenu(UID128 nodeUID, string nodeType)
		{
			ContextMenu expandSubmenu = UI.ContextMenu();

			Task.Run(async () =>
			{
				// "All neighbors" fetches a fresh summary when clicked, so it uses the counts from
				// click time rather than the ones shown.
				ContextMenu.Item expandAllButton = UI.ContextMenuItem(UI.Button(t("All neighbors")).Compact()).OnClick((a, __) => Task.Run(async () =>
				{
					NodeNeighborsSummary neighborsSummary = await Mosaik.API.Nodes.GetNodesNeighborsSummary(new[] { nodeUID });

					var relatedSummary = neighborsSummary.Transpose();

					if (relatedSummary.Any())
					{
						string[] relatedNodeTypes = relatedSummary.Keys.Where(nt => NodeTypesEdgeTypesFilter.ShouldCheckByDefault(nt, AdminDebugMode.Value)).ToArray();

						string[] relatedEdgeTypes = relatedSummary.Values.SelectMany(etc => etc.Keys).Distinct().ToArray();

						await ExpandNodesAsync(new[] { nodeUID }, relatedNodeTypes, relatedEdgeTypes);
					}
					else
					{
						Tesserae.UI.Toast().Information(t("Node does not have any related Nodes!"));
					}
				}).FireAndForget());

				ContextMenu.Item expandModalButton = UI.ContextMenuItem(UI.Button(t("More options...")).Compact()).OnClick((a, __) => ShowExpandCustomFilterSingleNodeModal(nodeUID));

				NodeNeighborsSummary summary = await Mosaik.API.Nodes.GetNodesNeighborsSummary(new[] { nodeUID });

				var parsedSummary = summary.Transpose();

				expandSubmenu.Clear();

				expandSubmenu.Add(expandAllButton);

				if (parsedSummary.Any())
				{
					// Lists up to five node types by total neighbor count, highest first; e.g.
					// counts Person 12, Company 7 and File 3 are listed in that order.
					var types = parsedSummary
						.Where(nte => NodeTypesEdgeTypesFilter.ShouldCheckByDefault(nte.Key, AdminDebugMode.Value))
						.Select(nte => (nte.Key, nte.Value.Sum(e => e.Value))).OrderByDescending(nte => nte.Item2).Take(5).ToArray();

					if (types.Any())
					{
						expandSubmenu.Add(UI.ContextMenuItem("").Divider());

						foreach ((string type, int count) in types)
						{
							expandSubmenu.Add(ExpandNodeTypeButton(new[] { nodeUID }, type, count, parsedSummary));
						}

						expandSubmenu.Add(UI.ContextMenuItem("").Divider());
					}
				}
				else
				{
					expandSubmenu.Add(UI.ContextMenuItem(t("No edges to expand...")).Disabled());
				}

				expandSubmenu.Add(expandModalButton);
				expandSubmenu.Add(UI.ContextMenuItem("").Divider());
				// Shortest path starts from this node, with its type as the default target type.
				expandSubmenu.Add(UI.ContextMenuItem(UI.Button(t("Shortest Path")).Compact().SetIcon(UIcons.Route)).OnClick(() => ShowShortestPathModal(nodeUID, nodeType)));
			}).FireAndForget();

			return expandSubmenu;
		}
		#endregion

		#region Context Menu
		/// <summary>
		/// Right-clicking a node that is part of the selection opens the menu for the whole
		/// selection; otherwise the single-node menu opens, even while other nodes are selected.
		/// </summary>
		private void ShowContextMenu(ForceGraphView graphView, GraphClickEvent<GraphExplorerNode> nodeClickEvent)
		{
			HashSet<string> selectedNodeIds = _graphView.SelectedNodeIds;

			if (selectedNodeIds.Any() && selectedNodeIds.Contains(nodeClickEvent.NodeData.id))
			{
				ShowContextMenuSelected(graphView, nodeClickEvent, _graphView.SelectedNodeIds.ToArray());
			}
			else
			{
				ShowContextMenuSingle(graphView, nodeClickEvent);
			}
		}

		private void ShowContextMenuSingle(ForceGraphView graphView, GraphClickEvent<GraphExplorerNode> nodeClickEvent)
		{
			var expandSubmenu = CreateExpandSubmenu(new UID128(nodeClickEvent.NodeData.id), nodeClickEvent.NodeData.NodeType);

			var contextMenu = UI.ContextMenu()
					.Items(UI.ContextMenuItem(UI.Button(t("Preview")).Compact().SetIcon(UIcons.Eye))
							.OnClick((a, __) =>
							{
								NodePreview.For(new UID128(nodeClickEvent.NodeData.id));
							}),
						UI.ContextMenuItem(UI.Button(ElectronBridge.IsRunningOnElectron() ? t("Open in new window") : t("Open in new tab")).Compact().SetIcon(UIcons.Arrow_up_right_from_square))
							.OnClick(() => ElectronBridge.OpenNewWindow("#/node/" + nodeClickEvent.NodeData.id, false)));

			// Copy UID appears only for admins.
			if (CurrentUser.IsAdmin) contextMenu.Add(
				UI.ContextMenuItem(UI.Button(t("Copy UID")).Compact().WS().SetIcon(UIcons.Copy))
						.OnClick(() => ElectronBridge.CopyToClipboard(nodeClickEvent.NodeData.id, true)));

			// Copy Link keeps the part of the current address before '#' and appends the node
			// route, so the link opens the node page, not the graph.
			contextMenu.Items(
					UI.ContextMenuItem(UI.Button(t("Copy Link")).Compact().WS().SetIcon(UIcons.Link_alt))
						.OnClick(() => ElectronBridge.CopyToClipboard(dom.window.location.href.Split(new char[] { '#' }).First() + "#/node/" +
						nodeClickEvent.NodeData.id, true)),
					UI.ContextMenuItem(UI.Button(t("Expand")).Compact().SetIcon(UIcons.Expand_arrows_alt))
						.SubMenu(expandSubmenu),
					UI.ContextMenuItem(UI.Button(t("Collapse")).Compact().SetIcon(UIcons.Compress))
						.OnClick(() => graphView.CollapseNode(nodeClickEvent.NodeData.id)),
					UI.ContextMenuItem(UI.Button(t("Start from")).Compact().SetIcon(UIcons.Sign_in))
						.OnClick(() => { Task.Run(async () => await StartAt(new UID128(nodeClickEvent.NodeData.id))).FireAndForget(); }),
					UI.ContextMenuItem(UI.Button(t("Remove from view")).Compact().SetIcon(UIcons.Trash_xmark))
						.OnClick(() => graphView.RemoveNode(nodeClickEvent.NodeData.id)));

			contextMenu.ShowAt(nodeClickEvent.NodeData.screenX, nodeClickEvent.NodeData.screenY, 200);
		}

		/// <summary>
		/// Menu for a multi-selection; nodeClickEventIGNORE is only used for the menu position.
		/// </summary>
		private void ShowContextMenuSelected(ForceGraphView graphView, GraphClickEvent<GraphExplorerNode> nodeClickEventIGNORE, string[] selectedNodeIds)
		{
			UID128[] selectedNodeUIDs = selectedNodeIds.Select(n => new UID128(n)).ToArray();


			ContextMenu.Item expandAllButton = UI.ContextMenuItem(UI.Button(t("All")).Compact()).OnClick((a, __) => Task.Run(async () =>
			{
					NodeNeighborsSummary summary = await Mosaik.API.Nodes.GetNodesNeighborsSummary(selectedNodeUIDs);

					var parsedSummary = summary.Transpose();

					if (parsedSummary.Any())
					{
						string[] relatedNodeTypes = parsedSummary.Keys.Where(nt => NodeTypesEdgeTypesFilter.ShouldCheckByDefault(nt, AdminDebugMode.Value)).ToArray();

						string[] relatedEdgeTypes = parsedSummary.Values.SelectMany(etc => etc.Keys).Distinct().ToArray();

						await ExpandNodesAsync(selectedNodeUIDs, relatedNodeTypes, relatedEdgeTypes);
					}
					else
					{
						Tesserae.UI.Toast().Information(t("Node does not have any related Nodes!"));
					}
				}).FireAndForget());

			// "More..." opens the multi-node expand modal over the whole selection.
			ContextMenu.Item expandModalButton = UI.ContextMenuItem(UI.Button(t("More...")).Compact()).OnClick((a, __) => ExpandCustomFilterNodesAsync(selectedNodeUIDs).FireAndForget());

			ContextMenu expandMultipleSubmenu = UI.ContextMenu().Items(expandAllButton, UI.ContextMenuItem("").Divider(), expandModalButton);

			// Fills the expand submenu once the summary arrives, like CreateExpandSubmenu but
			// without shortest path.
			Task.Run(async () =>
			{
				NodeNeighborsSummary summary = await Mosaik.API.Nodes.GetNodesNeighborsSummary(selectedNodeUIDs);

				var parsedSummary = summary.Transpose();

				expandMultipleSubmenu.Clear();

				expandMultipleSubmenu.Add(expandAllButton);

				if (parsedSummary.Any())
				{
					var types = parsedSummary
						.Where(nte => NodeTypesEdgeTypesFilter.ShouldCheckByDefault(nte.Key, AdminDebugMode.Value))
						.Select(nte => (nte.Key, nte.Value.Sum(e => e.Value))).OrderByDescending(nte => nte.Item2).Take(5).ToArray();

					if (types.Any())
					{
						expandMultipleSubmenu.Add(UI.ContextMenuItem("").Divider());

						foreach ((string type, int count) in types)
						{
							expandMultipleSubmenu.Add(ExpandNodeTypeButton(selectedNodeUIDs, type, count, parsedSummary));
						}

						expandMultipleSubmenu.Add(UI.ContextMenuItem("").Divider());
					}
				}
				else
				{
					expandMultipleSubmenu.Add(UI.ContextMenuItem(t("No edges to expand...")).Disabled());
				}

				expandMultipleSubmenu.Add(expandModalButton);
			}).FireAndForget();

			ContextMenu contextMenu = UI.ContextMenu()
				.Items(UI.ContextMenuItem(UI.Button(t($"Expand {selectedNodeIds.Length}")).Compact().SetIcon(UIcons.Expand_arrows_alt))
							.SubMenu(expandMultipleSubmenu),
					   UI.ContextMenuItem(UI.Button($"Collapse {selectedNodeIds.Length} Nodes").Compact().SetIcon(UIcons.Compress)).OnClick((a, __) =>
					   {
						   // CollapseNodes returns the ids it affected, and the toast reports
						   // their number or that nothing changed.
						   string[] newUnselectedNodes = graphView.CollapseNodes(selectedNodeIds.Select(uid => new UID128(uid)).ToArray());

						   if (newUnselectedNodes.Any()) Tesserae.UI.Toast().Success(t($"Collapsed {newUnselectedNodes.Length} nodes."));
						   else Tesserae.UI.Toast().Information(t($"No nodes collapsed"));
					   }),
					   UI.ContextMenuItem(UI.Button(t($"Start from {selectedNodeIds.Length} Nodes")).Compact().SetIcon(UIcons.Sign_in))
					.OnClick((a, __) => StartAt(selectedNodeIds.Select(uid => new UID128(uid)).ToArray()).FireAndForget()),
					   UI.ContextMenuItem(UI.Button(t($"Remove {selectedNodeIds.Length} Nodes")).Compact().SetIcon(UIcons.Trash_xmark)).OnClick((a, __) =>
							{
								// RemoveNodes returns the removed ids, which the toast counts.
								string[] unselectedNodeIds = graphView.RemoveNodes(selectedNodeIds.Select(uid => new UID128(uid)).ToArray());

								if (unselectedNodeIds.Any()) Tesserae.UI.Toast().Success(t($"Removed {unselectedNodeIds.Length} nodes."));
								else Tesserae.UI.Toast().Information(t($"No nodes removed."));
							}));

			contextMenu.ShowAt(nodeClickEventIGNORE.NodeData.screenX, nodeClickEventIGNORE.NodeData.screenY, 200);
		}
		#endregion

		#region Shortest Path
		/// <summary>
		/// Modal that picks a target node of the chosen type and loads the shortest path from
		/// startUID into the graph.
		/// </summary>
		private void ShowShortestPathModal(UID128 startUID, string nodeType)
		{
			Modal shortestPathModal = UI.Modal(UI.Label(t("Select Target Type: ")).Inline().SetContent(UI.Var(Mosaik.UI.NodeTypesSingleSelectDropdown(null, nodeType, true, false), out var selector)));

			shortestPathModal.H(80.vh()).W(80.vw()).Content(UI.Defer(selector.AsObservable(), currentNodeType =>
				{
					// Until a type is chosen, a hint is shown instead of the search.
					if (string.IsNullOrWhiteSpace(currentNodeType.Value))
					{
						return UI.BackgroundArea(UI.Card(UI.TextBlock(t("Please select a node type first")))).AsTask();
					}

					ReviewAction<ReviewSearchItem> runShortestPathAction = new ReviewAction<ReviewSearchItem>(t("Select"), "fal fa-route", "var(--tss-success-background-color)", "a", t("Select a node to compute the shortest path to."), async items =>
					{
						// Only the first chosen search hit is used as the path target.
						ReviewSearchItem itemAlias = items.First();

						shortestPathModal.Hide();

						var progressModal = UI.ProgressModal().Title("Shortest path").ProgressSpin().Show();

						progressModal.Message("Computing shortest path between nodes...");

						var path = await Mosaik.API.Nodes.PathBetween(new PathBetweenRequest()
						{
							From = startUID,
							To = itemAlias.Node.UID,
							MaxLevels = NUMBER_NODES_ASK_USER_THRESHOLD
						});

						// An empty path shows a toast and leaves the graph unchanged.
						if (path.Any())
						{
							progressModal.Message("Loading path to graph view...");

							GraphExplorerNode[] nodes = await Task.WhenAll(path.Select(UIDToNode).ToArray());

							// The path nodes are added without edges first; FetchEdgesAsync over
							// the path UIDs then adds the edges between them.
							await _graphView.ChangesCheck(async () =>
							{
								_graphView.AddData(nodes, new GraphExplorerEdge[0]);

								await FetchEdgesAsync(path.ToArray());
							},
						() => Tesserae.UI.Toast().Information(t("Nothing new to show!")));

							_graphView.ZoomToFitJustAdded();

							await UpdateExpandFilterState(nodes);
						}
						else
						{
							Tesserae.UI.Toast().Information(t("No path found"));
						}

						// The progress modal is hidden after both the found and not-found
						// branches.
						progressModal.Hide();

						return true;
					});

					return Mosaik.UI.ActionableSearchArea(Mosaik.UI.SearchArea(true).OnSearch(sr => sr.SetOnlyTypes(new[] { currentNodeType.Value }))).HideReviewButton(true).RegisterAction(ShowActionOn.NextToSearchHit, runShortestPathAction).AsTask();
				}).S());

			shortestPathModal.Show();
		}
		#endregion

		#region Modals
		/// <summary>
		/// Search modal for adding nodes; hits already on the graph are excluded, using the node
		/// set at the time of each search.
		/// </summary>
		private void ShowSearchToAddNodesModal(Button sender, MouseEvent mouseEvent)
		{
			Modal addNodesModal = UI.Modal(t("Add Nodes")).W(80.vw()).H(80.vh()).LightDismiss().Content(
				Mosaik.UI.ActionableSearchArea(Mosaik.UI.SearchArea(true).WithFacets()
					.Renderer(r => r.WithoutRanking())
					.OnSearch(sr => sr.WithExcludeUIDs(_graphView.NodeMap.Keys.Select(n => new UID128(n)).ToArray()))).HideReviewButton(true)
					.RegisterAction(ShowActionOn.NextToSearchHit, new ReviewAction<ReviewSearchItem>(t("Add"), "fal fa-plus", "var(--tss-success-background-color)", "a", t("Add a node to the current Graph View"), async items =>
			{
				// Added nodes arrive without edges; their types still go into the filter so they
				// are not faded.
				GraphExplorerNode[] nodes = await Task.WhenAll(items.Select(i => i.Node.UID).Select(UIDToNode).ToArray());

				_graphView.AddData(nodes, new GraphExplorerEdge[0]);

				_graphView.ZoomToFitJustAdded();

				await UpdateExpandFilterState(nodes);

				return true;
			})));

			addNodesModal.Show();
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Hands back the layout the constructor picked.
		/// </summary>
		public HTMLElement Render() => _mainComponent.Render();
		#endregion
		#endregion

		/// <summary>
		/// Static flag shared by every explorer instance; while it is true, ShouldCheckByDefault
		/// receives debug mode for node type filtering.
		/// </summary>
		private static SettableObservable<bool> AdminDebugMode = new SettableObservable<bool>();

		private static IComponent ShortcutTips()
		{
			return UI.VStack().Children(UI.HStack().Children(UI.Button(t("Right Click")).Disabled().W(250.px()), UI.TextBlock(t("Expand, collapse, or remove node(s)")).AlignCenter().PL(25)),
				UI.HStack().Children(UI.Button(t("Shift + Click")).Disabled().W(250.px()), UI.TextBlock(t("Select or deselect a node")).AlignCenter().PL(25)),
				UI.HStack().Children(UI.Button(t("Shift + Drag")).Disabled().W(250.px()), UI.TextBlock(t("Select multiple nodes with a selection box")).AlignCenter().PL(25)),
				UI.HStack().Children(UI.Button(t("Shift + Alt +  Drag")).Disabled().W(250.px()), UI.TextBlock(t("Remove multiple nodes from the multiselection")).AlignCenter().PL(25)),
				UI.HStack().Children(UI.Button(t("")).Disabled().W(250.px()), UI.TextBlock(t("Select all visible nodes")).AlignCenter().PL(25)),
				UI.HStack().Children(UI.Button(t("Delete")).Disabled().W(250.px()), UI.TextBlock(t("Remove selected node(s)")).AlignCenter().PL(25)));
		}

		/// <summary>
		/// Keeps nodes that are neither hidden nor faded and sorts their ids, so the same set
		/// always gives the same "uids" string.
		/// </summary>
		private IEnumerable<string> VisibleNodeUIDs(IEnumerable<GraphExplorerNode> graphNodes) => graphNodes.Where(n => !n.Hidden && !n.FadedOut).Select(uid => uid.id).OrderBy();
	}
}
