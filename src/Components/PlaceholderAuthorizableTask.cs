/*
 * Builds a clickable app card with an image, a truncated name and a small button in its lower
 * right corner. The first constructor makes a vote card: it reads a per-app flag from user storage
 * to decide whether the button shows "Voted" or "Vote". A first click on "Vote" tracks an
 * analytics event, shows a thank-you with confetti and stores the flag. The second constructor
 * lets the caller style the inner button, and sends clicks on that button or on the card to one
 * callback. Render returns the outer button's element.
 */
using System;
using Tesserae;
using static H5.Core.dom;
using Mosaik.FrontEnd;
using Mosaik.Helpers;
using TNT;
using static Tesserae.UI;

namespace Mosaik.Components
{
	internal sealed class PlaceholderAuthorizableTask : ISearchableTask, IComponent
	{
		public string DisplayName { get; set; }
		private readonly string _image;
		private IComponent _container;
		public PlaceholderAuthorizableTask(string displayName, string imageSrc)
		{
			DisplayName = displayName;
			var voteButton = Button("").NoWrap().NoBorder().Class("app-card-btn");
            // Shared with the click handler below, so after one vote in this card, further clicks
            // do nothing until the page is rebuilt, when the stored flag takes over.
            var canVote = true;
			// The storage key is built from the display name alone, so two cards with the same
			// name share one vote flag.
			if(UserStorage.GetBool("voted-for-app-" + displayName))
			{
				voteButton.SetText(T.t("Voted")).Tooltip(T.t("Thanks for your vote, we'll let you know when this app is available for you to connect!"));
                canVote = false;
			} else {
				voteButton.SetText(T.t("Vote")).Primary().Tooltip(T.t("Vote for your favorite apps!"));
            }

			voteButton.OnClick(() => {
                if(canVote){
                    Analytics.Track(Analytics.EventType.VoteForApp, new { app = displayName });
                    voteButton.SetText(T.t("Thanks 🎉")).Success();
                    Confetti.FireAt(voteButton);
                    canVote = false;
                    UserStorage.SetBool("voted-for-app-" + displayName, true);
                }
            });

			var c =
				HStack()
				.S()
				.Children(
					Image(imageSrc).Class("app-card-img").Contain()
					,
					VStack()
						.W(10)
						.Grow(1)
						.HS()
						.JustifyContent(ItemJustify.Start)
						.PT(4)
						.PL(4)
						.Children(
							HStack()
							.WS()
							.AlignItemsCenter()
							.Children(
								TextBlock(DisplayName).SemiBold()
								.W(10).Grow(1)
								.NoWrap().Ellipsis()
								,
								Empty()
							)
							,
							HStack()
							.WS()
							.JustifyContent(ItemJustify.End)
							.AlignItemsCenter()
							.Children(
								Empty(),
								voteButton
							)
						)
				);

			// No click handler is attached to this outer button, so only the inner vote button
			// reacts.
			_container = Button("")
				.TextLeft()
				.Class("app-card")
				.ReplaceContent(c);

			// Vote cards stay off the normal list; cards from the other constructor are shown on
			// it.
			ShowOnNormalList = false;
		}
		public PlaceholderAuthorizableTask(string displayName, string imageSrc, Action<Button> action, Action onClick)
		{
			DisplayName = displayName;
			var voteButton = Button("").NoWrap().Success().NoBorder().Class("app-card-btn").Class("app-card-connect");
			// The caller sets the button's text and look before the click handler is attached.
			action(voteButton);
			voteButton.OnClick((s, e) => { e.stopPropagation(); onClick(); });

			var c =
				HStack()
				.S()
				.Children(
					Image(imageSrc).Class("app-card-img").Contain()
					,
					VStack()
						.W(10)
						.Grow(1)
						.HS()
						.JustifyContent(ItemJustify.Start)
						.PT(4)
						.PL(4)
						.Children(
							HStack()
							.WS()
							.AlignItemsCenter()
							.Children(
								TextBlock(DisplayName).SemiBold()
								.W(10).Grow(1)
								.NoWrap().Ellipsis()
								,
								Empty()
							)
							,
							HStack()
							.WS()
							.JustifyContent(ItemJustify.End)
							.AlignItemsCenter()
							.Children(
								Empty(),
                                voteButton
							)
						)
				);

			var button = Button("")
				.TextLeft()
				.Class("app-card")
				.ReplaceContent(c);
			// A click on the inner button stops at that button, so onClick runs once per click.
			button.OnClick(onClick);

			_container = button;
			ShowOnNormalList = true;
		}

		/// <summary>
		/// Get-only, so it is fixed by whichever constructor ran.
		/// </summary>
		public bool ShowOnNormalList { get; }

		public HTMLElement Render()
		{
			return _container.Render();
		}

		public void ChangeToAllowableAppToggle()
		{
			
		}
	}
}
