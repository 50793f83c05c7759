using System.Threading.Tasks;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Components
{
    public static class CustomSearchRenderer
    {
        /// <summary>The results of a given search request, without a search box of their own.</summary>
        public static Task<IComponent> RenderSearchAreaContent(SearchRequest request)
        {
            IComponent area = new SearchArea(false).NoSearchBox().SearchFor(request);
            return Task.FromResult(area);
        }
    }
}
