/*
 * Plays a video file in a native video element, fed from the file's download URL. When the file
 * has a transcript, a non-resizable right pane holds a searchable list of excerpts, each with a
 * play button that seeks to the excerpt's start. After the video element is mounted, a one-second
 * polling loop finds the excerpt the playhead is in and highlights it. The loop also removes the
 * previous highlight, scrolls the excerpt into view and clears the search box. Polling stops once
 * the element is no longer mounted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using static H5.Core.dom;
using Mosaik.API;
using Mosaik.Components;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.Views;

internal static class FileEntryRendererForVideo
{
	/// <summary>
	/// Static, so it is shared by every transcript this class renders; each mount resets it to -1,
	/// meaning nothing is highlighted.
	/// </summary>
	static int lastHighlightIndex = -1;

	private class SearchableTranscript : ISearchableItem
	{
		public SearchableTranscript(AudioTranscript.Excerpt excerpt, int index, float endSec, Button button, TextBlock text)
		{
			Excerpt = excerpt;
			Index = index;
			EndSec = endSec;
			Button = button;
			Text = text;

			// The row is built once, so Render returns the same component each time and highlight
			// changes made through Button and Text stay visible.
			_container = UI.HStack().WS().Children(button, text).PB(8);
		}

		public AudioTranscript.Excerpt Excerpt { get; }
		public int Index { get; }
		public float EndSec { get; }
		public Button Button { get; }
		public TextBlock Text { get; }

		/// <summary>
		/// Case-insensitive substring match against the excerpt text.
		/// </summary>
		public bool IsMatch(string searchTerm) => Excerpt.Text.ToLower().Contains(searchTerm.ToLower());

		private readonly IComponent _container;

		public IComponent Render() => _container;
	}

	public static Task<IComponent> CreateFullContentAsync(FileInfo fileInfo)
		=> UI.Defer(async () =>
		{
			var transcript = await Files.GetTranscript(fileInfo.UID);
			var srcURL = Files.GetDownloadURL(fileInfo.UID, CurrentUser.UID);
			var videoElement_source = new HTMLSourceElement()
			{
				src = srcURL,
				type = fileInfo.ContentType,
			};

			var videoElement = new HTMLVideoElement()
			{
				controls = true,
			};
			videoElement.appendChild(videoElement_source);

			// The transcript will display after the video element.
			var container = UI
				.Raw(videoElement)
				.S()
				.AlignCenter();

			if (transcript is not null)
			{
				// The transcript pane takes 30% of the width.
				return UI.SplitView().S().RightIsSmaller(30.percent()).NotResizable()
					.Left(container.S())
					.Right(RenderTranscript(transcript, videoElement));
			}
			else
			{
				return container;
			}
		}).S().AsTask();

	static IComponent RenderTranscript(AudioTranscript transcript, HTMLVideoElement videoElement)
	{
		var excerptsAndButtons = transcript.Excerpts.Select((e, index) => new SearchableTranscript(
			e,
			index,
			(e.StartMs + e.DurationMs) / 1000.0f,
			UI.Button("").SetIcon("fal fa-play").NoMargin().NoPadding().W(32).H(32).OnClick(() =>
				{
					videoElement.currentTime = e.StartMs / 1000.0f;
					// Seeking alone does not start playback, so a paused video is started
					// explicitly.
					if (videoElement.paused)
					{
						videoElement.play();
					}
				}),
			UI.TextBlock(e.Text).Wrap().W(10.px()).Grow(1)
		)).ToArray();

		var list = UI.SearchableList(excerptsAndButtons)
			.CaptureSearchBox(out var searchBox);

		BeginMonitoringProgress(videoElement, excerptsAndButtons, searchBox);

		return list.S();
	}

	static void BeginMonitoringProgress(HTMLVideoElement videoElement, SearchableTranscript[] excerptsAndButtons, SearchBox searchBox)
	{
		DomObserver.WhenMounted(videoElement, () =>
		{
			lastHighlightIndex = -1;

			// The first check runs one second after mount; each later check schedules the next
			// one.
			window.setTimeout((r) => Check(), 1000);
		});

		void Check()
		{
			// Once the element is unmounted, no new timeout is scheduled, which ends the loop.
			if (videoElement.IsMounted())
			{
				// Search for the index
				var currentExcerpt = excerptsAndButtons.FirstOrDefault(a => a.EndSec >= videoElement.currentTime);
				if (currentExcerpt is not null && lastHighlightIndex != currentExcerpt.Index)
				{
					// Mark is highlighted
					currentExcerpt.Button.SetIcon("fas fa-play", "var(--tss-success-background-color)");
					currentExcerpt.Text.Bold().Background("var(--tss-secondary-background-color)");

					// Unmark is highlighted
					if (lastHighlightIndex >= 0)
					{
						excerptsAndButtons[lastHighlightIndex].Button.SetIcon("fal fa-play");
						excerptsAndButtons[lastHighlightIndex].Text.Background("");
						excerptsAndButtons[lastHighlightIndex].Text.Regular();
					}

					// Scroll into view
					try
					{
						// scrollIntoViewIfNeeded is non-standard; where it is missing, the call
						// throws and the standard scrollIntoView is used instead.
						currentExcerpt.Button.Render().scrollIntoViewIfNeeded();
					}
					catch
					{
						currentExcerpt.Button.Render().scrollIntoView();
					}

					// Clear search field
					if (!String.IsNullOrWhiteSpace(searchBox.Text))
					{
						// Clears an active filter, which could otherwise hide the excerpt being
						// highlighted.
						searchBox.Text = "";
					}
				}

				if (currentExcerpt is not null)
				{
					lastHighlightIndex = currentExcerpt.Index;
				}
				window.setTimeout(IDK, 1000);
			}
		}

		// Named wrapper that matches the object[] callback shape setTimeout expects and re-runs
		// Check.
		void IDK(object[] _)
		{
			Check();
		}
	}
}
