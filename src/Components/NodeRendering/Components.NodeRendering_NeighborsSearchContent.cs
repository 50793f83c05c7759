/*
 * Renders a searchable list of a node's outgoing neighbours, and only in the Tab location. Any
 * other location returns a danger-styled message. The neighbour query is handed over as a factory
 * so the list component runs it itself. SortAlphabetically chooses between two list components
 * that take the same arguments.
 */
using System;
using System.Collections.Generic;
using Tesserae;
using Mosaik.Schema;
using Mosaik.API;
using static Mosaik.UI;
using MessagePack;

namespace Mosaik.Components.NodeRendering
{
	[MessagePackObject(false)]
	public sealed class NeighborsSearchContent : INodeRendererItem
	{
		/// <summary>
		/// The default has no type or edge filters, shows the search box and facets, and does not
		/// sort alphabetically.
		/// </summary>
		public NeighborsSearchContent() : this(null, null, true, true, false) { }

		[SerializationConstructor]
		public NeighborsSearchContent(string neighborType, string edgeType, bool showSearchBox, bool showFacets, bool sortAlphabetically)
		{
			NeighborType = neighborType;
			EdgeType = edgeType;
			ShowSearchBox = showSearchBox;
			ShowFacets = showFacets;
			SortAlphabetically = sortAlphabetically;
		}

		[Key(0)]
		public string NeighborType { get; set; }

		[Key(1)]
		public string EdgeType { get; set; }

		[Key(2)]
		public bool ShowSearchBox { get; set; }

		[Key(3)]
		public bool ShowFacets { get; set; }

		[Key(4)]
		public bool SortAlphabetically { get; set; }

		[IgnoreMember]
		public string Name => "Neighbors Search";

		public INodeRendererItem Clone() => new NeighborsSearchContent(NeighborType, EdgeType, ShowSearchBox, ShowFacets, SortAlphabetically);

		[IgnoreMember]
		public string[] NeighborTypes => !string.IsNullOrWhiteSpace(NeighborType) ? NeighborType.Split(';') : Array.Empty<string>();

		[IgnoreMember]
		public string[] EdgeTypes => !string.IsNullOrWhiteSpace(EdgeType) ? EdgeType.Split(';') : Array.Empty<string>();

		public IComponent Render(Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise)
		{

			IComponent neighbors;

			if (renderingOn == RenderingLocationOption.Tab)
			{
				if (SortAlphabetically)
				{
					// The lambda reads NeighborTypes and EdgeTypes when it runs, not when Render
					// runs, so later property changes affect later queries.
					neighbors = NeighborsAllAlphabeticallySorted(
						() => Query.StartAt(node.UID)
							.Out(NeighborTypes, EdgeTypes)
							.TakeAll()
							.GetUIDsAsync(),
						NeighborTypes, ShowSearchBox, ShowFacets ? FacetDisplayOptions.NameAndCount : FacetDisplayOptions.None).S();
				}
				else
				{
					neighbors = UI.Neighbors(
						() => Query.StartAt(node.UID)
							.Out(NeighborTypes, EdgeTypes)
							.TakeAll()
							.GetUIDsAsync(),
						NeighborTypes, ShowSearchBox, ShowFacets ? FacetDisplayOptions.NameAndCount : FacetDisplayOptions.None).S();
				}
			}
			else
			{
				neighbors = TextBlock($"Tabs not supported on {renderingOn}").Danger();
			}

			onCustomise?.Invoke(this, neighbors);

			return neighbors;
		}

		public IEnumerable<(Type type, Func<INodeRendererItem> creator)> GetWrapperOptions() => DefaultWrapperOptionsForItems.Get(this);

		/// <summary>
		/// No child content is accepted in any location.
		/// </summary>
		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => false;
	}
}
