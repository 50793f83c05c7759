namespace Mosaik.Schema
{
    /// <summary>The state of an app update: whether one is available, its download progress (0 to 1) and version.</summary>
    public class UpdateInformation
    {
        public bool IsAvailable { get; set; }
        public bool IsFinished { get; set; }
        public bool IsManualCheck { get; set; }
        public float Progress { get; set; }
        public string Version { get; set; }
    }
}
