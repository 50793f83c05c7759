using System.Collections.Generic;

namespace Mosaik
{
    public static class RouteQueryExtensions
    {
        /// <summary>The route with the query parameters added (see DefaultRoutes.WithQueryParams).</summary>
        public static string WithQueryParams(this string url, Dictionary<string, string> queryParams) => DefaultRoutes.WithQueryParams(url, queryParams);
    }
}
