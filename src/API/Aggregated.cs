/*
 * Caches small per-node lookups so many views can ask for the same label or type without repeating
 * server calls. Labels and types are cached as Tasks, so a request still in flight is shared by
 * every caller, and a faulted Task is replaced on the next call. Labels set on the page answer
 * before anything fetched: _knownLabels for every label method, and _customLabels only for the
 * callback form. ClearCachedLabel drops every label, custom label and color/icon kept for a node.
 * Callback variants wrap the async methods and log or report failures instead of throwing, and all
 * state is static and shared by the whole page.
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
    /// <summary>
    /// Small facts about nodes (label, type, neighbors, counts) that many views ask for at once: each is asked of the
    /// server once and kept here, and the custom labels/colors a renderer worked out are kept beside them.
    /// </summary>
    public static class Aggregated
    {
        /// <summary>
        /// Keyed by node and label field, with a null field stored as empty, so one node can have a
        /// different cached label per field; the value is the request's Task, shared by concurrent
        /// callers.
        /// </summary>
        private static readonly Dictionary<(UID128, string), Task<string>> _labels = new Dictionary<(UID128, string), Task<string>>();
        /// <summary>
        /// One Task per node for its type, filled by GetNodeTypeAsync and, already completed, by
        /// GetNodesTypesAsync.
        /// </summary>
        private static readonly Dictionary<UID128, Task<string>> _types = new Dictionary<UID128, Task<string>>();
        /// <summary>
        /// Read only by GetNodeLabel with fallbackToCustomLabel and by TryGetCustomCachedLabel; the
        /// async label methods never look here.
        /// </summary>
        private static readonly Dictionary<UID128, string> _customLabels = new Dictionary<UID128, string>();
        /// <summary>
        /// Filled by SetCachedLabel; these win over any field's cached or fetched label whenever
        /// useCache is true.
        /// </summary>
        private static readonly Dictionary<UID128, string> _knownLabels = new Dictionary<UID128, string>();
        /// <summary>
        /// Cleared together with the labels by ClearCachedLabel.
        /// </summary>
        private static readonly Dictionary<UID128, (string color, string icon)> _customColorAndIcon = new Dictionary<UID128, (string, string)>();

        /// <summary>The value of the field `labelField` of the node (its label), cached per node and field unless useCache is false.</summary>
        public static Task<string> GetNodeLabelAsync(UID128 uid, string labelField, bool useCache = true)
        {
            // A null id never reaches the server; the answer is an already completed null.
            if (UID128.IsNull(uid)) return Task.FromResult<string>(null);
            var key = (uid, labelField ?? "");
            // A known label ignores labelField, so one label set for the node answers every field.
            if (useCache && _knownLabels.TryGetValue(uid, out var known)) return Task.FromResult(known);
            // A faulted Task is not reused, so a failed load is retried on the next call; a
            // pending or completed one is shared.
            if (useCache && _labels.TryGetValue(key, out var cached) && !cached.IsFaulted) return cached;
            var task = REQ.New("nodes", uid, "label").WithParameter("field", labelField ?? "").WithoutProgressBar().GetAsync();
            // Stored even when useCache is false, so such a call refreshes the cache for later
            // callers.
            _labels[key] = task;
            return task;
        }

        /// <summary>Calls onResult with the label once known; failures are logged and onResult is not called.</summary>
        public static void GetNodeLabel(UID128 uid, string labelField, Action<string> onResult, bool useCache = true, bool fallbackToCustomLabel = true)
        {
            if (UID128.IsNull(uid)) return;
            // The custom label is handed to onResult at once, before any request is made.
            if (fallbackToCustomLabel && _customLabels.TryGetValue(uid, out var custom)) { onResult(custom); return; }
            GetNodeLabelAsync(uid, labelField, useCache).ContinueWith(t =>
            {
                // A failure or cancellation is only logged, so a caller waiting on onResult gets
                // no signal.
                if (t.IsCompletedSuccessfully) onResult(t.Result);
                else H5.Core.dom.console.log("Label of " + uid + " not loaded", t.Exception?.InnerException?.Message);
            });
        }

        /// <summary>
        /// Answers a label for each distinct id that is cached or returned by one batched POST for
        /// the rest; ids the server leaves out are absent from the result.
        /// </summary>
        public static async Task<Dictionary<UID128, string>> GetMultipleNodeLabelsAsync(UID128[] uids, string labelField, bool useCache = true)
        {
            var result = new Dictionary<UID128, string>();
            var missing = new List<UID128>();
            // Distinct, so [A, A, B] asks about A and B once each.
            foreach (var uid in uids.Distinct())
            {
                // Only completed labels count here; an id whose single-label request is still
                // pending is fetched again in the batch.
                if (useCache && _knownLabels.TryGetValue(uid, out var known)) result[uid] = known;
                else if (useCache && _labels.TryGetValue((uid, labelField ?? ""), out var t) && t.IsCompletedSuccessfully) result[uid] = t.Result;
                else missing.Add(uid);
            }
            if (missing.Count > 0)
            {
                // The server answers keys as id text, which ByUID turns back into UID128; a null
                // answer gives an empty dictionary.
                var fetched = await REQ.New("nodes", "labels").WithParameter("field", labelField ?? "").WithBody(missing.ToArray()).WithoutProgressBar().PostAsync<Dictionary<string, string>>() is { } byText ? ByUID(byText) : new Dictionary<UID128, string>();
                foreach (var kv in fetched)
                {
                    result[kv.Key] = kv.Value;
                    // Batched results fill the same per-field cache that GetNodeLabelAsync reads,
                    // as completed Tasks.
                    _labels[(kv.Key, labelField ?? "")] = Task.FromResult(kv.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Forgets everything kept for the node except its type, so the next label request goes to
        /// the server.
        /// </summary>
        public static void ClearCachedLabel(UID128 uid)
        {
            // Keys are copied to an array first because the dictionary cannot be changed while it
            // is enumerated.
            foreach (var key in _labels.Keys.Where(k => k.Item1 == uid).ToArray()) _labels.Remove(key);
            _customLabels.Remove(uid);
            _knownLabels.Remove(uid);
            _customColorAndIcon.Remove(uid);
        }

        /// <summary>A label worked out on the page (e.g. by a custom renderer); it answers GetNodeLabel for the node until cleared.</summary>
        public static void SetCachedLabel(UID128 uid, string label) => _knownLabels[uid] = label;
        public static void SetCachedCustomLabel(UID128 uid, string label) => _customLabels[uid] = label;
        public static bool TryGetCustomCachedLabel(UID128 uid, out string label) => _customLabels.TryGetValue(uid, out label);
        public static void SetCachedCustomColorAndIcon(UID128 uid, string color, string icon) => _customColorAndIcon[uid] = (color, icon);
        /// <summary>
        /// When the node has no entry, found is false and both outputs are null, taken from the
        /// default tuple.
        /// </summary>
        public static bool TryGetCustomCachedColorAndIcon(UID128 uid, out string color, out string icon)
        {
            var found = _customColorAndIcon.TryGetValue(uid, out var v);
            color = v.color;
            icon = v.icon;
            return found;
        }

        public static Task<string> GetNodeTypeAsync(UID128 uid)
        {
            // Same rule as labels: pending and completed Tasks are shared, faulted ones are
            // replaced by a new request.
            if (_types.TryGetValue(uid, out var cached) && !cached.IsFaulted) return cached;
            var task = REQ.New("nodes", uid, "type").WithoutProgressBar().GetAsync();
            _types[uid] = task;
            return task;
        }

        /// <summary>
        /// onFailedToRetrieve may be null, in which case a failure is dropped without notice.
        /// </summary>
        public static void GetNodeType(UID128 uid, Action<string> onResult, Action onFailedToRetrieve = null)
        {
            GetNodeTypeAsync(uid).ContinueWith(t =>
            {
                if (t.IsCompletedSuccessfully) onResult(t.Result);
                else onFailedToRetrieve?.Invoke();
            });
        }

        // Ids are the keys of the JSON objects the server answers.
        private static Dictionary<UID128, string> ByUID(Dictionary<string, string> byText) => byText.ToDictionary(kv => new UID128(kv.Key), kv => kv.Value);

        /// <summary>The type of each node.</summary>
        public static async Task<Dictionary<UID128, string>> GetNodesTypesAsync(IEnumerable<UID128> uids)
        {
            // A null sequence counts as empty, and an empty one returns at once without a request.
            var list = uids?.Distinct().ToArray() ?? new UID128[0];
            if (list.Length == 0) return new Dictionary<UID128, string>();
            var types = await REQ.New("nodes", "types").WithBody(list).WithoutProgressBar().PostAsync<Dictionary<string, string>>() is { } byText ? ByUID(byText) : new Dictionary<UID128, string>();
            // Each answered type is cached as a completed Task, replacing any entry, so later
            // GetNodeTypeAsync calls need no request.
            foreach (var kv in types) _types[kv.Key] = Task.FromResult(kv.Value);
            return types;
        }

        /// <summary>
        /// Takes all outgoing neighbors through Query, filtered by the node types and by the one
        /// edge type when given; a null answer becomes an empty array.
        /// </summary>
        public static async Task<ReadOnlyArray<UID128>> GetNodeNeighborsAsync(UID128 uid, string[] nodeTypes, string edgeType)
            => new ReadOnlyArray<UID128>((await Query.StartAt(uid).Out(nodeTypes, edgeType is null ? null : new[] { edgeType }).TakeAll().GetUIDsAsync())?.UIDs ?? new UID128[0]);

        /// <summary>
        /// Wraps the single node type in an array, passing null through unchanged.
        /// </summary>
        public static Task<ReadOnlyArray<UID128>> GetNodeNeighborsAsync(UID128 uid, string nodeType, string edgeType)
            => GetNodeNeighborsAsync(uid, nodeType is null ? null : new[] { nodeType }, edgeType);

        /// <summary>
        /// A failure is only logged; onResult is then never called.
        /// </summary>
        public static void GetNodeNeighbors(UID128 uid, string nodeType, string edgeType, Action<ReadOnlyArray<UID128>> onResult)
        {
            GetNodeNeighborsAsync(uid, nodeType, edgeType).ContinueWith(t =>
            {
                if (t.IsCompletedSuccessfully) onResult(t.Result);
                else H5.Core.dom.console.log("Neighbors of " + uid + " not loaded", t.Exception?.InnerException?.Message);
            });
        }

        /// <summary>
        /// Counts by loading every neighbor id, so it costs as much as GetNodeNeighborsAsync.
        /// </summary>
        public static async Task<int> GetNeighborCountAsync(UID128 uid, string nodeType, string edgeType)
            => (await GetNodeNeighborsAsync(uid, nodeType, edgeType)).Count;

        /// <summary>
        /// Asked anew every time; edge counts are not cached.
        /// </summary>
        public static Task<int> GetNodeEdgeCountAsync(UID128 uid) => REQ.New("nodes", uid, "edges", "count").WithoutProgressBar().GetAsync<int>();

        public static Task<FilePagesResponse> GetFilePagesCountAsync(UID128 uid) => REQ.New("files", "file", uid, "pages").WithoutProgressBar().GetAsync<FilePagesResponse>();

        /// <summary>What the user did (opened a result, used a feature), counted by the server for ranking.</summary>
        public static class UserSignals
        {
            /// <summary>
            /// Fire and forget: the Task is discarded, so the caller never sees a failure; the
            /// signal's enum name is the path segment.
            /// </summary>
            public static void LogUserSignal(Signals signal, int count = 1)
                => _ = REQ.New("signals", signal.ToString()).WithParameter("count", count).WithoutProgressBar().PostAsync();

            /// <summary>
            /// A null node type is sent as an empty path segment.
            /// </summary>
            public static void LogOpenedResult(string nodeType)
                => _ = REQ.New("signals", "opened", nodeType ?? "").WithoutProgressBar().PostAsync();
        }
    }
}
