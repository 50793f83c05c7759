namespace Mosaik.Schema
{
    /// <summary>A progress update of a long-running job, sent over the websocket: which job and how far (Current of Total).</summary>
    public class Progress
    {
        public ProgressMessages Message { get; set; }
        public long Current { get; set; }
        public long Total { get; set; }
    }
}
