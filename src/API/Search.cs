using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    /// <summary>Searches (POST search[/endpoint...]) and the saved facet filters.</summary>
    public static class Search
    {
        /// <summary>The extra path that searches inside one space (or, with no space, names the kind of endpoint).</summary>
        public static string[] SpacesSearchEndpoint(UID128 spaceUID = default) => UID128.IsNull(spaceUID) ? new[] { "space" } : new[] { "space", spaceUID.ToString() };

        /// <summary>Headers telling the server which cached query a follow-up request (facets, next page) belongs to.</summary>
        public static Dictionary<string, string> GetSearchHeaders(UID128 cachedQueryUID)
            => UID128.IsNull(cachedQueryUID) ? new Dictionary<string, string>() : new Dictionary<string, string> { ["X-Cached-Query"] = cachedQueryUID.ToString() };

        public static Task<SearchResult> GetAsync(SearchRequest request, int page, int pageSize, UID128 cachedQueryUID = default, string[] schemaEndpoints = null, CancellationToken cancellationToken = default)
            => REQ.New("search").AppendPath(schemaEndpoints ?? new string[0])
                  .WithParameter("page", page).WithParameter("pageSize", pageSize)
                  .WithHeaders(GetSearchHeaders(cachedQueryUID))
                  .WithBody(request).WithCancellationToken(cancellationToken)
                  .PostAsync<SearchResult>();

        /// <summary>Results from..from+count of the request, as a quick search (autocomplete).</summary>
        public static Task<SearchResult> SearchAsync(SearchRequest request, int from, int count, CancellationToken cancellationToken = default)
            => GetAsync(request, count > 0 ? from / count + 1 : 1, count, default, null, cancellationToken);

        public static Task RecordView(UID128 uid, string searchQueryUID) => REQ.New("search", "clickedthrough", uid, searchQueryUID).WithoutProgressBar().PostAsync();

        public static async Task<SavedFacet[]> ListSavedFacets() => await REQ.New("search", "facets", "saved").GetAsync<SavedFacet[]>() ?? new SavedFacet[0];
        public static Task SaveFacet(string name, string json) => REQ.New("search", "facets", "saved").WithParameter("name", name).WithBody(json).PostAsync();
        public static Task DeleteSavedFacet(UID128 uid) => REQ.New("search", "facets", "saved", uid).DeleteAsync();
    }
}
