using static H5.Core.dom;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Components
{
    /// <summary>
    /// Container for thumbnails; images appear in the order they are added.
    /// </summary>
    public class ThumbnailGalery : IComponent
    {
        private readonly HTMLElement _container;
    
        public ThumbnailGalery()
        {
            _container = Div(@_("card-thumbnail-gallery")); 
        }

        /**
         * <summary>
         * Appends an image to the galery, making it part
         * of it and applying formatting and whatnot.
         * </summary>
         */
        public void AddImage(HTMLElement image)
        {
           // Every image added gets the card-thumbnail class, so the gallery's styling applies to
           // it.
           image.classList.add("card-thumbnail");

           _container
               .appendChild(image);
        }

        public HTMLElement Render() => _container;

    }
}
