using System.Threading.Tasks;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Components
{
    /// <summary>
    /// A custom rendering control suitable for creating new types of cards to display UI content for nodes
    /// </summary>
    public interface INodeRenderer : INodeStyle
    {
        /// <summary>
        /// Renderers a streamlined view comprised of just the node title and some main content, if available, for reuse when browsing the content of a node
        /// </summary>
        CardContent CompactView(Node node);

        /// <summary>
        /// Renderers the card view not part of feed cards
        /// </summary>
        Task<CardContent> PreviewAsync(Node node, Parameters parameters);

        /// <summary>
        /// Renderers the ful view of the card within its full content page
        /// </summary>
        Task<IComponent> ViewAsync(Node node, Parameters parameters);
    }

    /// <summary>
    /// A renderer that also supports the review mode.
    /// </summary>
    public interface INodeReviewRenderer : INodeRenderer
    {
        /// <summary>
        /// Renderers the review mode of a node
        /// </summary>
        Task<IComponent> ReviewAsync(Node node);
    }

    /// <summary>
    /// A searchable task component that can be turned into an allowable-app toggle.
    /// </summary>
    internal interface ISearchableTask : IComponent
    {
        string DisplayName { get; set; }
        void ChangeToAllowableAppToggle();
    }
}
