/*
 * Opens a node by its UID. If the node cannot be found or access is denied, it shows the matching
 * page instead. AI chat messages and channels are redirected to the chat view. Any other node is
 * rendered with the view registered for its type, and its title is built from the node's label.
 * Once the node has loaded, a `finally` block records the view whenever the node's type is
 * configured for view saving or auditing.
 */
using Mosaik.API;
using Mosaik.Components;
using static Mosaik.Helpers.REQ;
using Mosaik.Schema;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.Views
{
	public static class NodeResolver
	{
		public static async Task ResolveAsync(
			UID.UID128 uid,
			Parameters state
		)
		{
			Node node;

			try
			{
				node = await Nodes.GetAsync(uid);
			}
			catch (NotFoundException)
			{
				// These returns happen before the `try` whose `finally` marks nodes as viewed, so
				// missing or forbidden nodes are never recorded.
				NotFound.View();
				return;
			}
			catch (ForbiddenAccessException)
			{
				Forbidden.View();
				return;
			}

			var nodeType = node.Type;

			try
			{
				//Special Casing Navigation //
				if (await TryHandleSpecialCases(node)) return;
				//-------------------------//

				var nodeView = NodeRenderer.GetFor(nodeType);

				var view = await nodeView.ViewAsync(node, state);

				// A null view leaves the current page unchanged, but the node is still recorded as
				// viewed.
				if (view != null)
				{
					if (view is NodeCard nodeCard)
					{
						nodeCard.PromoteToHubStack(node);
					}

					view.Class("node-view");

					App.ShowDefault(view, GetDefaultDocumentTitleForNode(node, nodeView));
				}
			}
			finally
			{
				// This also runs after a special-case redirect, or if rendering throws.
				var shouldMarkAsViewed = App.SaveViewsOf.Contains(nodeType);
				var shouldLogAuditViewed = App.AuditedNodeTypes.Contains(nodeType);

				if (shouldMarkAsViewed || shouldLogAuditViewed)
				{
					Nodes.MarkNodeAsViewed(uid, shouldMarkAsViewed, shouldLogAuditViewed);
				}
			}
		}

		private static async Task<bool> TryHandleSpecialCases(Node node)
		{
			if (node.Type == "_Message" && ChatAIView.IsAISource(node.GetString("Source")))
			{
				// Follows `_MessageChannel` and `_OwnedBy` edges from the message and opens the
				// first channel found, with that message targeted.
				var chatChannel = await Mosaik.API.Query.StartAt(node.UID).Out("_MessageChannel", "_OwnedBy").GetUIDsAsync();
				Router.Navigate(DefaultRoutes.ChatAI.OpenChat(chatChannel.UIDs[0], scrollIntoView: false, messageUID: node.UID));
				return true;
			}
			else if (node.Type == "_MessageChannel" && ChatAIView.IsAISource(node.GetString("Source")))
			{
				Router.Navigate(DefaultRoutes.ChatAI.OpenChat(node.UID, scrollIntoView: false));
				return true;
			}

			return false;
		}

		internal static string GetDefaultDocumentTitleForNode(Node node, INodeRenderer nodeView)
		{
			var label = Helpers.Labels.Get(node, nodeView.LabelField);
			// The result has the form "label - display name - app name".
			return $"{label} - {nodeView.DisplayName} - {App.Name}";
		}
	}
}
