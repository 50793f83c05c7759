// Stand-in for the product-analytics service's record of which kinds of data a user works with. That outside
// service can't be had here: each node type is noted once per session and written to console.debug when tracking is on.
using System.Collections.Generic;

namespace Mosaik
{
    public static class AnalyticsSchema
    {
        private static readonly HashSet<string> _nodeTypes = new HashSet<string>();

        /// <summary>Notes that the signed-in user has data of this node type (called as nodes arrive over the websocket).</summary>
        public static void RegisterForMe(string nodeType)
        {
            if (string.IsNullOrEmpty(nodeType) || !_nodeTypes.Add(nodeType)) return;
            FrontEnd.Analytics.TrackNodeType(nodeType);
        }
    }
}
