/*
 * Wraps a search hit so review actions can treat it as an item. The node comes from the hit, and
 * both the label and the small card use the style registered for that node's type.
 */
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Components
{
    /// <summary>A search hit as an item that review actions act on.</summary>
    public class ReviewSearchItem : IReviewItem
    {
        public ReviewSearchItem(SearchHit searchHit)
        {
            SearchHit = searchHit;
        }

        public SearchHit SearchHit { get; }
        public Node Node => SearchHit.Node;

        /// <summary>
        /// The label is read from the field that the node type's style names as its label field.
        /// </summary>
        public string Label => Labels.Get(Node, NodeRenderer.GetStyle(Node.Type).LabelField);

        public IComponent Render() => new TinyNodeCard(Node, NodeRenderer.GetStyle(Node.Type), doNotWrapInLink: true);
    }
}
