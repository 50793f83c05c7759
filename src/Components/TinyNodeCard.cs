/*
 * Renders a node as a compact card holding a one-line button with the node's label and its style's
 * icon and colour, linked to the node's route unless linking is turned off. The second constructor
 * fetches the node when rendered and builds the card through the first.
 */
using H5;
using H5.Core;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using Tesserae;
using static H5.Core.dom;

namespace Mosaik.Components
{
	using UI = Tesserae.UI;

	public class TinyNodeCard : IComponent
	{
		private IComponent _mainComponent;

		/// <summary>The API's nodes, as the card names them (Nodes alone is the Mosaik.Components.Nodes namespace here).</summary>
		private static class Nodes { public static System.Threading.Tasks.Task<Node> GetAsync(UID.UID128 uid) => API.Nodes.GetAsync(uid); }

		public TinyNodeCard(Node node, INodeStyle nodeStyle, Action? onClick = null, string? href = null, bool doNotWrapInLink = false)
		{
			// Line breaks become spaces so the label stays on one ellipsised line; a missing label
			// becomes an empty title.
			var title = (Labels.Get(node, nodeStyle.LabelField) ?? "").Replace("\n", " ").Replace("\r", " ");
			var color = nodeStyle.Color;
			var icon = Helpers.JS.FontAwesome.AppendStyle(nodeStyle.Icon);

			// A custom style overrides the colour and icon for each individual node.
			if (nodeStyle is INodeCustomStyle customStyle)
			{
				color = customStyle.GetColor(node);
				icon = Helpers.JS.FontAwesome.AppendStyle(customStyle.GetIcon(node));
			}

			var button = UI.Button(title)
				.WS()
				.Ellipsis()
				.TextLeft()
				.SetIcon(icon, color)
				.NoPadding()
				.NoMargin()
				.PL(2)
				.PR(2)
				.Foreground("var(--tss-primary-background-color)");

			var link = DefaultRoutes.Node(node.UID);
			if (doNotWrapInLink)
			{
				_mainComponent = button.WS();
			}
			else
			{
				// An explicit href takes precedence over the default node route. When onClick is
				// given, the link opens in a new tab and also runs the callback.
				var x = UI.Link(href ?? link, button);
				if (onClick is not null)
				{
					x.OpenInNewTab().OnClick(() => onClick());
				}
				_mainComponent = x.WS();
			}

			// Both branches end up wrapped in the compact card.
			_mainComponent = UI.Card(_mainComponent).Compact();
		}

		public TinyNodeCard(UID.UID128 nodeUID, string nodeType, Action? onClick = null, string? href = null, bool doNotWrapInLink = false)
		{
			// The style lookup and node fetch run inside Defer, and the loaded node is rendered by
			// the other constructor.
			_mainComponent = UI.Defer(async () =>
			{
				var nodeStyle = NodeRenderer.GetStyle(nodeType);
				var node = await Nodes.GetAsync(nodeUID);

				return new TinyNodeCard(node, nodeStyle, onClick, href, doNotWrapInLink);
			});
		}

		public HTMLElement Render()
		{
			return _mainComponent.Render();
		}
	}
}
