/*
 * Renders a compact button that opens, in a new tab, the string stored in the node field named by
 * FieldName. In compact view the button is tiny and shows Title only as a tooltip; elsewhere Title
 * is the button text. An empty or whitespace FieldName yields an error text block instead of a
 * button.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Tesserae;
using Mosaik.Schema;
using Mosaik.API;
using static Mosaik.UI;
using MessagePack;

namespace Mosaik.Components.NodeRendering
{
	[MessagePackObject(false)]
	public sealed class LinkContent : IFooterCommandBarItem, INodeRendererItem, ICompactViewItem, ILabelItem
	{
		public LinkContent() : this(null, "Open in new tab") { }

		[SerializationConstructor]
		public LinkContent(string fieldName, string title)
		{
			FieldName = fieldName;
			Title = title;
		}

		[Key(0)]
		public string FieldName { get; set; }

		[Key(1)]
		public string Title { get; set; }

		[IgnoreMember]
		public string Name => "Link";

		public INodeRendererItem Clone() => new LinkContent(FieldName, Title);
		IFooterCommandBarItem IFooterCommandBarItem.Clone() => (IFooterCommandBarItem)Clone();

		public IComponent Render(Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise)
		{

			if (string.IsNullOrWhiteSpace(FieldName))
			{
				return Helpers.GetErrorTextBlock(renderingOn, "Missing Source Field");
			}

			var button = Tesserae.UI.Button("").Compact().SetIcon(UIcons.OpenInNew);

			if (renderingOn == RenderingLocationOption.CompactView)
			{
				button.Tiny().Tooltip(Title);
			}
			else
			{
				button.SetText(Title);
			}

			// The target is read from the node at each render, so it follows the node's current
			// field value rather than anything stored in this item.
			var value = node.GetString(FieldName);
			var link = Link(value, button).OpenInNewTab();

			onCustomise?.Invoke(this, link);

			return link;
		}

		public IEnumerable<(Type type, Func<INodeRendererItem> creator)> GetWrapperOptions()
		{
			foreach (var option in DefaultWrapperOptionsForItems.Get(this))
				yield return option;

			// Besides the default options, the item can be wrapped in a LabelAndContent that holds
			// this very instance, not a clone, as its content.
			yield return (typeof(LabelAndContent), () => new LabelAndContent() { Content = this });
		}

		/// <summary>
		/// A leaf item: no child content is accepted in any location.
		/// </summary>
		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => false;
	}
}
