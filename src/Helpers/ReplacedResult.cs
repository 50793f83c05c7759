/*
 * Pairs a content component with a title and an icon, and renders as the content alone. The title
 * and icon can come from a RenderedSearchResult, either with that result kept as the content or
 * with another component standing in for it.
 */
using H5.Core;
using Tesserae;
using static H5.Core.dom;

namespace Mosaik.Helpers
{
    public class ReplacedResult : IComponent
    {
        private readonly IComponent _wrappedContent;
        private readonly IComponent _title;
        private readonly IComponent _icon;

        public ReplacedResult(IComponent content, IComponent title, IComponent icon)
        {
            _wrappedContent = content;
            _title = title;
            _icon = icon;
        }

        public ReplacedResult(RenderedSearchResult renderedSearchResult)
        {
            _wrappedContent = renderedSearchResult;
            _title = renderedSearchResult._title;
            _icon = renderedSearchResult._icon;
        }

        /// <summary>
        /// Swaps the displayed content while keeping the title and icon of the given search result.
        /// </summary>
        public ReplacedResult(IComponent wrappedContent, RenderedSearchResult renderedSearchResult)
        {
            _wrappedContent = wrappedContent;
            _title = renderedSearchResult._title;
            _icon = renderedSearchResult._icon;
        }

        public IComponent Content
        {
            get => _wrappedContent;
        }

        public IComponent Title
        {
            get => _title;
        }

        public IComponent Icon
        {
            get => _icon;
        }
        /// <summary>
        /// Title and Icon are not rendered here.
        /// </summary>
        public HTMLElement Render() => Content.Render();

    }
}
