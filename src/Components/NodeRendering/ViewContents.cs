/*
 * Defines node view items for similar-node search, an embedded neighbor, a two-pane split and a
 * set of tabs. Each Render builds a Tesserae component for a node and a rendering location, then
 * passes the result to onCustomise just before returning it. The search, neighbor and tabs items
 * return red error text outside tabs. The split and tabs containers render their children by
 * calling each child's Render with the same node, location and callback. Container Clone methods
 * also clone their children, so an edited copy does not share nested items with the original.
 */
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Helpers;
using Mosaik.Schema;
using MessagePack;
using System;
using System.Collections.Generic;
using System.Linq;
using Tesserae;
using UID;
using Newtonsoft.Json;
using H5;

namespace Mosaik.Components.NodeRendering
{
	[MessagePackObject()]
	public sealed class SimilarSearchContent : INodeRendererItem
	{
		[IgnoreMember]
		public string Name => "Similar Search";

		[SerializationConstructor]
		public SimilarSearchContent()
		{
		}

		/// <summary>
		/// SimilarSearchContent has no keyed state, so the clone can be the same instance.
		/// </summary>
		public INodeRendererItem Clone() => this;

		public Tesserae.IComponent Render(Mosaik.Schema.Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, Tesserae.IComponent> onCustomise)
		{
			IComponent retVal = null;
			// The search is limited to the node's own type, leaves the node itself out by UID, and
			// ranks results by similarity to it.
			if (renderingOn == RenderingLocationOption.Tab)
				retVal = UI.SimilarSearchArea(node.Type, true).WithFacets().OnSearch(sr =>
					sr.SetBeforeTypesFacet(node.Type).WithExcludeUIDs(new[] { node.UID })
						.WithSimilarityRanking(new SimilarityRanking().WithSimilarTo(node.UID))).S();
			else
			{
				retVal = Tesserae.UI.TextBlock($"Tabs not supported on {renderingOn}").Danger();
			}
			onCustomise?.Invoke(this, retVal);
			return retVal;
		}

		public IEnumerable<(Type, Func<INodeRendererItem>)> GetWrapperOptions() => DefaultWrapperOptionsForItems.Get(this);
		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => false;
	}

	[MessagePackObject()]
	public sealed class SingleNeighborContent : INodeRendererItem, ILabelItem
	{
		[Key(0)]
		public string NeighborType { get; set; }

		[Key(1)]
		public string EdgeType { get; set; }

		[Key(2)]
		public bool KeepHeader { get; set; }

		[Key(3)]
		public bool KeepFooter { get; set; }

		[IgnoreMember]
		public string Name => "Embedded Neighbor";

		public SingleNeighborContent(): this(null, null, false, false)
		{
		}

		[SerializationConstructor]
		public SingleNeighborContent(string neighborType, string edgeType, bool keepHeader, bool keepFooter)
		{
			this.NeighborType = neighborType;
			this.EdgeType = edgeType;
			this.KeepHeader = keepHeader;
			this.KeepFooter = keepFooter;
		}

		public INodeRendererItem Clone() => new SingleNeighborContent(NeighborType, EdgeType, KeepHeader, KeepFooter);

		public Tesserae.IComponent Render(Mosaik.Schema.Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, Tesserae.IComponent> onCustomise)
		{
			IComponent retVal = null;
			if (renderingOn == RenderingLocationOption.Tab)
			{
				// The neighbor is queried when the deferred component runs. Only the first
				// outgoing neighbor of NeighborType over EdgeType is used.
				retVal = Tesserae.UI.Defer(async () =>
				{
					// File entries are shown from their UID alone with the file view, without
					// loading the neighbor node.
					if (NeighborType == "_FileEntry")
					{
						var uid = (await Query.StartAt(node.UID).Out(NeighborType, EdgeType).Take(1).GetUIDsAsync()).UIDs.FirstOrDefault();
						if (!UID128.IsNull(uid))
							return UI.FileView(uid).S();
					}
					else
					{
						var result = await Query.StartAt(node.UID).Out(NeighborType, EdgeType).Take(1).GetAsync();
						var resultNode = result.Nodes.FirstOrDefault();
						if (resultNode != null)
						{
							// Any other neighbor is drawn by the renderer for its own type and
							// tagged with the node-view class.
							var renderer = NodeRenderer.GetFor(resultNode.Type);
							IComponent render = await renderer.ViewAsync(resultNode);
							Tesserae.UI.Class(render, "node-view");
							if (render is NodeCard nodeCard)
							{
								// Need to remove the header, since we already know the name from the neighbor, since we are embedded.
								if (!KeepHeader)
									nodeCard.RemoveHeader();
								// The side panes get extra padding ... remove that.
								nodeCard.GrowBody();
							}
							return render.S();
						}
					}
					// Reached when no neighbor node is found, or when the first file UID is null.
					return UI.CenteredCardWithBackground(Tesserae.UI.TextBlock("Nothing to show here"));
				}).S();
			}
			else
			{
				retVal = Tesserae.UI.TextBlock($"Tabs not supported on {renderingOn}").Danger();
			}
			onCustomise?.Invoke(this, retVal);
			return retVal;
		}

		public IEnumerable<(Type, Func<INodeRendererItem>)> GetWrapperOptions()
		{
			foreach ((Type type, Func<INodeRendererItem> func) in DefaultWrapperOptionsForItems.Get(this))
				yield return (type, func);

			yield return (typeof(LabelAndContent), () => new LabelAndContent()
			{
				Content = this
			});
		}

		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => false;
	}

	[MessagePackObject()]
	public sealed class SplitViewContent : INodeRendererItem
	{
		/// <summary>
		/// First part of the split view
		/// </summary>
		[Key(0)]
		public INodeRendererItem Left { get; set; }

		/// <summary>
		/// Second part of the split view
		/// </summary>
		[Key(1)]
		public INodeRendererItem Right { get; set; }

		[IgnoreMember]
		public string Name => "Split View";

		public SplitViewContent(): this(null, null)
		{
		}

		[SerializationConstructor]
		public SplitViewContent(INodeRendererItem left, INodeRendererItem right)
		{
			this.Left = left;
			this.Right = right;
		}

		/// <summary>
		/// Null sides stay null in the copy.
		/// </summary>
		public INodeRendererItem Clone() => new SplitViewContent(Left?.Clone(), Right?.Clone());

		public IComponent Render(Mosaik.Schema.Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise)
		{
			// A null side becomes an empty raw component. The panes split evenly and cannot be
			// resized. Both children render while the split is being built, so their onCustomise
			// calls run before this item's own call.
			IComponent retVal = Tesserae.UI.SplitView().S().SplitInMiddle().NotResizable()
				.Left(Left?.Render(node, renderingOn, onCustomise) ?? Tesserae.UI.Raw(), ""
				).Right(Right?.Render(node, renderingOn, onCustomise) ?? Tesserae.UI.Raw(), "").S();
			onCustomise?.Invoke(this, retVal);
			return retVal;
		}

		public IEnumerable<(Type, Func<INodeRendererItem>)> GetWrapperOptions() => DefaultWrapperOptionsForItems.Get(this);
		/// <summary>
		/// Split views accept child items of any type in any location.
		/// </summary>
		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => true;
	}

	[MessagePackObject()]
	public sealed class TabContent
	{
		[Key(0)]
		public string Title { get; set; }
		[Key(1)]
		public string Icon { get; set; }
		[Key(2)]
		public INodeRendererItem Content { get; set; }

		public TabContent(): this("New Tab", "", null)
		{}

		[SerializationConstructor]
		public TabContent(string title, string icon, INodeRendererItem content)
		{
			this.Title = title;
			this.Icon = icon;
			this.Content = content;
		}

		/// <summary>
		/// The content is cloned, so editing the copy leaves the original tab's content untouched.
		/// </summary>
		public TabContent Clone() => new TabContent(Title, Icon, Content?.Clone());

		/// <summary>A single tab stands for the tabs that hold only it.</summary>
		public static implicit operator TabContent[](TabContent tab) => new[] { tab };
	}

	[MessagePackObject()]
	public sealed class TabsContent : INodeRendererItem
	{
		/// <summary>
		/// Tabs
		/// </summary>
		[Key(0)]
		public TabContent[] Tabs { get; set; }

		[IgnoreMember]
		public string Name => "Tabs";

		public TabsContent(): this(null)
		{
		}

		[SerializationConstructor]
		public TabsContent(TabContent[] tabs) => this.Tabs = tabs;

		/// <summary>
		/// A null Tabs array clones to an empty array, not to null.
		/// </summary>
		public INodeRendererItem Clone() => new TabsContent(Tabs?.Select(tab => tab.Clone())?.ToArray() ?? System.Array.Empty<TabContent>());

		public IComponent Render(Mosaik.Schema.Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise)
		{
			IComponent retVal = null;

			if (renderingOn == RenderingLocationOption.Tab)
			{
				var pivot = Tesserae.UI.Pivot();
				// ndx counts from 1, so three tabs get the ids tab-1, tab-2 and tab-3, and an
				// untitled second tab shows as "Tab 2".
				var ndx = 0;
				if (Tabs != null)
				{
					// Each foreach iteration has its own tab variable, so every content factory
					// renders its own tab. Content is handed to the pivot as a factory rather than
					// rendered here, and a tab without content shows an empty raw component.
					foreach (var tab in Tabs)
					{
						ndx++;
						pivot.Pivot($"tab-{ndx}", UI.PivotTitle(tab.Title ?? $"Tab {ndx}", Mosaik.Helpers.JS.FontAwesome.AppendStyle(tab.Icon)),
							() => tab.Content?.Render(node, renderingOn, onCustomise) ?? Tesserae.UI.Raw(), true);
					}
				}
				retVal = pivot.S();
			} else
			{
				retVal = Tesserae.UI.TextBlock($"Tabs not supported on {renderingOn}").Danger();
			}

			onCustomise?.Invoke(this, retVal);

			return retVal;
		}

		public IEnumerable<(Type, Func<INodeRendererItem>)> GetWrapperOptions() => DefaultWrapperOptionsForItems.Get(this);

		/// <summary>
		/// Tab sets accept child items of any type in any location.
		/// </summary>
		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => true;
	}
}
