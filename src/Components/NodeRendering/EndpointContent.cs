/*
 * Describes a tab whose content is fetched from a named endpoint when it renders, then shown
 * according to a chosen return type. The item is serialized with MessagePack, so its keyed
 * properties define the stored layout. Render calls the endpoint with the node's UID as a string
 * inside a deferred component. It turns the reply into text, an HTML frame, a neighbor list, a
 * graph view or a URL frame. Failures are shown in place as text rather than thrown to the caller.
 */
using Mosaik.Components;
using static Mosaik.Components.GraphExplorerView;
using MessagePack;
using Mosaik.Schema;
using Tesserae;
using TNT;
using System;
using System.Collections.Generic;
using System.Linq;
using UID;
using Tesserae.HTML;
using H5;
using Newtonsoft.Json;
using Mosaik.API.Queries;

namespace Mosaik.Components.NodeRendering
{
	[MessagePackObject]
	public sealed class EndpointContent : INodeRendererItem
	{
		/// <summary>
		/// Key indices fix each property's slot in the stored MessagePack data, so renumbering them
		/// would misread items saved earlier.
		/// </summary>
		[Key(0)] public string Endpoint { get; set; }
		[Key(1)] public EndpointReturnType Type { get; set; }
		/// <summary>
		/// Optional JSON for GraphExplorerViewArguments, read only for GraphView; it is not a
		/// constructor argument, so Clone copies it separately.
		/// </summary>
		[Key(2)] public string EndpointTypeViewArguments { get; set; }

		public EndpointContent() : this("", EndpointReturnType.Unknown) { }

		[SerializationConstructor]
		public EndpointContent(string endpoint, EndpointReturnType type)
		{
			Endpoint = endpoint;
			Type = type;
		}

		[IgnoreMember]
		public string Name => "Content from Endpoint";
		public INodeRendererItem Clone()
		{
			return new EndpointContent(Endpoint, Type) { EndpointTypeViewArguments = EndpointTypeViewArguments };
		}

		public IComponent Render(Node node, RenderingLocationOption renderingOn, Action<INodeRendererItem, IComponent> onCustomise)
		{
			IComponent renderedItem = null;

			// Only the tab location is supported; anywhere else the item renders a red message and
			// never calls the endpoint.
			if (renderingOn != RenderingLocationOption.In_Tab)
			{
				renderedItem = UI.TextBlock($"Tabs not supported on {renderingOn}").Danger();
				onCustomise?.Invoke(this, renderedItem);
				return renderedItem;
			}

			// The endpoint call runs inside the deferred callback, so the onCustomise call below
			// receives the deferred wrapper, not the final content.
			renderedItem = UI.Defer(
				async () =>
				{
					if (string.IsNullOrWhiteSpace(Endpoint))
						return UI.TextBlock(TNT.T.t("Missing endpoint"));
					try
					{
						switch (Type)
						{
							case EndpointReturnType.Text:
							// Unknown, which the parameterless constructor sets, is treated as
							// plain text.
							case EndpointReturnType.Unknown:
								string result = await Endpoints.CallAsync<string>(Endpoint, node.UID.ToString());
								string textString = result;
								return UI.TextBlock(textString);
							case EndpointReturnType.HTML:
							case EndpointReturnType.HTMLAllowScripts:
								string result2 = await Endpoints.CallAsync<string>(Endpoint, node.UID.ToString());
								string htmlString = result2;
								// Scripts may run in the frame only when Type is HTMLAllowScripts.
								return Mosaik.UI.IFrameFromHTML(htmlString, null, Type == EndpointReturnType.HTMLAllowScripts);
							case EndpointReturnType.UIDs:
								UID128[] responseUIDs = await Endpoints.CallAsync<UID128[]>(Endpoint, node.UID.ToString());
								return Mosaik.UI.Neighbors(
										() => API.Query.StartAt(responseUIDs).TakeAll().GetUIDsAsync());
							case EndpointReturnType.GraphView:
								var responseUIDS = await Endpoints.CallAsync<UID128[]>(Endpoint, node.UID.ToString());
								// With no stored arguments, the graph opens with interaction
								// turned off.
								var args = EndpointTypeViewArguments == null ? new GraphExplorerViewArguments() {EnableInteraction = false } : JsonConvert.DeserializeObject<GraphExplorerViewArguments>(EndpointTypeViewArguments);
								renderedItem = GraphExplorerView.ComponentFor(args, responseUIDS);
								// For GraphView, onCustomise therefore fires twice: once below for
								// the deferred wrapper and once here for the inner graph view.
								onCustomise?.Invoke(this, renderedItem);
								return renderedItem;
							case EndpointReturnType.IFrame:
								string result4 = await Endpoints.CallAsync<string>(Endpoint, node.UID.ToString());
								string iFrameUrl = result4;
								return Mosaik.UI.IFrameFromURL(iFrameUrl);
							default:
								return UI.TextBlock($"Invalid type: {Type}");
						}
					}
					catch (Exception ex)
					{
						// The full exception text, including the stack trace, is shown in small
						// red wrapped type.
						return UI.TextBlock(ex.ToString()).Tiny().Danger().Wrap();
					}
				});

			onCustomise?.Invoke(this, renderedItem);
			return renderedItem;
		}

		public IEnumerable<(Type, Func<INodeRendererItem>)> GetWrapperOptions() => DefaultWrapperOptionsForItems.Get(this);
		public bool CanContainChildContent(Type type, RenderingLocationOption renderingOn) => false;

		public enum EndpointReturnType
		{
			/// <summary>
			/// MessagePack stores these numeric values, so existing numbers must stay as they are.
			/// </summary>
			Unknown = 0,
			Text = 1,
			HTML = 2,
			UIDs = 3,
			GraphView = 4,
			IFrame = 5,
			HTMLAllowScripts = 6
		}
	}
}
