/*
 * Builds the fallback card for files with no previewer. It shows the file name, a message with the
 * content type, and the formatted size. When InterfaceSettings.DisableDownloads is off, it adds a
 * download hint and button. The card is returned as an already completed task.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.Views
{
	internal static class FileEntryRendererForUnknown
	{
		public static Task<IComponent> CreateFullContentAsync(FileInfo fileInfo)
		{
			return UI.BackgroundArea(UI.Card(
				UI.Stack()
				.Children(
					UI.TextBlock(fileInfo.OriginalName).Primary().SemiBold(),
					UI.TextBlock($"{T.t($"No preview available for this type of file ({fileInfo.ContentType}).")}{(App.InterfaceSettings.DisableDownloads ? "" : T.t("You can download the file with the link below."))}").Secondary(),
					UI.TextBlock($"{T.t($"Size: {ByteFormatter.FormatBytes(fileInfo.Size)}")}").Secondary(),
					UI.If(!App.InterfaceSettings.DisableDownloads, UI.Button(T.t("Download")).PT(16).SetIcon(UIcons.Boxicons_regular_download).OnClick(() => Helpers.Files.DownloadFile(fileInfo.UID).FireAndForget()))
				)
			).P(32)).S().AsTask();
		}
	}
}
