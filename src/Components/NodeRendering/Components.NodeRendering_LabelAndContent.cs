/*
 * Renders a text caption around an optional child renderer item, with properties serialized by
 * MessagePack under keys 0 to 3. Render first builds the caption container based on location.
 * Compact view and header get a horizontal stack holding a text block, tiny and secondary in
 * compact view and primary in the header. Every other location gets a Label, which is inline when
 * IsInline is set. The child is then rendered into that container. A NeighborsLinks child is given
 * a callback that collapses the whole caption when it reports no neighbours.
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
	public sealed class LabelAndContent : INodeRendererItem, IHeaderItem, IFooterItem, ICompactViewItem
	{
		/// <summary>
		/// With no arguments the item has empty text, is not inline, is not right-aligned and has
		/// no content.
		/// </summary>
		public LabelAndContent() : this("", false, false, null) { }

		[SerializationConstructor]
		public LabelAndContent(string text, bool isInline, bool isAlignRight, INodeRendererItem content)
		{
			Text = text;
			IsInline = isInline;
			IsAlignRight = isAlignRight;
			Content = content;
		}


		[Key(0)]
		public string Text { get; set; }

		[Key(1)]
		public bool IsInline { get; set; }

		[Key(2)]
		public bool IsAlignRight { get; set; }

		[Key(3)]
		public INodeRendererItem Content { get; set; }

		[IgnoreMember]
		public string Name => "Label";

		/// <summary>
		/// Clone is deep: the copy gets its own clone of the Content instance.
		/// </summary>
		public INodeRendererItem Clone() => new LabelAndContent(Text, IsInline, IsAlignRight, Content?.Clone());
		IHeaderItem IHeaderItem.Clone() => (IHeaderItem)Clone();
		IFooterItem IFooterItem.Clone() => (IFooterItem)Clone();

		public IComponent Render(Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise)
		{

			Label label = null;
			Stack stack = null;

			if (renderingOn == RenderingLocationOption.CompactView)
			{
				stack = Tesserae.UI.HStack()
					.HS()
					.AlignItemsCenter()
					.AlignCenter()
					.NoWrap()
					.Children(
						Tesserae.UI.TextBlock(Text ?? "")
							.NoWrap()
							.Tiny()
							.Secondary()
							.PR(4)
					);
			}
			else if (renderingOn == RenderingLocationOption.Header)
			{
				stack = Tesserae.UI.HStack()
					.HS()
					.AlignItemsCenter()
					.AlignCenter()
					.NoWrap()
					.Children(
						Tesserae.UI.TextBlock(Text ?? "")
							.NoWrap()
							.Primary()
							.PR(4)
					);
			}
			else
			{
				if (IsInline)
				{
					// IsAlignRight is read only here, so it has an effect only on inline labels
					// outside the compact view and header.
					label = Label(Text ?? "").Inline().AutoWidth(1, IsAlignRight);
				}
				else
				{
					label = Label(Text ?? "");
				}
			}

			// Exactly one of label and stack is non-null here, so renderedItem is whichever
			// container the branch above built.
			IComponent renderedItem = (IComponent)label ?? stack;

			// The conditional binds looser than ??, so the Raw fallback applies only to the
			// non-NeighborsLinks branch: a null Content still gives the container an empty child.
			var content = Content is NeighborsLinks links
				? links.Render(node, renderingOn, onCustomise, () => renderedItem.Collapse(), null)
				: Content?.Render(node, renderingOn, onCustomise)
				?? Tesserae.UI.Raw();

			label?.SetContent(content);
			stack?.Add(content);

			// onCustomise receives the caption container, not the rendered child.
			onCustomise?.Invoke(this, renderedItem);

			return renderedItem;
		}
		public IEnumerable<(Type type, Func<INodeRendererItem> creator)> GetWrapperOptions() => DefaultWrapperOptionsForItems.Get(this);

		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn)
		{
			// In the header only IHeaderLabelItem types may be nested; every other location
			// accepts ILabelItem types.
			return renderingOn == RenderingLocationOption.Header
				? typeof(IHeaderLabelItem).IsAssignableFrom(type)
				: typeof(ILabelItem).IsAssignableFrom(type);
		}
	}
}
