/*
 * Renders plain-text files two ways. The full view downloads the whole text and shows it in a
 * scrollable stack; beyond 100,000 characters it shows only the first 100,000 plus a button that
 * hands the full text to the stack. The compact view defers loading, shows at most 1,000
 * characters and adds a gradient overlay.
 */
using System;
using System.Threading.Tasks;
using Mosaik.API;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.Views
{
	internal static class FileEntryRendererForText
	{
		public static async Task<IComponent> CreateFullContentAsync(FileInfo fileInfo)
		{
			var rawText = await Files.DownloadString(fileInfo.UID);

			var stack = UI.VStack().S().ScrollY();

			if (rawText.Length > 100_000)
			{
				stack.Add(UI.TextBlock(rawText.Substring(0, 100_000)).BreakSpaces().WS());

				stack.Add(UI.Button("Show all").OnClick(() => stack.Children(UI.TextBlock(rawText).BreakSpaces().WS())));
			}
			else
			{
				stack.Add(UI.TextBlock(rawText).BreakSpaces().WS());
			}

			return stack;
		}

		public static IComponent CreateCompactView(Node node)
		{
			return UI.Defer(async () =>
			{
				// The text is cut to 1,000 characters again below, in case the download returns
				// more.
				var rawText = await Files.DownloadString(node.UID, 1_000, false);

				var text = UI.TextBlock(rawText.Length < 1_000 ? rawText : rawText.Substring(0, 1_000)).WS();
				// Renders the text block up front so the gradient overlay can be attached to its
				// element.
				var rendered = text.Render();
				Helpers.SearchRenderer.CreateGradientOverlay(rendered);

				return text;
			})
			.Class("file-text")
			.Class("three-line-wrap");
		}
	}
}
