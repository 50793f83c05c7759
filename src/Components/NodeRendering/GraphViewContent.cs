/*
 * Shows a graph explorer that starts from the rendered node. Its stored settings are the
 * interaction flag, the neighbor and edge type lists and a node limit, all MessagePack-keyed. Both
 * Render overloads build the view straight from these settings without fetching any data first.
 */
using Mosaik.Components;
using static Mosaik.Components.GraphExplorerView;
using MessagePack;
using Mosaik.Schema;
using Tesserae;
using TNT;
using System;
using System.Collections.Generic;
using UID;
using Tesserae.HTML;
using Newtonsoft.Json;
using H5;

namespace Mosaik.Components.NodeRendering
{
	[MessagePackObject]
	public sealed class GraphViewContent : INodeRendererItem
	{
		public const int MAX_NODES_SHOWN = 1000;
		public const int DEFAULT_MAX_NODES_SHOWN = 50;

		[Key(0)] public bool EnableInteraction { get; set; }
		[Key(1)] public string[] NeighborTypes { get; set; }
		[Key(2)] public string[] EdgeTypes { get; set; }
		[Key(3)] public int LimitShownNodes { get; set; }

		/// <summary>
		/// A new item allows interaction, leaves both type lists null and shows up to 50 nodes.
		/// </summary>
		public GraphViewContent() : this(true, null, null, DEFAULT_MAX_NODES_SHOWN) { }

		[SerializationConstructor]
		public GraphViewContent(bool enableInteraction, string[] neighborTypes, string[] edgeTypes, int limitShownNodes)
		{
			EnableInteraction = enableInteraction;
			NeighborTypes = neighborTypes;
			EdgeTypes = edgeTypes;
			LimitShownNodes = limitShownNodes;
		}


		[IgnoreMember]
		public string Name => "Graph View";
		public INodeRendererItem Clone()
		{
			// The type arrays are passed by reference, so the clone and the original share the
			// same array instances.
			return new GraphViewContent(EnableInteraction, NeighborTypes, EdgeTypes, LimitShownNodes);
		}

		public IComponent Render(Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise)
		{
			return Render(node, renderingOn, onCustomise, null);
		}
		public IComponent Render(Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise, Action onNone)
		{
			IComponent renderedItem = null;

			// The node's own UID is the only starting point handed to the view.
			renderedItem = GraphExplorerView.ComponentFor(EnableInteraction, NeighborTypes, EdgeTypes, LimitShownNodes,new[] { node.UID });

			onCustomise?.Invoke(this, renderedItem);

			return renderedItem;
		}

		public IEnumerable<(Type, Func<INodeRendererItem>)> GetWrapperOptions() => DefaultWrapperOptionsForItems.Get(this);
		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => false;
	}
}
