/*
 * Shows a not-found page, but first moves a hash whose third segment passes the identifier check
 * to the node route. The same content also opens in a modal preview.
 */
using H5;
using System;
using System.Linq;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Views {
	public sealed class NotFound {
		public static void View() {
			// Hashes already on the node route skip the redirect, so they cannot loop back to the
			// node route.
			if (!string.IsNullOrEmpty(H5.Core.dom.window.location.hash) && !H5.Core.dom.window.location.hash.Contains("#/node/")) {
				var split = H5.Core.dom.window.location.hash.Split(new[] { '?' }, 2, StringSplitOptions.RemoveEmptyEntries);
				var hashParts = split[0].Split(new Char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				// For example, "#/a/b/X?y=1" splits into a, b and X; if X passes the check, the
				// app goes to "#/node/X?y=1".
				if (hashParts.Length == 3 && UID.UID128.LooksValid(hashParts[2])) {
					string query = split.Length > 1 ? "?" + split[1] : "";
					Router.Navigate("#/node/" + hashParts[2] + query, false);
					return;
				}
            }
			App.ShowDefault(UI.CenteredWithBackground(GetContent()), "Not found");
		}

		public static void Preview() {
			Modal(null)
				.Width(80.vw()).Height(80.vh())
				.Content(GetContent()).ShowCloseButton().LightDismiss().Show();
		}

		public static IComponent GetContent() {
			return HStack()
				.Children(
					TextBlock(TNT.T.t("Page not found")).Danger().NoWrap().SemiBold().PR(16),
					TextBlock("404").Danger().XXLarge()
				).JustifyContent(ItemJustify.Center).AlignItemsCenter().PT(16).WS();
		}
	}
}
