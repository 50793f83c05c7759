/*
 * Plays an audio file in the browser's native player and, when the file has a transcript, shows
 * the excerpts beside the player in a fixed split view. Each excerpt has a play button that seeks
 * to the excerpt's start. Once the player is mounted, a self-rescheduling timer checks the
 * playhead about once a second. It bolds the current excerpt, restores the previous one and
 * scrolls the new one into view. The whole view is built inside a deferred component after the
 * transcript request finishes.
 */
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using static H5.Core.dom;

namespace Mosaik.Views;

static class FileEntryRendererForAudio
{
    /// <summary>
    /// Index into the excerpt array of the currently highlighted excerpt, or -1 when none. It is
    /// static, so it is shared by every audio view, and it is reset to -1 whenever a player mounts.
    /// </summary>
    static int lastHighlightIndex = -1;
    
    public static Task<IComponent> CreateFullContentAsync(FileInfo fileInfo)
     => UI.Defer(async () => {
                 // The transcript is fetched before anything is built; a null result yields just
                 // the player, without the split view.
                 var transcript = await API.Files.GetTranscript(fileInfo.UID);
                 var url = API.Files.GetDownloadURL(fileInfo.UID, CurrentUser.UID);
                 var source = new HTMLSourceElement { src = url, type = fileInfo.ContentType };
                 var audioElement = new HTMLAudioElement { controls = true };
                 audioElement.appendChild(source);
                 var mainContent = UI.Raw(audioElement)
                     .WS()
                     .AlignCenter();
                 if (transcript is not null)
                     return UI.SplitView()
                         .S()
                         .RightIsSmaller(30.percent())
                         .NotResizable()
                         .Left(mainContent.S(), "")
                         .Right(RenderTranscript(transcript, audioElement), "");
                 return mainContent;
             }
         ).S().AsTask();

    static IComponent RenderTranscript(AudioTranscript transcript, HTMLAudioElement audioElement)
    {
        // Each excerpt's end is converted to seconds to compare with currentTime, e.g. StartMs
        // 10000 and DurationMs 2500 give 12.5.
        var excerptsAndButtons = transcript.Excerpts.Select((e, index) => (e, index, endMS: (e.StartMs + e.DurationMs) / 1000f,
                btn: UI.Button("")
                    .SetIcon("fal fa-play", "", false)
                    .NoMargin()
                    .NoPadding()
                    .W(32)
                    .H(32)
                    .OnClick(() => {
                        // Seeks to the excerpt start in seconds and calls play only when paused,
                        // so a click during playback just jumps.
                        audioElement.currentTime = e.StartMs / 1000f;
                        if (audioElement.paused) 
                            audioElement.play();
                    }),
                text : UI.TextBlock(e.Text)
                    .Wrap()
                    .W(10.px())
                    .Grow(1)))
            .ToArray();
        
        // Polling is wired before the stack is returned, but the first check waits until the audio
        // element is mounted.
        BeginMonitoringProgress(audioElement, excerptsAndButtons);

        return UI.VStack()
            .S()
            .ScrollY().Children(
                excerptsAndButtons.Select(eb =>
                        UI.HStack()
                            .Children(eb.btn, eb.text)
                            .WS()
                            .PB(8)
                ));
    }
    
    static void BeginMonitoringProgress(HTMLAudioElement audioElement,
        (AudioTranscript.Excerpt, int index, float endMS, Button btn, TextBlock text)[] excerptsAndButtons)
    {
        DomObserver.WhenMounted(audioElement, () => {
            lastHighlightIndex = -1;
            // The first check runs one second after mounting, and each check schedules the next
            // one.
            window.setTimeout(_ => UpdateHighlight(), 1000);
        });

        void UpdateHighlight()
        {
            // Once the player is no longer mounted, polling ends because nothing reschedules it.
            if (!audioElement.IsMounted())
                return;
            
            // Picks the first excerpt ending at or after the playhead, e.g. currentTime 12.4s
            // selects an excerpt ending at 12.5s. If the playhead is past the last excerpt end or
            // the transcript has no excerpts, nothing changes and polling continues.
            var match = excerptsAndButtons.FirstOrDefault(b => b.endMS >= audioElement.currentTime);
            if (match.btn is null)
            {
                window.setTimeout(_ => UpdateHighlight(), 1000);
                return;
            }
            var (_, index, _, btn, text) = match;
            // Styles change only when the matched excerpt differs from the last one; the old
            // excerpt is found by its stored index and reset.
            if (lastHighlightIndex != index)
            {
                btn.SetIcon("fas fa-play", "var(--tss-success-background-color)", false);
                text.Bold().Background("var(--tss-secondary-background-color)");
                if (lastHighlightIndex >= 0)
                {
                    excerptsAndButtons[lastHighlightIndex].btn.SetIcon("fal fa-play", "", false);
                    excerptsAndButtons[lastHighlightIndex].text.Background("").Regular();
                }
                
                // Scroll into the middle
                try 
                {
                    btn.Render().scrollIntoViewIfNeeded();
                }
                catch // some early browsers will throw here
                {
                    btn.Render().scrollIntoView();
                }
            }

            lastHighlightIndex = index;
            window.setTimeout(_ => UpdateHighlight(), 1000);
        }
    }
}
