/*
 * Declares the signature for fetching one cancellable page of search hits.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mosaik.Helpers
{
    internal delegate Task<SearchHitsPage> PageOfResultsFetcher(int pageNumber, int pageSize, CancellationToken cancellationToken);
}
