using GraphDB.Schema;
using Mosaik.Schema;

namespace Mosaik.FrontEnd.Desktop
{
    public partial class SearchBoxComponent
    {
        /// <summary>An outside search provider (a search template command) the box searches with instead of the workspace.</summary>
        private class SearchTemplateProvider
        {
            public Node Node { get; }
            public KnownSearchProviders KnownProvider { get; }

            public SearchTemplateProvider(Node node, KnownSearchProviders knownProvider)
            {
                Node = node;
                KnownProvider = knownProvider;
            }
        }
    }
}
