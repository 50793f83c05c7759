/*
 * Shows the "403" access-denied message, either as a full page titled "Access Denied" or as a
 * modal covering 80% of the viewport. The modal closes by its button or by clicking outside. Both
 * paths share the same content.
 */
using Mosaik.Components;
using Tesserae;
using TNT;

namespace Mosaik.Views;

public sealed class Forbidden
{
	public static void View()
	{
		App.ShowDefault(UI.CenteredWithBackground(GetContent()), "Access Denied");
	}

	public static void Preview()
	{
		var modal = UI.Modal()
			.W(80.vw())
			.H(80.vh())
			.Content(GetContent())
			.ShowCloseButton()
			.LightDismiss();
		modal.Show();
	}

	private static IComponent GetContent()
	{
		return UI.HStack()
			.Children(
				UI.TextBlock($"{T.t("You do not have access to view this")}")
					.SemiBold()
					.Danger()
					.NoWrap()
					.PR(16),
				UI.TextBlock("403")
					.XXLarge()
					.Danger()
			)
			.JustifyContent(ItemJustify.Center)
			.AlignItemsCenter()
			.PT(16)
			.WS();
	}
}
