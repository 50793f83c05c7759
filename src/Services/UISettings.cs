namespace Mosaik
{
    /// <summary>Workspace-wide counters of the file migration after an update, as the server last reported them (null when none runs).</summary>
    public static class UISettings
    {
        public static int? GlobalFileMigrateCurrent { get; set; }
        public static int? GlobalFileMigrateOf { get; set; }
        public static int? GlobalExtractCurrent { get; set; }
        public static int? GlobalExtractOf { get; set; }
    }
}
