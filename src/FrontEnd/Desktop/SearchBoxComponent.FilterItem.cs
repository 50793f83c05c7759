using Mosaik.Schema;
using Tesserae;
using UID;
using static H5.Core.dom;

namespace Mosaik.FrontEnd.Desktop
{
    public partial class SearchBoxComponent
    {
        /// <summary>A filter chip in the search box: the node it filters by and the node it relates the search to.</summary>
        private class FilterItem : IComponent
        {
            private readonly IComponent _content;

            public Node Node { get; }
            public UID128 RelatedUID { get; }
            /// <summary>The filter's name, as typed to find it.</summary>
            public string Text => Node?.GetString("Name") ?? (_content.Render().textContent ?? "").Trim();

            public FilterItem(IComponent content, Node node, UID128 relatedUID)
            {
                _content = content;
                Node = node;
                RelatedUID = relatedUID;
            }

            public HTMLElement Render() => _content.Render();
        }
    }
}
