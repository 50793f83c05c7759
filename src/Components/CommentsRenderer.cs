/*
 * Builds the comments UI for a node: a feed that loads every comment for a node UID, renders each
 * as a card, and adds an area for posting new comments and, when interface settings enable it, for
 * marking the node obsolete or not obsolete. OpenPanelFor and For both defer to LoadCommentsAsync,
 * which fetches the feed, renders items through RenderComment and appends the area built by
 * RenderNewCommentArea. A new comment is created on the server, rendered locally from the returned
 * UID and handed back through a recordNewComment callback that appends it to the list. Obsolete
 * decisions are stored as JSON comment text, which RenderComment recognizes and shows differently.
 * The onCommentsChanged callback runs after each create or delete.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using H5;
using Mosaik.API;
using Mosaik.Components.Nodes;
using Mosaik.Schema;
using Mosaik.Shared;
using Tesserae;
using TNT;
using UID;
using static H5.Core.dom;
using static Tesserae.UI;

namespace Mosaik.Components
{
	public static class CommentsRenderer
	{
		/// <summary>
		/// Retrieves the node and opens the comments panel with details
		/// </summary>
		public static async Task OpenPanelFor(UID128 uid, Action onCommentsChanged)
		{
			// Fetches the node by UID first, because the panel header needs the node's type and
			// compact card.
			var node = await Mosaik.API.Nodes.GetAsync(uid);
			OpenPanelFor(node, onCommentsChanged);
		}

		/// <summary>
		/// Opens the comments panel with details about the given node
		/// </summary>
		/// <param name="node"></param>
		/// <param name="onCommentsChanged">Callback when ever a comment is added or deleted</param>
		public static void OpenPanelFor(Node node, Action onCommentsChanged)
		{
			// The header reuses the title from the compact card that the node type's renderer
			// builds, placed after a "Feedback for" label and an icon.
			var nodeTitle = Defer(async () =>
			{
				var style = NodeRenderer.GetFor(node.Type);
				var card = style.CompactView(node);
				var cardTitle = card.Header.Title;
				return HStack()
					.NoWrap()
					.AlignItemsCenter()
					.WS()
					.Children(
						TextBlock(T.t("Feedback for ")).Primary().SemiBold().NoWrap(),
						Icon(UIcons.Scroll, c: "var(--tss-primary-background-color)").PR(4).PL(4),
						cardTitle.W(10).Grow(1)
					);
			});
			// Load the comments
			var commentsLoader = Tesserae.UI.Defer(async () => await LoadCommentsAsync(node.UID, onCommentsChanged)).S();
			// The deferred title becomes the panel header, and the deferred comments loader
			// becomes its content.
			var panel = Panel(nodeTitle.WS()).LightDismiss().Medium();
			panel.Content(commentsLoader)
				.Show();
		}

		/// <summary>
		/// Renders the comments, along with the deferred section for loading and adding more comments
		/// </summary>
		public static IComponent For(UID128 uid, Action onCommentsChanged = null)
		{
			// Same deferred feed as the panel, but returned for the caller to place inline;
			// onCommentsChanged may be null because every call uses ?.Invoke.
			return Tesserae.UI.Defer(async () => await LoadCommentsAsync(uid, onCommentsChanged));
		}

		private static async Task<IComponent> LoadCommentsAsync(UID128 uid, Action onCommentsChanged)
		{
			CommentsFeed result = null;
			try
			{
				// Requests the range from 0 to int.MaxValue, so the whole feed arrives in one
				// call; any exception leaves result null.
				result = await Comments.GetCommentsFor(uid, 0, int.MaxValue);
			}
			catch
			{
				result = null;
			}
			IComponent updatedContent;
			// A null result shows a single error line in place of the list and the new-comment
			// area.
			if (result == null)
				updatedContent = TextBlock(T.t("Failed to retrieve comments")).WS().Danger();
			else
			{
				IComponent noCommentsMessageIfRequired;
#pragma warning disable 8509
				var commentsList = VStack().S().ScrollY();
#pragma warning restore 8509
				// With no comments, a placeholder line is added; its reference is kept so the
				// first new comment can hide it.
				if (result.Comments.Any() == false)
				{
					noCommentsMessageIfRequired = TextBlock(T.t("No comments yet...")).Secondary().PT(16);
					commentsList.Add(noCommentsMessageIfRequired);
				}
				else
				{
					// Existing comments are rendered with delete allowed; the deleted UID is
					// ignored and only onCommentsChanged fires.
					foreach (var comment in result.Comments.Select(comment => RenderComment(uid, comment, true, deletedUID =>
					{
						onCommentsChanged?.Invoke();
					})))
						commentsList.Add(comment);
					noCommentsMessageIfRequired = null;
				}

				// Record new comments being created
				Action<IComponent> recordNewComment = renderedComment =>
				{
					// Collapses the placeholder on the first new comment only, because the
					// reference is cleared right after.
					if (noCommentsMessageIfRequired != null)
					{
						noCommentsMessageIfRequired.Collapse();
						noCommentsMessageIfRequired = null;
					}
					commentsList.Add(renderedComment);
					ScrollIntoView(renderedComment);
				};

				// Creates the element to add comments with
				var newCommentArea = RenderNewCommentArea(uid, recordNewComment, newUID =>
				{
					onCommentsChanged?.Invoke();
				}, deletedUID =>
				{
					onCommentsChanged?.Invoke();
				});

				// The list is given a small base height and grow so it takes the remaining space
				// and scrolls, while the new-comment area stays below it.
				updatedContent = VStack()
					.S()
					.Children(
						commentsList
							.Scroll()
							.H(10)
							.Grow(1),
						newCommentArea
					);
			}
			return updatedContent;
		}

		/// <summary>
		/// Renders a comment without a delete button, since allowDelete is false and no delete
		/// callback is passed.
		/// </summary>
		internal static IComponent RenderComment(UID128 owningNodeUID, CommentsFeed.CommentDetails comment) => RenderComment(owningNodeUID, comment, false, null);

		/// <summary>
		/// Renders the given comment
		/// <para></para>
		/// Allow delete is used to prevent deleting on the Report Obsolete or mark not obsolete decision
		/// </summary>
		internal static IComponent RenderComment(UID128 owningNodeUID, CommentsFeed.CommentDetails comment, bool allowDelete, Action<UID128> onDeleted)
		{
			// card is assigned only at the end; the delete handler reads it later, on click, when
			// it is already set.
			var profilePic = _UserRenderer.GetUserProfilePic(comment.Author.UID);
			var root = HStack().WS();
			Card card = null;

			var author = TextBlock(comment.Author.FullNameIfKnown ?? T.t("Unknown"))
				.Ellipsis()
				.SemiBold()
				.WS();

			// An author whose full name is exactly "admin admin" is shown as "Administrator", and
			// obsolete comments below build their heading from this text.
			if (comment.Author.FullNameIfKnown == "admin admin")
				author.Text = "Administrator";

			IComponent commentToRender = TextBlock(comment.TextContent)
				.BreakSpaces()
				.WS()
				.PT(8)
				.PB(8);

			var canDelete = true;
			// Only text wrapped in braces is tried as a JSON comment; if parsing fails, the error
			// is logged and the plain text block set above is kept.
			if (comment.TextContent.StartsWith("{") && comment.TextContent.EndsWith("}"))
			{
				try
				{
					var jsonComment = JsonComment.FromJson(comment.TextContent);
					if (jsonComment.Content is ObsoleteComment obsolete)
					{
						// Obsolete comments show the reason plus a link, and canDelete is cleared
						// so no delete button appears.
						var seeMore = RenderRelatedURL(obsolete.SupersededByUrl, obsolete.SupersededByNode, T.t("See more"));
						author.Text = T.t($"Marked as Obsolete by {author.Text}");
						author.Danger();
						var tb = TextBlock(obsolete.ActualComment)
							.BreakSpaces()
							.WS();

						commentToRender = VStack()
							.WS()
							.PT(8)
							.PB(8)
							.Children(tb, seeMore);
						canDelete = false;
						// Judging by ShowHideObsoleteButtons, the first action runs when the flag
						// is set and the second when it is not. Here the strike-through runs only
						// when the node is no longer flagged obsolete.
						NodeFlags.IfHasFlag(owningNodeUID, NodeFlags.ObsoleteFlagUID, null, () =>
						{
							tb.Render().style.textDecoration = "line-through";
							author.Render().style.textDecoration = "line-through";
						});
					}
					else if (jsonComment.Content is NotObsoleteComment notObsolete)
					{
						var seeMore = RenderRelatedURL(notObsolete.ExplanationUrl, notObsolete.ExplanationNode, T.t("See more"));
						author.Text = T.t($"Removed Obsolete Mark by {author.Text}");
						author.Success();
						var tb = TextBlock(notObsolete.ActualComment)
							.BreakSpaces()
							.WS();

						commentToRender = VStack()
							.WS()
							.PT(8)
							.PB(8)
							.Children(tb, seeMore);
						canDelete = false;
						// The reverse case: a "removed obsolete" comment is struck through when
						// the node is flagged obsolete again.
						NodeFlags.IfHasFlag(owningNodeUID, NodeFlags.ObsoleteFlagUID, () =>
						{
							tb.Render().style.textDecoration = "line-through";
							author.Render().style.textDecoration = "line-through";
						}, null);
					}
				}
				catch
				{
					H5.Core.dom.console.log("Failed to parse Json Comment:\n" + comment.TextContent);
				}
			}

			// The delete button needs three things: the server's CanDelete, the caller's
			// allowDelete, and a comment that is not an obsolete decision.
			root.Children(
				Raw(profilePic),

				VStack()
					.Grow(1)
					.W(10)
					.PL(16)
					.PT(5)
					.Children(
						author,
						commentToRender,
						HStack()
							.WS()
							.AlignItemsCenter()
							.Children(
								TextBlock(comment.Timestamp.Humanize()).Secondary().Tiny(),
								If(comment.CanDelete && allowDelete && canDelete,
								Button(T.t("Delete")).SetIcon(UIcons.Trash, "var(--tss-danger-background-color)").Tiny().Compact().NoMinSize()
								.OnClickSpinWhile(async () =>
								{
									try
									{
										// After the server delete, the card fades and collapses
										// after 1000 ms; a failure shows a toast and leaves the
										// card in place.
										await Comments.DeleteComment(owningNodeUID, comment.UID);
										onDeleted?.Invoke(comment.UID);
										card.LightFade();
										window.setTimeout(_ => card.Collapse(), 1000);
									}
									catch
									{
										Toast().Error(T.t("Comment"), T.t("Failed to delete"));
									}
								}),
							Raw()))));

			card = Card(root)
					.Compact();

			return card;
		}

		private static IComponent RenderRelatedURL(string urlIfAny, UID128 uidIfAny, string buttonText)
		{
			// A valid node UID takes precedence and becomes a link to that node, whatever the URL
			// holds.
			if (UID128.IsValid(uidIfAny))
				return Mosaik.UI.LinkToNode(uidIfAny);

			// Empty or shorter than 3 characters renders nothing, which also makes the urlIfAny[1]
			// check below safe.
			if (string.IsNullOrWhiteSpace(urlIfAny) || urlIfAny.Length < 3)
				return Raw();

			IComponent support;
			// "http" prefixes become a button that opens in a new tab; UNC paths, drive paths such
			// as "C:\docs" (index 1 is ':'), and rooted "/" paths become a path button; anything
			// else is shown in a read-only text box.
			if (urlIfAny.StartsWith("http"))
			{
				support = Link(
					urlIfAny,
					Button(buttonText)
						.Tooltip(T.t("Click to open in a new tab"))
						.SetIcon(UIcons.Up, ""),
						false
				)
				.OpenInNewTab();
			}
			else if ((urlIfAny.StartsWith(@"\\") || (urlIfAny[1] == ':')) || urlIfAny.StartsWith("/"))
			{
				support = Button(urlIfAny)
					.Ellipsis()
					.Tooltip(T.t("Click to copy path"))
					.SetIcon(UIcons.File, "");
			}
			else
			{
				return TextBox(urlIfAny)
					.ReadOnly();
			}

			return support
				.WS();
		}

		private static IComponent RenderNewCommentArea(UID128 owningNodeUID, Action<IComponent> recordNewComment, Action<UID128> onCreated, Action<UID128> onDeleted)
		{
			var validator = Validator();
			var commentArea = TextArea("")
				.Height(300.px())
				.SetPlaceholder(T.t("Write a comment..."))
				.Validation(Validation.NotEmpty, validator);

			var saveBtn = Button(T.t("Comment"))
				.SetIcon(UIcons.Plus, "")
				.Disabled();

			// Only one of the two obsolete buttons is visible at a time; ShowHideObsoleteButtons
			// picks which from the node's current obsolete flag.
			var obsoleteBtn = Button(T.t("Report as Obsolete"))
					.SetIcon(UIcons.Warning, "var(--tss-danger-background-color)");

			var removeObsoleteBtn = Button(T.t("Remove Obsolete Flag"))
				.SetIcon(UIcons.Ban, "var(--tss-danger-background-color)")
				.Collapse();

			void ShowHideObsoleteButtons()
			{
				NodeFlags.IfHasFlag(owningNodeUID, NodeFlags.ObsoleteFlagUID, () =>
				{
					removeObsoleteBtn.Show();
					obsoleteBtn.Collapse();
				}, () =>
				{
					removeObsoleteBtn.Collapse();
					obsoleteBtn.Show();
				});
			}

			async Task MarkupComment(string comment, CommentType commentType)
			{
				// Builds the local comment from the UID the server returns, the current user and
				// UtcNow, so there is no need to reload the feed.
				var uid = await Comments.CreateCommentFor(owningNodeUID, comment, commentType);

				var commentDetails = new CommentsFeed.CommentDetails(
					uid: uid,
					author: new CommentsFeed.CommentDetails.AuthorDetails(CurrentUser.UID, CurrentUser.FullName),
					timestamp: DateTime.UtcNow,
					textContent: comment,
					canDelete: true
				);

				var renderedComment = RenderComment(owningNodeUID, commentDetails, true, onDeleted);

				recordNewComment(renderedComment);

				commentArea.Text = "";    // This resets the is valid flag which disables the save button
				validator.ResetState();

				ScrollIntoView(saveBtn);
				onCreated?.Invoke(uid);

				// The buttons are refreshed after every post, because the obsolete flows change
				// the flag just before posting their comment.
				if (App.InterfaceSettings.EnableObsolete)
				{
					ShowHideObsoleteButtons();
				}
			}

			Task PopReportObsolete()
			{
				var initialComment = commentArea.Text;
				var initialLink = "";
				if (initialComment.StartsWith("http"))
				{
					initialLink = initialComment;
					initialComment = "See link";
				}

				var obsoleteValidator = Validator();
				var commentAreaObsolete = TextArea("")
					.SetText(initialComment)
					.Height(300.px())
					.SetPlaceholder(T.t("Write a comment explaining why you think this is obsolete..."))
					.Validation(Validation.NotEmpty, obsoleteValidator);

				var superseded = TextBox("")
					.SetText(initialLink)
					.SetPlaceholder("Link to information replacing or explaining this flag. Can be an internal or external link");

				var reportObsoleteBtn = Button(T.t("Report as Obsolete"))
					.SetIcon(UIcons.Warning, "")
					.Danger()
					.Disabled();

				// The report button starts disabled and follows the modal's own validator,
				// separate from the main text area's validator.
				obsoleteValidator.OnValidation(isValid => reportObsoleteBtn.IsEnabled = isValid == ValidationState.Valid);

				// The returned task completes only when the modal hides, so the spinner on
				// obsoleteBtn keeps going until the dialog closes by cancel or after reporting.
				var tcs = new TaskCompletionSource<bool>();

				var md = Modal(TextBlock(T.t("Report as Obsolete")).SemiBold().Danger())
					.Dark()
					.NoLightDismiss();

				var cancelBtn = Button(T.t("Cancel"))
					.OnClick(() => md.Hide());

				md.Content(
					VStack()
						.Width(600.px())
						.Children(
						Label(T.t("Reason"))
							.SetContent(commentAreaObsolete.WS()).WS(),
						Label(T.t("Superseded by [Link - Optional]"))
							.SetContent(superseded.WS()).WS()
					)
				);

				md.SetFooterCommands(
					reportObsoleteBtn,
					cancelBtn
				);

				// A prefilled reason is revalidated at once so the report button is enabled
				// without typing.
				if (!string.IsNullOrWhiteSpace(commentAreaObsolete.Text))
					obsoleteValidator.Revalidate();

				md.Show();
				md.OnHide(_ => tcs.SetResult(true));

				reportObsoleteBtn
					.OnClickSpinWhile(async () =>
					{
						// The node is flagged obsolete on the server before the JSON comment is
						// built and posted.
						await Comments.MarkAsObsolete(owningNodeUID);

						var supersedeUrl = superseded.Text;
						UID128 supersedeUIDNode = null;
						// For text with "/" or that looks like a UID, the last path segment is
						// tried as a node UID. If the node loads, its UID is stored and the URL
						// cleared, so RenderRelatedURL shows a node link; otherwise the raw URL is
						// kept.
						if (supersedeUrl.Contains("/") || UID128.LooksValid(supersedeUrl))
						{
							var uid = supersedeUrl.Split('/').Last();
							if (UID128.IsValid(uid))
							{
								try
								{
									var node = await Mosaik.API.Nodes.GetAsync(new UID128(uid));
									supersedeUIDNode = node.UID;
									supersedeUrl = "";
								}
								catch { }
							}
						}

						var markedAsObsoleteComment = new JsonComment()
						{
							Content = new ObsoleteComment()
							{
								ActualComment = commentAreaObsolete.Text,
								SupersededByUrl = supersedeUrl,
								SupersededByNode = supersedeUIDNode,
							}
						}.ToJson();

						await MarkupComment(markedAsObsoleteComment, CommentType.MarkedObsolete);

						md.Hide();
					});

				return tcs.Task;
			}

			// Mirrors PopReportObsolete, but copies the draft text into the reason without moving
			// a link, and removes the flag instead.
			Task PopReportNotObsolete()
			{
				var notObsoleteValidator = Validator();
				var commentAreaNotObsolete = TextArea("")
					.SetText(commentArea.Text)
					.Height(300.px())
					.SetPlaceholder(T.t("Write a comment explaining why you think this is not obsolete..."))
					.Validation(Validation.NotEmpty, notObsoleteValidator);

				var explanationURL = TextBox("")
					.SetPlaceholder("Link to information explaining this flag. Can be an internal or external link");

				var reportNotObsoleteBtn = Button(T.t("Remove Obsolete Mark"))
					.SetIcon(UIcons.Warning, "")
					.Danger()
					.Disabled();

				notObsoleteValidator.OnValidation(isValid => reportNotObsoleteBtn.IsEnabled = isValid == ValidationState.Valid);

				var tcs = new TaskCompletionSource<bool>();

				var md = Modal(TextBlock(T.t("Remove Obsolete Mark")).SemiBold().Danger())
					.Dark()
					.NoLightDismiss();

				var cancelBtn = Button(T.t("Cancel"))
					.OnClick(() => md.Hide());

				md.Content(
					VStack()
						.Width(600.px())
						.Children(
						Label(T.t("Reason"))
							.SetContent(commentAreaNotObsolete.WS()).WS(),
						Label(T.t("Explanation [Link - Optional]"))
							.SetContent(explanationURL.WS()).WS()
					)
				);

				md.SetFooterCommands(
					reportNotObsoleteBtn,
					cancelBtn
				);

				if (!string.IsNullOrWhiteSpace(commentAreaNotObsolete.Text))
					notObsoleteValidator.Revalidate();

				md.Show();
				md.OnHide(_ => tcs.SetResult(true));

				reportNotObsoleteBtn
					.OnClickSpinWhile(async () =>
					{
						// The flag is removed before the explanation comment is posted, then the
						// same last-segment UID resolution runs on the explanation link.
						await Comments.UnmarkAsObsolete(owningNodeUID);

						var explanationUrl = explanationURL.Text;
						UID128 explanationUid = null;
						if (explanationUrl.Contains("/") || UID128.LooksValid(explanationUrl))
						{
							var uid = explanationUrl.Split('/').Last();
							if (UID128.IsValid(uid))
							{
								try
								{
									var node = await Mosaik.API.Nodes.GetAsync(new UID128(uid));
									explanationUid = node.UID;
									explanationUrl = "";
								}
								catch { }

							}
						}
						var notObsoleteComment = new JsonComment()
						{
							Content = new NotObsoleteComment()
							{
								ActualComment = commentAreaNotObsolete.Text,
								ExplanationUrl = explanationUrl,
								ExplanationNode = explanationUid,
							}
						}.ToJson();

						await MarkupComment(notObsoleteComment, CommentType.CommentRemovedObsolete);

						md.Hide();
					});

				return tcs.Task;
			}

			// With obsolete support off, neither button is wired and both stay collapsed.
			if (App.InterfaceSettings.EnableObsolete)
			{
				obsoleteBtn
					.OnClickSpinWhile(async () => await PopReportObsolete());

				removeObsoleteBtn
					.OnClickSpinWhile(async () => await PopReportNotObsolete());

				ShowHideObsoleteButtons();
			}
			else
			{
				obsoleteBtn.Collapse();
				removeObsoleteBtn.Collapse();
			}

			validator.OnValidation(isValid => saveBtn.IsEnabled = isValid == ValidationState.Valid);

			commentArea
				.OnKeyDown((a, e) =>
				{
					if (e.key == "Enter")
					{
						// Enter with no Shift, Ctrl or Alt posts the comment; Enter with any of
						// these falls through so the text area handles it normally.
						if (e.shiftKey == false && e.ctrlKey == false && e.altKey == false)
						{
							Tesserae.UI.StopEvent(e);
							// Enter follows the save button: nothing is posted while it is disabled,
							// and it stays disabled until the post completes.
							if (!saveBtn.IsEnabled)
								return;
							saveBtn.IsEnabled = false;
							/* TaskExtensions allows us to start a task and let it run without the need to await it's completion.
							 * To avoid nesting the "Defer" callback's on actions, which gets quite lengthy for all the updates there,
							 * we use this extension to ensure no "Future not awaited messages" will show up at compile time
							 */
							MarkupComment(commentArea.Text, CommentType.Comment)
								.ContinueWith(t =>
								{
									// Re-enabled only on failure; on success, clearing the text
									// leaves the validator invalid, so the button stays disabled.
									// Returning t and unwrapping passes the original outcome on to
									// FireAndForget.
									if (t.IsFaulted)
										saveBtn.IsEnabled = true;
									return t;
								})
								.Unwrap()
								.FireAndForget();
						}
					}
				});

			saveBtn
				.OnClickSpinWhile(async () =>
				{
					await MarkupComment(commentArea.Text, CommentType.Comment);
				});

			// The new-comment area shows the current user's picture, not the picture of any
			// comment's author.
			var profilePic = _UserRenderer.GetUserProfilePic(CurrentUser.UID);

			return HStack()
				 .WS()
				 .Children(
					 Raw(profilePic).PR(16),
					 VStack()
						.Grow(1)
						.W(10)
						.Children(
							commentArea.H(200.px()),
							HStack().Children(
								saveBtn,
								obsoleteBtn,
								removeObsoleteBtn
							)
						)
				 );
		}

		private static void ScrollIntoView(IComponent component)
		{
			// scrollIntoViewIfNeeded is a non-standard DOM method, so if it throws, the code falls
			// back to the standard scrollIntoView.
			if (component.Render() is HTMLElement e)
			{
				try
				{
					e.scrollIntoViewIfNeeded();
				}
				catch
				{
					e.scrollIntoView();
				}
			}
		}
	}
}
