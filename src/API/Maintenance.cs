using System.Threading.Tasks;
using Mosaik.Helpers;

namespace Mosaik.API
{
    /// <summary>The workspace's own counters (files indexed, extracted ...), for the monitoring views.</summary>
    public static class Maintenance
    {
        /// <summary>The counts of the event since the time (unix ms), in up to `buckets` points of [time ms, count].</summary>
        public static async Task<double[][]> EventCounter(string key, long sinceUnixMs, int buckets)
            => await REQ.New("maintenance", "event-counter", key).WithParameter("since", sinceUnixMs).WithParameter("buckets", buckets).WithoutProgressBar().GetAsync<double[][]>() ?? new double[0][];
    }
}
