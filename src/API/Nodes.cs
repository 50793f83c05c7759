/*
 * Wraps the server's node endpoints and holds the NodesDeleted event that lets views drop removed
 * nodes. Delete here and Notes.DeleteAsync raise the event through OnNodesDeleted once the server
 * has accepted the delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.API
{
    /// <summary>Reading, changing, pinning and hiding nodes of the graph.</summary>
    public static class Nodes
    {
        /// <summary>Raised (by OnNodesDeleted) when nodes were deleted, so views can drop them.</summary>
        public static event Action<ReadOnlyArray<UID128>> NodesDeleted;

        /// <summary>
        /// May be called by any code to announce deletions; without subscribers it does nothing.
        /// </summary>
        public static void OnNodesDeleted(params UID128[] uids) => NodesDeleted?.Invoke(new ReadOnlyArray<UID128>(uids));

        public static Task<Node> GetAsync(UID128 uid) => REQ.New("nodes", uid).GetAsync<Node>();

        /// <summary>
        /// A null answer becomes an empty list.
        /// </summary>
        public static async Task<ReadOnlyArray<Node>> GetPinned() => new ReadOnlyArray<Node>(await REQ.New("nodes", "pinned").GetAsync<Node[]>() ?? new Node[0]);
        public static async Task<bool> IsPinned(UID128 uid) => await REQ.New("nodes", "pinned", uid).GetAsync<bool>();
        /// <summary>
        /// Pin and unpin use the same path, told apart by POST and DELETE.
        /// </summary>
        public static Task PinNode(UID128 uid) => REQ.New("nodes", "pinned", uid).PostAsync();
        public static Task UnpinNode(UID128 uid) => REQ.New("nodes", "pinned", uid).DeleteAsync();

        public static Task HideNodeAsync(UID128 uid) => REQ.New("nodes", "hidden", uid).PostAsync();
        /// <summary>
        /// page and pageSize go in the query string.
        /// </summary>
        public static Task<HiddenNodes> GetHiddenNodesAsync(int page, int pageSize) => REQ.New("nodes", "hidden").WithParameter("page", page).WithParameter("pageSize", pageSize).GetAsync<HiddenNodes>();

        public static void MarkNodeAsViewed(UID128 uid, bool markAsViewed = true, bool logAuditViewed = true)
        {
            // When both flags are false no request is sent at all.
            if (!markAsViewed && !logAuditViewed) return;
            // Fire and forget without a progress bar; the caller never sees a failure.
            _ = REQ.New("nodes", uid, "viewed").WithParameter("markAsViewed", markAsViewed).WithParameter("audit", logAuditViewed).WithoutProgressBar().PostAsync();
        }

        /// <summary>
        /// seconds is unsigned, so a negative duration cannot be passed.
        /// </summary>
        public static void MarkNodeAsViewedFor(UID128 uid, uint seconds)
            => _ = REQ.New("nodes", uid, "viewed-for").WithParameter("seconds", seconds).WithoutProgressBar().PostAsync();

        /// <summary>Sets the given fields of the node (an object whose properties are the fields).</summary>
        public static Task UpdateAsync(UID128 uid, object fields) => REQ.New("nodes", uid).WithBody(fields).PutAsync();

        /// <summary>
        /// The event is raised only after the server accepted the delete; a failed request throws
        /// before it.
        /// </summary>
        public static async Task Delete(UID128 uid)
        {
            await REQ.New("nodes", uid).DeleteAsync();
            OnNodesDeleted(uid);
        }

        /// <summary>For each node: neighbor type → edge type → count.</summary>
        public static Task<NodeNeighborsSummary> GetNodesNeighborsSummary(IEnumerable<UID128> uids) => REQ.New("nodes", "neighbors", "summary").WithBody(uids.ToArray()).PostAsync<NodeNeighborsSummary>();
        /// <summary>
        /// The single-node form sends a one-element batch.
        /// </summary>
        public static Task<NodeNeighborsSummary> GetNodeNeighborsSummary(UID128 uid) => GetNodesNeighborsSummary(new[] { uid });

        public static Task<ExpandResponseWithEdges> ExpandWithEdgesAsync(ExpandWithEdgesRequest request) => REQ.New("nodes", "expand").WithBody(request).PostAsync<ExpandResponseWithEdges>();

        public static Task<UID128[]> PathBetween(PathBetweenRequest request) => REQ.New("nodes", "path").WithBody(request).PostAsync<UID128[]>();
    }
}
