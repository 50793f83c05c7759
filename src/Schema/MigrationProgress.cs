namespace Mosaik.Schema
{
    /// <summary>Progress of moving files and extracting their contents after an update.</summary>
    public class MigrationProgress
    {
        public MigrationState State { get; set; }
        public Counter Files { get; set; } = new Counter();
        public Counter Extracts { get; set; } = new Counter();

        public class Counter
        {
            public int Current { get; set; }
            public int Total { get; set; }
        }
    }
}
