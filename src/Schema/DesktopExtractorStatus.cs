namespace Mosaik.Schema
{
    /// <summary>The state of the desktop content extractor, why it is in it (HTML text) and, when paused, why.</summary>
    public class DesktopExtractorStatus
    {
        public CurrentExtractingStatus CurrentExtractingStatus { get; set; }
        public string ExtractingStatusReason { get; set; }
        public ExtractionPauseType ExtractionPauseType { get; set; }
    }
}
