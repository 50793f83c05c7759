/*
 * Shows a modal that invites the user to refer friends, built once in the constructor and
 * displayed by Show. The body is deferred: it first awaits the referral URL from
 * API.Desktop.GetReferralUrl, then builds the link box, a copy button and three share buttons. All
 * of these capture that same URL, so copying and sharing always use the link that is on screen.
 */
using Mosaik.FrontEnd.Desktop;
using Tesserae;
using TNT;

namespace Mosaik.Components;

public class ReferCuriosity
{
	private readonly Modal _modal;

	public ReferCuriosity()
	{
		_modal = UI.Modal(
			UI.TextBlock("Give 1 Month, Get 1 Month Free".t()).SemiBold().Medium().TextCenter().WS()
		).ShowCloseButton().LightDismiss().PT(16).PB(16);
		
		// The deferred body is built only after the referral URL has arrived, so the text box and
		// the button handlers never see a partly loaded link.
		_modal.Content(UI.Defer(async () =>
		{
			string url = await API.Desktop.GetReferralUrl();

			return UI.VStack().WS().AlignItemsCenter().Children(
				UI.TextBlock("Refer your friends to Curiosity and get 1 free month for each of them who joins any plan.".t()).Secondary().TextCenter().PT(48),
				UI.TextBlock("They'll also get their first month free!".t()).Secondary().TextCenter().PB(48).PT(16),
				UI.HStack().WS().AlignItemsCenter().Children(
					UI.TextBlock("Share this link".t()).Class("referal-share-this-link"),
					UI.Icon(Tesserae.UIcons.Copy).PL(8).PR(8),
					UI.TextBox(url).Grow(1).UnlockHeight().ReadOnly().W(10).Medium().H(64),
					UI.Button("").SetIcon(UIcons.Clipboard).W(64).H(64).OnClick(() =>
					{
						// Copies the same string that the read-only text box shows, through
						// ElectronBridge.
						ElectronBridge.CopyToClipboard(url);
					})
				),
				UI.TextBlock("or share via".t()).Secondary().TextCenter().PT(32).PB(8).Tiny(),
				UI.HStack().WS().AlignItemsCenter().JustifyContent(ItemJustify.Center).Children(
					UI.Button("").SetIcon("tss-fontsize-xxlarge fab fa-twitter").H(96).W(96).Tooltip("Share on Twitter".t()).OnClick(() => OpenTwitter(url)),
					UI.Button("").SetIcon("tss-fontsize-xxlarge fab fa-linkedin").H(96).W(96).Tooltip("Share on LinkedIn".t()).OnClick(() => OpenLinkedIn(url)),
					UI.Button("").SetIcon("tss-fontsize-xxlarge fab fa-facebook").H(96).W(96).Tooltip("Share on Facebook".t()).OnClick(() => OpenFacebook(url))
				)
			);
		}).WS().PL(32).PR(32));
	}

	void OpenFacebook(string url)
	{
		// The link is URL-encoded so that its own characters, such as "?" and "&", stay inside the
		// u parameter instead of splitting the sharer query string.
		ElectronBridge.OpenNewWindow($"https://www.facebook.com/sharer/sharer.php?u={H5.Script.EncodeURIComponent(url)}", true);
	}

	void OpenLinkedIn(string url)
	{
		ElectronBridge.OpenNewWindow($"https://www.linkedin.com/sharing/share-offsite/?url={H5.Script.EncodeURIComponent(url)}", true);
	}

	void OpenTwitter(string url)
	{
		// The whole message, with the link in it, is encoded as one text parameter, so the spaces,
		// "@" and "#" characters reach the tweet intact.
		string message = "Check out @lumenfold_app and get a month for free! " + url + " #search #productivity #apps";
		ElectronBridge.OpenNewWindow($"https://twitter.com/intent/tweet?text={H5.Script.EncodeURIComponent(message)}", true);
	}

	public void Show()
	{
		_modal.Show();
	}
}
