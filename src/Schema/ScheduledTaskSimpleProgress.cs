using System;

namespace Mosaik.Schema
{
    /// <summary>How far a data task got: progress from 0 to 1, a message, and when it was reported.</summary>
    public class ScheduledTaskSimpleProgress
    {
        public float Progress { get; set; }
        public string Message { get; set; }
        public DateTimeOffset Time { get; set; }
    }
}
