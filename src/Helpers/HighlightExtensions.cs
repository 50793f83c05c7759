using Tesserae;
using static H5.Core.es5;

namespace Mosaik.Helpers
{
    public static class HighlightExtensions
    {
        /// <summary>Marks the text of the component that the pattern matches (see SearchRenderer.HighlightComponent).</summary>
        public static T HighlightComponent<T>(this T component, RegExp highlighter) where T : IComponent
        {
            SearchRenderer.HighlightComponent(component, highlighter);
            return component;
        }
    }
}
