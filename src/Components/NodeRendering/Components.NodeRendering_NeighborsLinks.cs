/*
 * Renders links to a node's neighbours, filtered by the NeighborType and EdgeType strings, by
 * delegating to UI.NeighborsLinks. The interface Render passes null for onNone and leaves onAny at
 * its default. LabelAndContent calls the longer overload directly so it can collapse its own
 * caption when no neighbours are found.
 */
using System;
using System.Collections.Generic;
using Tesserae;
using Mosaik.Schema;
using Mosaik.API;
using UID;
using Mosaik.Helpers;
using static Mosaik.UI;
using static Mosaik.FrontEnd.Components.AsLabels;
using MessagePack;

namespace Mosaik.Components.NodeRendering
{
	[MessagePackObject(false)]
	public sealed class NeighborsLinks : INodeRendererItem, IFooterItem, ICompactViewItem, ILabelItem
	{
		public NeighborsLinks() : this(null, null) { }

		[SerializationConstructor]
		public NeighborsLinks(string neighborType, string edgeType)
		{
			NeighborType = neighborType;
			EdgeType = edgeType;
		}

		[Key(0)]
		public string NeighborType { get; set; }

		[Key(1)]
		public string EdgeType { get; set; }

		[IgnoreMember]
		public string Name => "Neighbors as Links";

		public INodeRendererItem Clone() => new NeighborsLinks(NeighborType, EdgeType);
		IFooterItem IFooterItem.Clone() => (IFooterItem)Clone();

		public IComponent Render(Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise)
			=> Render(node, renderingOn, onCustomise, null);

		public IComponent Render(Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise, Action onNone, Action onAny = null)
		{

			IComponent renderedItem = null;
			UID128 nodeUID = node.UID;
			string neighborTypes = NeighborType;
			string edgeTypes = EdgeType;
			// The lambda captures renderedItem by reference, so it collapses the component
			// assigned below. If it runs before that assignment, only onNone is invoked because
			// renderedItem is still null.
			Action setCollapsed = () => { renderedItem?.Collapse(); onNone?.Invoke(); };
			// Compact view uses tiny option text; every other location uses small.
			TextSize optionTextSize = renderingOn == RenderingLocationOption.CompactView ? TextSize.Tiny : TextSize.Small;
			// In compact view an empty component is passed as the no-links placeholder; other
			// locations pass null.
			IComponent noLinksTextBlock = renderingOn == RenderingLocationOption.CompactView ? Tesserae.UI.Empty() : null;

			renderedItem = UI.NeighborsLinks(nodeUID, neighborTypes, edgeTypes, setCollapsed, onAny, null, optionTextSize, null, null, noLinksTextBlock);

			onCustomise?.Invoke(this, renderedItem);

			return renderedItem;
		}

		public IEnumerable<(Type type, Func<INodeRendererItem> creator)> GetWrapperOptions()
		{
			foreach (var option in DefaultWrapperOptionsForItems.Get(this))
				yield return option;

			// As with LinkContent, the wrapper holds this instance itself as its content.
			yield return (typeof(LabelAndContent), () => new LabelAndContent() { Content = this });
		}

		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => false;
	}
}
