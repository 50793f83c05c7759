/*
 * Shows a node's neighbors as a list of labels. Each public constructor turns its input into the
 * same kind of function, one that returns UIDs. That input is a node with one or more node types
 * and an optional edge type, or a query returning UIDResults. The constructors then chain to the
 * last one, which passes the function and the display options to AsLabels. Rendering and
 * refreshing are handed to that labels component, and Query exposes the same function so other
 * code can run the identical lookup.
 */
using Mosaik.API;
using Mosaik.FrontEnd.Components;
using Mosaik.Schema;
using System;
using System.Threading.Tasks;
using Tesserae;
using UID;
using static H5.Core.dom;

namespace Mosaik.Components;

public class NeighborsLinks : IComponent
{
	private const int MAX_ITEMS_TO_EVER_SHOW = 10;

	/// <summary>
	/// Returns a lambda rather than a result, so the neighbor lookup runs only when the function is
	/// invoked, and again on each invocation. It is internal, so other code in the assembly can
	/// build the same multi-type query.
	/// </summary>
	internal static Func<Task<ReadOnlyArray<UID128>>> GetQueryThatReturnsUIDs(UID128 uid, string[] nodeTypes, string edgeType) => () => Aggregated.GetNodeNeighborsAsync(uid, nodeTypes, edgeType);
	private static Func<Task<ReadOnlyArray<UID128>>> GetQueryThatReturnsUIDs(UID128 uid, string nodeType, string edgeType) => () => Aggregated.GetNodeNeighborsAsync(uid, nodeType, edgeType);

	/// <summary>
	/// Unwraps the UIDs from the API result so API queries fit the same function type as the direct
	/// neighbor lookups.
	/// </summary>
	private static Func<Task<ReadOnlyArray<UID128>>> GetQueryThatReturnsUIDsFromApiQuery(Func<Task<UIDResults>> query) => async () => (await query()).UIDs;

	private static readonly UnitSize _mw = 200.px();
	private readonly AsLabels _labels;
	private readonly TextSize _textSize;
	private readonly UnitSize _maxWidth;

	/// <summary>
	/// This is the same function instance given to AsLabels, so running it here performs the same
	/// lookup the labels use.
	/// </summary>
	public Func<Task<ReadOnlyArray<UID128>>> Query { get; }

	public NeighborsLinks(UID128 uid, string nodeType, string edgeType = null, Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null, TextSize textSize = TextSize.Small, Func<AsLabels.LabelData, INodeStyle, IComponent> renderer = null, UnitSize maxWidth = null, IComponent loadMessage = null, bool wrap = false, int maxItemsToShow = 5)
		: this(GetQueryThatReturnsUIDs(uid, nodeType, edgeType), onNone, onAny, showIfNone, textSize,
			  renderer, maxWidth, loadMessage, wrap, maxItemsToShow)
	{
	}

	public NeighborsLinks(UID128 uid, string[] nodeTypes, string edgeType = null, Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null, TextSize textSize = TextSize.Small, Func<AsLabels.LabelData, INodeStyle, IComponent> renderer = null, UnitSize maxWidth = null, IComponent loadMessage = null, bool wrap = false, int maxItemsToShow = 5)
		: this(GetQueryThatReturnsUIDs(uid, nodeTypes, edgeType), onNone, onAny, showIfNone, textSize,
			  renderer, maxWidth, loadMessage, wrap, maxItemsToShow)
	{
	}

	public NeighborsLinks(Func<Task<UIDResults>> query, Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null, TextSize textSize = TextSize.Small, Func<AsLabels.LabelData, INodeStyle, IComponent> renderer = null, UnitSize maxWidth = null, IComponent loadMessage = null, bool wrap = false, int maxItemsToShow = 5)

	: this(GetQueryThatReturnsUIDsFromApiQuery(query), onNone, onAny, showIfNone, textSize,
		  renderer, maxWidth, loadMessage, wrap, maxItemsToShow)
	{
	}

	/// <summary>
	/// Target of every other constructor. maxItemsToShow (default 5), wrap and the rest of the
	/// display options are passed straight to AsLabels, together with a translated "Neighbors"
	/// text.
	/// </summary>
	public NeighborsLinks(Func<Task<ReadOnlyArray<UID128>>> query, Action onNone = null, Action onAny = null, Func<IComponent> showIfNone = null, TextSize textSize = TextSize.Small, Func<AsLabels.LabelData, INodeStyle, IComponent> renderer = null, UnitSize maxWidth = null, IComponent loadMessage = null, bool wrap = false, int maxItemsToShow = 5)
	{
		_textSize = textSize;
		_maxWidth = maxWidth;
		Query = query;
		_labels = UI.AsLabels(query, onNone, onAny, showIfNone, textSize, renderer, maxWidth, loadMessage, TNT.T.t("Neighbors"), wrap, maxItemsToShow);
	}

	public HTMLElement Render() => _labels.Render();

	/// <summary>
	/// Delegates entirely to the labels component, which holds the query function.
	/// </summary>
	public void Refresh()
	{
		_labels.Refresh();
	}
}
