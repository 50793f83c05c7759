/*
 * Renders one field of a node as text, raw HTML, a document, a formatted number or time, or a
 * boolean label. The declared field type chooses the path. StringFormat does double duty: for
 * strings it selects HTML or Document mode, for numbers and times it is a composite format string,
 * and for booleans it holds the true and false labels. Any failure while reading or formatting is
 * logged to the browser console and replaced by an error text, so a bad field yields a message
 * instead of an exception.
 */
using Mosaik.Components;
using MessagePack;
using Mosaik.Schema;
using Tesserae;
using TNT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UID;
using Tesserae.HTML;

namespace Mosaik.Components.NodeRendering
{
	[MessagePackObject]
	public sealed class FieldContent : INodeRendererItem, IHeaderItem, IFooterItem, ICompactViewItem, IHeaderLabelItem, ILabelItem
	{
		[Key(0)] public string FieldName { get; set; }
		[Key(1)] public string StringFormat { get; set; }
		/// <summary>
		/// Chooses the branch in Render; Unknown and any unlisted value fall through to plain
		/// string output.
		/// </summary>
		[Key(2)] public DefinitionType FieldDefinitionType { get; set; }
		[Key(3)] public string Suffix { get; set; }

		public FieldContent() : this(null, null, DefinitionType.Unknown, null) { }

		[SerializationConstructor]
		public FieldContent(string fieldName, string stringFormat, DefinitionType fieldDefinitionType, string suffix)
		{
			FieldName = fieldName;
			StringFormat = stringFormat;
			FieldDefinitionType = fieldDefinitionType;
			Suffix = suffix;
		}

		[IgnoreMember]
		public string Name => "Field";
		public INodeRendererItem Clone()
		{
			return new FieldContent(FieldName, StringFormat, FieldDefinitionType, Suffix);
		}
		/// <summary>
		/// These explicit interface clones reuse Clone and cast the result; the cast holds because
		/// Clone always returns a FieldContent.
		/// </summary>
		IHeaderItem IHeaderItem.Clone() => (IHeaderItem)Clone();
		IFooterItem IFooterItem.Clone() => (IFooterItem)Clone();

		public IComponent Render(Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise)
		{
			IComponent renderedItem = UI.Raw();
			if (string.IsNullOrWhiteSpace(FieldName))
			{
				renderedItem = Helpers.GetErrorTextBlock(renderingOn, "Missing Field");
			}
			else
			{
				try
				{
					switch (FieldDefinitionType)
					{
						case DefinitionType.String:

							if (StringFormat == "HTML")
							{
								// The stored string is inserted as raw HTML markup.
								renderedItem = UI.Raw(UI.Raw(node.GetString(FieldName), true));
							}
							else if (StringFormat == "Document")
							{
								renderedItem = Mosaik.Components.DocumentComponent.ForField(node.UID, FieldName);
							}
							else
							{
								renderedItem = Helpers.GetTextBlock(renderingOn, node.GetString(FieldName));
							}
							break;

						case DefinitionType.Number:
							// Example: StringFormat "{0:F1}", value 2.345 and Suffix "kg" give
							// "2.3 kg"; a null Suffix still leaves a trailing space.
							renderedItem = Helpers.GetTextBlock(renderingOn, GetFieldFormatted(node.GetFloat(FieldName)) + " " + Suffix);
							break;

						case DefinitionType.Time:
							renderedItem = Helpers.GetTextBlock(renderingOn, GetFieldFormatted(node.GetTime(FieldName)));
							break;

						case DefinitionType.Boolean:
							// A format of "Yes / No" splits and trims to "Yes" and "No", and a
							// null format defaults to True/False. A format without a slash has no
							// second entry, so a false value ends in the catch below.
							var formatOptions = (StringFormat ?? "True/False").Split('/').Select(format => format.Trim()).ToArray();
							var boolVal = node.GetBool(FieldName);
							renderedItem = Helpers.GetTextBlock(renderingOn, (boolVal ? formatOptions[0] : formatOptions[1]));
							break;

						default:
							renderedItem = Helpers.GetTextBlock(renderingOn, node.GetString(FieldName));
							break;
					}
				}
				catch (Exception ex)
				{
					H5.Core.dom.console.log(ex);
					renderedItem = Helpers.GetErrorTextBlock(renderingOn, "Error rendering field " + FieldName);
				}
			}

			onCustomise?.Invoke(this, renderedItem);
			return renderedItem;
		}
		/// <summary>
		/// The value appears only if StringFormat contains a {0} placeholder; a null format shows
		/// the value's default text.
		/// </summary>
		private string GetFieldFormatted(object field) => string.Format(StringFormat ?? "{0}", field);

		public IEnumerable<(Type, Func<INodeRendererItem>)> GetWrapperOptions()
		{
			foreach (var item in DefaultWrapperOptionsForItems.Get(this))
			{
				yield return item;
			}
			// Besides the default wrappers, a field can be wrapped in LabelAndContent with itself
			// as the content.
			yield return (typeof(LabelAndContent), ()=> new LabelAndContent() { Content = this });
		}
		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => false;

		public enum DefinitionType
		{
			Unknown = 0,
			String = 1,
			Number = 2,
			Time = 3,
			Boolean = 4
		}
	}
}
