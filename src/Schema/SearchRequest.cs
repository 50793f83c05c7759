using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Tesserae;
using UID;

namespace Mosaik.Schema
{
    /// <summary>
    /// A search as the client sends it: the query text, the facets that narrow it (node types,
    /// time ranges, related nodes, field values), the scope (target and excluded nodes or a graph
    /// query) and how to rank. Setters return the request so calls chain.
    /// </summary>
    public class SearchRequest
    {
        /// <summary>Node types left out of every search unless asked for; set from the workspace settings.</summary>
        public static string[] DefaultIgnoreTypes { get; set; } = new string[0];
        /// <summary>Node types offered as related-node facets; set from the workspace settings.</summary>
        public static string[] FacetsTypesDefault { get; set; } = new string[0];

        public SearchRequest() { }

        public SearchRequest(string query)
        {
            Query = new SearchQuery { Value = query ?? "" };
        }

        public SearchRequest(string[] terms) : this(string.Join(" ", terms ?? new string[0])) { }

        public SearchQuery Query { get; set; }
        public UID128 SearchId { get; set; }
        public TokenMode TokenMode { get; set; }
        public string CurrentPartialToken { get; set; }

        /// <summary>Types chosen in the type facet.</summary>
        public List<string> TypesFacet { get; set; } = new List<string>();
        /// <summary>Types the search is limited to before facets apply (hidden from the facet list).</summary>
        public List<string> BeforeTypesFacet { get; set; } = new List<string>();
        public Dictionary<string, TimeFacet> TimeFacets { get; set; } = new Dictionary<string, TimeFacet>();
        /// <summary>Keyed "Related." + node type.</summary>
        public Dictionary<string, RelatedFacet[]> RelatedFacets { get; set; } = new Dictionary<string, RelatedFacet[]>();
        /// <summary>Keyed "NodeType.Field".</summary>
        public Dictionary<string, ValueFacet[]> ValueFacets { get; set; } = new Dictionary<string, ValueFacet[]>();

        /// <summary>Nodes picked as filters in the search box, by UID.</summary>
        public Dictionary<UID128, Node> Filters { get; set; } = new Dictionary<UID128, Node>();

        public ReadOnlyArray<UID128> TargetUIDs { get; set; }
        public ReadOnlyArray<UID128> ExcludeUIDs { get; set; }
        /// <summary>A graph query (built with API.Query) whose result the search is limited to.</summary>
        public object TargetQuery { get; set; }
        /// <summary>A graph query whose result is left out of the search.</summary>
        public object ExcludeQuery { get; set; }
        public object PreMergeTargetQuery { get; set; }
        public object SortQuery { get; set; }
        public bool MergeRelated { get; set; }
        public bool ExpandRelated { get; set; }

        public SortModeEnum SortMode { get; set; } = SortModeEnum.Relevance;
        public SimilarityRanking SimilarityRanking { get; set; }
        public VectorSearchMode VectorSearchMode { get; set; }
        public string[] VectorSearchTypes { get; set; }
        /// <summary>Nodes that the server found by vector search, so the results can mark them.</summary>
        public UID128[] VectorSearchResults { get; set; }
        public int? Fuzziness { get; set; }

        /// <summary>Set when the scope is known to be empty, so the search shows "no results" without asking the server.</summary>
        public bool IsMarkedAsNoResults { get; set; }

        public SearchRequest WithQuery(string query, bool typing = false)
        {
            Query = new SearchQuery { Value = query ?? "" };
            TokenMode = typing ? TokenMode.Typing : TokenMode.Complete;
            return this;
        }

        public SearchRequest WithSortMode(SortModeEnum sortMode)
        {
            SortMode = sortMode;
            return this;
        }

        public SearchRequest WithTargetQuery(object query)
        {
            TargetQuery = query;
            return this;
        }

        public SearchRequest WithExcludeQuery(object query)
        {
            ExcludeQuery = query;
            return this;
        }

        public SearchRequest WithTargetUIDs(IEnumerable<UID128> uids)
        {
            TargetUIDs = uids is null ? null : new ReadOnlyArray<UID128>(uids);
            return this;
        }

        public SearchRequest WithExcludeUIDs(IEnumerable<UID128> uids)
        {
            ExcludeUIDs = uids is null ? null : new ReadOnlyArray<UID128>(uids);
            return this;
        }

        public SearchRequest WithSimilarityRanking(SimilarityRanking ranking)
        {
            SimilarityRanking = ranking;
            return this;
        }

        public SearchRequest MarkAsNoResultsIf(bool noResults)
        {
            IsMarkedAsNoResults = noResults;
            return this;
        }

        public SearchRequest SetBeforeTypesFacet(params string[] nodeTypes)
        {
            BeforeTypesFacet = (nodeTypes ?? new string[0]).Where(t => !string.IsNullOrEmpty(t)).Distinct().ToList();
            return this;
        }

        public SearchRequest SetBeforeTypesFacet(IEnumerable<string> nodeTypes) => SetBeforeTypesFacet(nodeTypes?.ToArray());

        /// <summary>Limits the search to these types and clears the type facet.</summary>
        public SearchRequest SetOnlyTypes(IEnumerable<string> nodeTypes)
        {
            TypesFacet = new List<string>();
            return SetBeforeTypesFacet(nodeTypes);
        }

        public SearchRequest SetTypesFacet(IEnumerable<string> nodeTypes)
        {
            TypesFacet = (nodeTypes ?? Enumerable.Empty<string>()).Distinct().ToList();
            return this;
        }

        public SearchRequest SetTimeFacet(string key, DateTimeOffset from, DateTimeOffset to, bool applyBefore = false)
        {
            TimeFacets[key] = new TimeFacet { From = from.ToString("o"), To = to.ToString("o"), ApplyBefore = applyBefore };
            return this;
        }

        /// <summary>A time range on the nodes' own Timestamp.</summary>
        public SearchRequest SetTimestampFacet(DateTimeOffset from, DateTimeOffset to) => SetTimeFacet("Timestamp", from, to, applyBefore: true);

        public SearchRequest SetRelatedFacet(string nodeType, UID128 uid, bool invertedBehavior = false, bool applyBefore = false)
            => SetRelatedFacet(nodeType, new[] { uid }, invertedBehavior, applyBefore);

        public SearchRequest SetRelatedFacet(string nodeType, IEnumerable<UID128> uids, bool invertedBehavior = false, bool applyBefore = true)
        {
            var key = nodeType.StartsWith("Related.") ? nodeType : "Related." + nodeType;
            var added = (uids ?? Enumerable.Empty<UID128>()).Where(u => !UID128.IsNull(u))
                .Select(u => new RelatedFacet { UID = u, InvertedBehaviour = invertedBehavior, ApplyBefore = applyBefore });
            var existing = RelatedFacets.TryGetValue(key, out var e) ? e : new RelatedFacet[0];
            RelatedFacets[key] = existing.Where(x => !added.Any(a => a.UID == x.UID)).Concat(added).ToArray();
            return this;
        }

        /// <summary>hideResultsFacet: applied before the search and not shown as a facet. allowRanking is kept for callers; ranking is unaffected.</summary>
        public SearchRequest SetRelatedFacet(string nodeType, IEnumerable<UID128> uids, bool? hideResultsFacet, bool? allowRanking = null)
            => SetRelatedFacet(nodeType, uids, false, hideResultsFacet ?? true);

        /// <summary>Sets the values to keep (or, inverted, to leave out) for the key; the other kind already set stays.</summary>
        public SearchRequest SetValueFacet(string key, bool keepOtherTypes, bool invertedBehaviour, bool applyBefore, params string[] values)
        {
            var other = ValueFacets.TryGetValue(key, out var e) ? e.Where(x => x.InvertedBehaviour != invertedBehaviour) : new ValueFacet[0];
            ValueFacets[key] = other.Concat((values ?? new string[0]).Distinct()
                .Select(v => new ValueFacet { Value = v, KeepOtherTypes = keepOtherTypes, InvertedBehaviour = invertedBehaviour, ApplyBefore = applyBefore }))
                .ToArray();
            return this;
        }

        // The same facet, named as other callers name its switches.
        public SearchRequest SetValueFacet(string key, bool? isExclude = null, bool? hideResultsFacet = null, bool? allowRanking = null, string[] values = null)
            => SetValueFacet(key, true, isExclude ?? false, hideResultsFacet ?? true, values);

        public SearchRequest SetValueFacet(string key, bool invert, bool or, bool? specifyAllPossibleValues, params string[] values)
            => SetValueFacet(key, or, invert, specifyAllPossibleValues ?? true, values);

        public SearchRequest SetValueFacet(string key, bool? allowMultiple, bool updateHits, bool updateFacetCounts, params string[] values)
            => SetValueFacet(key, allowMultiple ?? false, false, !updateFacetCounts, values);

        // or: the hits may have other values, these left out (an organization's Files tab leaves out the mail and calendar types); false: only these (its Emails tab).
        public SearchRequest SetValueFacet(string key, bool? show, bool? or, bool collapsed, params string[] values)
            => SetValueFacet(key, or ?? false, or ?? false, !(show ?? true), values);

        /// <summary>Drops the chosen (not the applied-before) facets whose keys are hidden.</summary>
        public void ClearHiddenFacets(ISet<string> hiddenKeys)
        {
            if (hiddenKeys is null) return;
            foreach (var key in hiddenKeys)
            {
                if (key == "Type") TypesFacet = new List<string>();
                if (TimeFacets.TryGetValue(key, out var tf) && !tf.ApplyBefore) TimeFacets.Remove(key);
                if (RelatedFacets.TryGetValue(key, out var rf)) RelatedFacets[key] = rf.Where(f => f.ApplyBefore).ToArray();
                if (ValueFacets.TryGetValue(key, out var vf)) ValueFacets[key] = vf.Where(f => f.ApplyBefore).ToArray();
                // A facet whose values were all chosen ones is dropped: an empty list keeps none.
                if (vf?.Length > 0 && ValueFacets[key].Length == 0) ValueFacets.Remove(key);
            }
        }

        public bool HasSameFacetsAs(SearchRequest other)
        {
            if (other is null) return false;
            return JsonConvert.SerializeObject(FacetsOnly(this)) == JsonConvert.SerializeObject(FacetsOnly(other));
        }

        private static object FacetsOnly(SearchRequest r) => new
        {
            Types = (r.TypesFacet ?? new List<string>()).OrderBy(t => t).ToArray(),
            Time = (r.TimeFacets ?? new Dictionary<string, TimeFacet>()).OrderBy(kv => kv.Key).ToArray(),
            Related = (r.RelatedFacets ?? new Dictionary<string, RelatedFacet[]>()).Where(kv => kv.Value.Length > 0).OrderBy(kv => kv.Key).ToArray(),
            Values = (r.ValueFacets ?? new Dictionary<string, ValueFacet[]>()).Where(kv => kv.Value.Length > 0).OrderBy(kv => kv.Key).ToArray(),
        };

        /// <summary>Takes the facets, scope and ranking of a saved search, keeping this request's query.</summary>
        public void MergeFromSaved(SearchRequest saved)
        {
            if (saved is null) return;
            var copy = saved.Clone();
            BeforeTypesFacet = copy.BeforeTypesFacet;
            TypesFacet = copy.TypesFacet;
            TimeFacets = copy.TimeFacets;
            RelatedFacets = copy.RelatedFacets;
            ValueFacets = copy.ValueFacets;
            TargetUIDs ??= copy.TargetUIDs;
            ExcludeUIDs ??= copy.ExcludeUIDs;
            TargetQuery ??= copy.TargetQuery;
            ExcludeQuery ??= copy.ExcludeQuery;
            SortMode = copy.SortMode;
        }

        public SearchRequest Clone() => JsonConvert.DeserializeObject<SearchRequest>(JsonConvert.SerializeObject(this));

        public override bool Equals(object obj) => obj is SearchRequest other && JsonConvert.SerializeObject(this) == JsonConvert.SerializeObject(other);

        public override int GetHashCode() => JsonConvert.SerializeObject(this).GetHashCode();

        /// <summary>
        /// The query part of a search address, starting with '?': "query" holds the text and, when
        /// the request holds more than its text, "request" the whole request as JSON, both
        /// URI-encoded. FromParameters reads it back.
        /// </summary>
        public string ToURIQuery()
        {
            var text = Query?.Value ?? "";
            var uri = "?query=" + Uri.EscapeDataString(text);
            // A request that is only its text needs nothing more.
            if (Equals(new SearchRequest(text))) return uri;
            var json = JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return uri + "&request=" + Uri.EscapeDataString(json);
        }

        public static SearchRequest FromParameters(Parameters state)
        {
            SearchRequest request = null;
            if (state != null && state.TryGetValue("request", out var json) && !string.IsNullOrWhiteSpace(json))
            {
                try { request = JsonConvert.DeserializeObject<SearchRequest>(json); }
                catch (JsonException) { request = null; }
            }
            request ??= new SearchRequest("");
            if (state != null && state.TryGetValue("query", out var text))
            {
                request.Query ??= new SearchQuery();
                request.Query.Value = text ?? "";
            }
            request.Query ??= new SearchQuery { Value = "" };
            return request;
        }
    }
}
