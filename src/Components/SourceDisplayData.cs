using Mosaik.Components;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.Components {
    /// <summary>
    /// Display info for a source: a name plus an image or an icon.
    /// </summary>
    public class SourceDisplayData {
        public string DisplayName { get; set; }

        public string Image { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// A non-blank Image takes precedence over Icon. With neither, an empty component is
        /// returned. The contain and cover flags are independent, so both may be applied.
        /// </summary>
        public IComponent IconOrImageCompoinent(bool contain = false, bool cover = false) {
            if (string.IsNullOrWhiteSpace(Image) ) {
                return string.IsNullOrWhiteSpace(Icon) ? Tesserae.UI.Empty() : Tesserae.UI.Icon(Icon);
            }

            var img = Tesserae.UI.Image(Image);
            if (contain) img.Contain();
            if (cover) img.Cover();
            return img;
        }
    }
}
