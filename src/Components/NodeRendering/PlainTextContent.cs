/*
 * Renders a fixed piece of text for a node, either as a styled text block or as a labelled
 * horizontal separator. The location being drawn decides which. Text and IsSeparator are the only
 * keyed members serialized with MessagePack. The constructors decide which of the two modes an
 * instance starts in.
 */
using Mosaik.Components;
using Mosaik.Schema;
using MessagePack;
using System;
using System.Collections.Generic;
using Tesserae;
using Newtonsoft.Json;
using H5;

namespace Mosaik.Components.NodeRendering
{
	/// <summary>
	/// Plain Text
	/// </summary>
	[MessagePackObject()]
	public sealed class PlainTextContent : INodeRendererItem, IHeaderItem, ICompactViewItem, IHeaderLabelItem, ILabelItem
	{
		/// <summary>
		/// Plain text
		/// </summary>
		[Key(0)]
		public string Text { get; set; }

		/// <summary>
		/// Separator
		/// </summary>
		[Key(1)]
		public bool IsSeparator { get; set; }

		/// <summary>
		/// This fixed display name is excluded from serialization, so only Text and IsSeparator are
		/// stored.
		/// </summary>
		[IgnoreMember]
		public string Name => "Text";

		/// <summary>
		/// The parameterless constructor makes an empty separator, not empty text. A call such as
		/// new PlainTextContent("x", true) also picks the (string, bool) overload because bool
		/// matches exactly, so a literal true there means separator, not useParser.
		/// </summary>
		public PlainTextContent(): this("", true)
		{
		}

		[SerializationConstructor]
		public PlainTextContent(string text, bool isSeparator)
		{
			this.Text = text;
			this.IsSeparator = isSeparator;
		}

		/// <summary>Plain text, not a separator. useParser is accepted, but the text is always shown as written, never parsed.</summary>
		public PlainTextContent(string text, bool? useParser = null) : this(text, false)
		{
		}

		public INodeRendererItem Clone() => new PlainTextContent(this.Text, this.IsSeparator);

		IHeaderItem IHeaderItem.Clone() => (IHeaderItem)Clone();

		public IComponent Render(Mosaik.Schema.Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise)
		{
			IComponent retVal = null;

			if (!IsSeparator)
			{
				var tb = Tesserae.UI.TextBlock(Text);
				// Styling depends on location: tiny secondary text on cards, primary semibold in
				// card headers, and spaces allowed to wrap everywhere else.
				if (renderingOn == RenderingLocationOption.Card)
				{
					tb.Tiny().Secondary();
				}
				else
				if (renderingOn == RenderingLocationOption.CardHeader)
				{
					tb.Primary().SemiBold();
				}
				else
					tb.BreakSpaces();
				retVal = tb;
			}
			else
			if (renderingOn == RenderingLocationOption.Tab || renderingOn == RenderingLocationOption.BelowCardHeader)
			{
				// Separators are drawn only on tabs and below the card header, as a left-aligned
				// rule labelled with Text. Other locations get red error text instead.
				retVal = Tesserae.UI.HorizontalSeparator(Tesserae.UI.TextBlock(Text).SemiBold().Secondary()).Left();
			} else
			{
				retVal = Tesserae.UI.TextBlock($"Separators not supported on {renderingOn}").Danger();
			}
			// The callback receives the finished, already styled component.
			onCustomise?.Invoke(this, retVal);
			return retVal;
		}

		public IEnumerable<(Type, Func<INodeRendererItem>)> GetWrapperOptions()
		{
			foreach ((Type type, Func<INodeRendererItem> func) in DefaultWrapperOptionsForItems.Get(this))
				yield return (type, func);

			// The label wrapper holds this same instance, not a clone.
			yield return (typeof(LabelAndContent), () => new LabelAndContent()
			{
				Content = this
			});
		}

		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => false;
	}
}
