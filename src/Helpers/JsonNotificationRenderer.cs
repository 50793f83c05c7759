/*
 * Turns a JsonNotification into a tuple of title, body component, icon class and optional card
 * styling, choosing a renderer by the runtime type of its Content. ToComponent is the public entry
 * that dispatches to one private renderer per content type. Each renderer builds its own UI and
 * wires clicks to API calls, to the caller's markAsRead callback, or to closing the sidebar before
 * routing. IsDismissible and ShouldDeleteOnDismiss let the caller decide how a card may be closed:
 * join-team requests and the two document-limit notices report not dismissible, and only join-team
 * requests report delete-on-dismiss.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using H5;
using H5.Core;
using Mosaik.Components;
using Mosaik.Components.Nodes;
using Mosaik.Core;
using Mosaik.Shared;
using Newtonsoft.Json.Linq;
using TNT;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Helpers
{
	public static class JsonNotificationRenderer
	{
		/// <summary>
		/// Content types not tested here fall through to true, so any other notification type is
		/// dismissible by default.
		/// </summary>
		public static bool IsDismissible(this JsonNotification jsonNotification)
		{
			if (jsonNotification.Content is UserRequestJoinTeam joinRequestNotification)
				return false;

			if (jsonNotification.Content is RunningOutOfDocsNotification runningOutOfDocsNotification)
				return false;

			if (jsonNotification.Content is DocsQuotaReachedNotification docsQuotaReachedNotification)
				return false;

			return true;
		}

		public static bool ShouldDeleteOnDismiss(this JsonNotification jsonNotification)
		{
			if (jsonNotification.Content is UserRequestJoinTeam joinRequestNotification)
				return true;

			return false;
		}

		/// <summary>
		/// The message text is loaded lazily through Defer, so the user and team lookups run only
		/// when the component renders; applyCss is null, leaving the card's default styling.
		/// </summary>
		static (string title, IComponent content, string icon, Action<Card> applyCss) RenderUserRequestJoinTeamComponent(UserRequestJoinTeam joinRequestNotification, Func<Task> markAsRead)
		{
			string title = T.t($"User requested to join team");

			IComponent content = VStack().Children(
				Defer(async () =>
				{
					// Both lookups run concurrently, and Task.WhenAll returns results in argument
					// order, so index 0 is the user node and index 1 the team node.
					var users = await Task.WhenAll(Mosaik.API.Nodes.GetAsync(joinRequestNotification.User), Mosaik.API.Nodes.GetAsync(joinRequestNotification.Team));

					var user = users[0];
					var team = users[1];

					var userLabel = Labels.Get(user, _UserRenderer.LabelFieldStatic);
					var userEmail = user.GetString("Email");
					//If the label is already an email try to not show the email again
					userEmail = string.IsNullOrWhiteSpace(userEmail) || userLabel.Contains("@") || userLabel.Contains(".") ? "" : " (" + userEmail + ")";

					var teamName = team.GetString("Name");

					return UI.TextBlock(T.t($"The user {userLabel} {userEmail} requests to join the team {teamName}."));
				}),
				HStack().WS().AlignEnd().Children(
					UI.Var(PL(Button(""), 16.px()), out var approveBtn).SetIcon(Tesserae.UIcons.Check).Success().Tooltip(T.t("Approve Request")).OnClickSpinWhile(async () =>
					{
						// Any failure is swallowed and only the spinner is undone so the button
						// can be pressed again; with a null markAsRead the group is still updated
						// but no toast appears.
						try
						{
							await Mosaik.API.UserManagement.AddUsersToGroupAsync(joinRequestNotification.Team, joinRequestNotification.User);

							if (markAsRead != null)
							{
								await markAsRead();
								UI.Toast().Success(T.t("Approved user-request to join the team"));
							}
						}
						catch
						{
							approveBtn.UndoSpinner();
						}
					}),
					Button("").SetIcon(Tesserae.UIcons.Cross).Danger().Tooltip(T.t("Deny Request")).OnClick((s, e) =>
					{
						// The deny call runs detached, so the click handler returns at once; there
						// is no spinner, and errors are not caught here.
						Task.Run(async () =>
						{
							await Mosaik.API.UserManagement.DenyRequestAccessForUserFromGroupAsync(joinRequestNotification.Team, joinRequestNotification.User);

							if (markAsRead != null)
							{
								await markAsRead();
								UI.Toast().Information(T.t("Denied user request to join team"));
							}
						}).FireAndForget();
					})
				)
			);

			string icon = "fal fa-user-friends";

			return (title, content, icon, null);
		}

		static (string title, IComponent content, string icon, Action<Card> applyCss) RenderUserCommentedAtComponent(UserCommentedAt userCommentedAt)
		{
			// Only the two obsolete-flag comment types get their own titles; every other
			// CommentType becomes "New Comment".
			string title =
				userCommentedAt.CommentType switch
				{
					CommentType.MarkAsObsolete => T.t("Marked as obsolete"),
					CommentType.RemoveObsolete => T.t("Obsolete flag removed"),
					_ => T.t("New Comment"),
				};

			// The comment body is fetched by its id only when the deferred component is shown,
			// while the target link above renders immediately.
			var comment = Defer(async () =>
			{
				var commentDetails = await Mosaik.API.Comments.GetComment(userCommentedAt.Comment);
				return Mosaik.Components.CommentsRenderer.RenderComment(userCommentedAt.Target, commentDetails).S();
			});

			var content = VStack().WS().Children(
				UI.LinkToNode(userCommentedAt.Target).WS(),
				comment.WS()
			);

			string icon = "fal fa-comment-alt-exclamation";

			return (title, content, icon, null);
		}

		static (string title, IComponent content, string icon, Action<Card> applyCss) RenderDocsQuotaReachedNotificationComponent(DocsQuotaReachedNotification notification, Action closeNotificationSidebar)
		{
			var content = VStack().WS().Children(
				UI.TextBlock(T.t("Add more documents in the subscription settings.")),
				UI.Button(T.t("Manage Subscription")).SetIcon(UIcons.CommentPencil, "var(--tss-primary-background-color)").OnClick((s, e) =>
				{
					closeNotificationSidebar();
					Router.Navigate("#/admin/settings/subscriptions");
				})
			);

			// The fourth element tints the card with a translucent red; the button closes the
			// sidebar before navigating so the settings page is not covered.
			return (
				"Subscription document limits reached",
				content,
				"fal fa-exclamation-circle",
				card => card.BackgroundColor("#ffb8b81f") //Red
			);
		}


		static (string title, IComponent content, string icon, Action<Card> applyCss) RenderRunningOutOfDocNotificationComponent(RunningOutOfDocsNotification notification, Action closeNotificationSidebar)
		{
			var content = VStack().WS().Children(
				UI.TextBlock(T.t("Add more documents in the subscription settings.")),
				UI.Button(T.t("Manage Subscription")).SetIcon(UIcons.CommentPencil, "var(--tss-primary-background-color)").OnClick((s, e) =>
				{
					closeNotificationSidebar();
					Router.Navigate("#/admin/settings/subscriptions");
				})
			);

			// Same layout and button as the quota-reached notice, differing only in the title and
			// an orange tint.
			return (
				"You're close to reach the document limits of your subscription",
				content,
				"fal fa-exclamation-circle",
				card => card.BackgroundColor("#fff2b81f") //Orange
			);
		}

		static (string title, IComponent content, string icon, Action<Card> applyCss) RenderCollectionUpdateNotificationComponent(SpaceUpdate spaceUpdateNotification, Action closeNotificationSidebar)
		{
			var title = $"{spaceUpdateNotification.AddedCount} new documents in a collection!";

			var content = VStack().WS().Children(
				new TinyNodeCard(spaceUpdateNotification.CollectionUID, "_Collection", () =>
				{
					closeNotificationSidebar();
					// Since is formatted with the "s" sortable pattern, a timestamp without time
					// zone, and passed as the added-since query value so the collection view can
					// filter to newer documents.
					Router.Navigate($"#/node/{spaceUpdateNotification.CollectionUID}?{"added-since"}=" + spaceUpdateNotification.Since.ToString("s"));
				})
			);

			// The icon is taken from the collection node renderer so it matches how collections
			// appear elsewhere.
			string icon = NodeRenderer.GetFor("_Collection").Icon;

			return (
				title,
				content,
				icon,
				null
			);
		}

		/// <summary>
		/// Checks run in order and the first matching Content type wins; an unhandled type throws
		/// ArgumentException naming that type, and a null Content throws from GetType instead.
		/// </summary>
		public static (string title, IComponent content, string icon, Action<Card> applyCss) ToComponent(this JsonNotification jsonNotification, Func<Task> markAsRead, Action closeNotificationSidebar)
		{
			if (jsonNotification.Content is UserCommentedAt userCommentedAt)
				return RenderUserCommentedAtComponent(userCommentedAt);

			if (jsonNotification.Content is UserRequestJoinTeam joinRequestNotification)
				return RenderUserRequestJoinTeamComponent(joinRequestNotification, markAsRead);

			if (jsonNotification.Content is RunningOutOfDocsNotification runningOutOfDocNotification)
				return RenderRunningOutOfDocNotificationComponent(runningOutOfDocNotification, closeNotificationSidebar);

			if (jsonNotification.Content is DocsQuotaReachedNotification docsQuotaReachedNotification)
				return RenderDocsQuotaReachedNotificationComponent(docsQuotaReachedNotification, closeNotificationSidebar);

			if (jsonNotification.Content is SpaceUpdate spaceUpdateNotification)
				return RenderCollectionUpdateNotificationComponent(spaceUpdateNotification, closeNotificationSidebar);

			throw new ArgumentException("Renderer for " + jsonNotification.Content.GetType().Name + " notification not defined");
		}
	}
}
