namespace Mosaik.Schema
{
    /// <summary>
    /// How the desktop app extracts file contents: how many extractors run in the balanced and
    /// fastest modes, the weekly schedule (per day, per time slot) and the battery level below
    /// which it pauses (1 for never).
    /// </summary>
    public class FileContentPreferences
    {
        public int BackgroundMaxExtractorCount { get; set; } = 1;
        public int ExpressMaxExtractorCount { get; set; } = 2;
        public IndexingSpeed[][] Schedule { get; set; }
        public int StopIndexingAtBatteryLevel { get; set; } = 1;
    }
}
