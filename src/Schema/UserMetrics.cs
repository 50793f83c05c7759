using System;
using System.Collections.Generic;
using MessagePack;
using UID;

namespace Mosaik.Schema
{
    /// <summary>
    /// Stores a time series of metrics about a user and their system e.g. CPU usage, RAM, created, sent mail, etc.
    /// </summary>
    [MessagePackObject]
    public class UserMetrics
    {
        /// <summary>
        /// Parameterless constructor leaves every collection null; use the TimeSpan constructor for
        /// a ready-to-use instance.
        /// </summary>
        public UserMetrics()
        {
        }

        /// <summary>
        /// MessagePack calls this on deserialize. Only LastRuntimePerTask gets a fallback, because
        /// data stored before key 10 existed has no value for it.
        /// </summary>
        [SerializationConstructor]
        public UserMetrics(
            DateTimeOffset nextMetricsCaptureRunLong,
            DateTimeOffset nextMetricsCaptureRunShort,
            DateTimeOffset nextMetricsSend,
            List<int> diskSpace,
            int[] diskSpaceAggregate,
            List<int> ram,
            int[] ramAggregate,
            Dictionary<string, int> itemsPerSource,
            int numContacts,
            int numOrganizations,
            Dictionary<string, int> lastRuntimePerTask
        )
        {
            NextMetricsCaptureRunLong = nextMetricsCaptureRunLong;
            NextMetricsCaptureRunShort = nextMetricsCaptureRunShort;
            NextMetricsSend = nextMetricsSend;
            DiskSpace = diskSpace;
            DiskSpaceAggregate = diskSpaceAggregate;
            Ram = ram;
            RamAggregate = ramAggregate;
            ItemsPerSource = itemsPerSource;
            NumContacts = numContacts;
            NumOrganizations = numOrganizations;
            LastRuntimePerTask = lastRuntimePerTask ?? new Dictionary<string, int>();
        }

        /// <summary>
        /// Both capture times are due at once. Sending waits one long capture delay, e.g. 1 hour
        /// from now with a 1-hour delay.
        /// </summary>
        public UserMetrics(TimeSpan delayBetweenMetricsCaptureLong)
        {
            NextMetricsCaptureRunLong = DateTimeOffset.UtcNow;
            NextMetricsCaptureRunShort = DateTimeOffset.UtcNow;
            NextMetricsSend = DateTimeOffset.UtcNow.Add(delayBetweenMetricsCaptureLong);
            DiskSpace = new List<int>();
            Ram = new List<int>();
            DiskSpaceAggregate = new int[] { };
            RamAggregate = new int[] { };
            ItemsPerSource = new Dictionary<string, int>();
            NumContacts = 0;
            NumOrganizations = 0;
            LastRuntimePerTask = new Dictionary<string, int>();
        }

        /// <summary>
        /// Timestamp in UTC for when the next metrics capture job should run
        /// </summary> 
        [Key(0)] public DateTimeOffset NextMetricsCaptureRunLong { get; set; }
        
        /// <summary>
        /// Timestamp in UTC for when the next metrics capture job should run
        /// </summary>
        [Key(1)] public DateTimeOffset NextMetricsCaptureRunShort { get; set; }

        /// <summary>
        /// Timestamp in UTC for when the metrics should next be sent
        /// </summary>
        [Key(2)] public DateTimeOffset NextMetricsSend { get; set; }

        /// <summary>
        /// In bytes: 
        /// we store 8 (data points per day) * 24 (hours) * 28 (days) * 4 (bytes per number) = 21.5KB
        /// ... and 6 aggregate monthly numbers / averages 4*6=24
        /// 4x that for RAM too so 88KB total
        /// </summary>
        [Key(3)] public List<int> DiskSpace { get; set; }

        /// <summary>
        /// Aggregate over last X days
        /// </summary>
        [Key(4)] public int[] DiskSpaceAggregate { get; set; }

        /// <summary>
        /// In bytes
        /// </summary>
        [Key(5)] public List<int> Ram { get; set; }

        /// <summary>
        /// Aggregate over last X hours
        /// </summary>
        [Key(6)] public int[] RamAggregate { get; set; }

        /// <summary>
        /// UID.Type short name and count
        /// </summary>
        [Key(7)] public Dictionary<string,int> ItemsPerSource { get; set; }

        /// <summary>
        /// Keys 0 to 10 define the stored layout; renumbering or reusing a key breaks reading
        /// existing data, so new fields need new keys.
        /// </summary>
        [Key(8)] public int NumContacts { get; set; }

        [Key(9)] public int NumOrganizations { get; set; }

        /// <summary>
        /// Background task name and last runtime, set by TaskServer
        /// </summary> 
        [Key(10)] public Dictionary<string, int> LastRuntimePerTask { get; set; }
    }

}
