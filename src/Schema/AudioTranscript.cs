namespace Mosaik.Schema
{
    /// <summary>The transcript of an audio or video file, in excerpts with their start and length in milliseconds.</summary>
    public class AudioTranscript
    {
        public Excerpt[] Excerpts { get; set; } = new Excerpt[0];

        public class Excerpt
        {
            public string Text { get; set; }
            public long StartMs { get; set; }
            public long DurationMs { get; set; }
        }
    }
}
