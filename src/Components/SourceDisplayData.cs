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

        /// <summary>The source's own logo, whatever picture the settings give it in Image.</summary>
        internal string SourceImage { get; set; }

        /// <summary>
        /// A non-blank Image takes precedence over Icon. With neither, an empty component is
        /// returned. The contain and cover flags are independent, so both may be applied.
        /// In a space command the image is fit whole into the command's small square. Without
        /// the profile image, a picture set for the source in the settings gives way to the
        /// source's own logo. With colorNonIcons an image is painted in one colour as an icon is:
        /// the text colour of a primary background when it sits on one, else the text colour
        /// around it.
        /// </summary>
        public IComponent IconOrImageCompoinent(bool contain = false, bool cover = false, bool inSpaceCommand = false, bool showProfileImage = true, bool onBackground = true, bool colorNonIcons = false) {
            if (!showProfileImage) {
                return new SourceDisplayData { Image = SourceImage, Icon = Icon }.IconOrImageCompoinent(contain, cover, inSpaceCommand, true, onBackground, colorNonIcons);
            }
            if (string.IsNullOrWhiteSpace(Image) ) {
                return string.IsNullOrWhiteSpace(Icon) ? Tesserae.UI.Empty() : Tesserae.UI.Icon(Icon);
            }

            if (colorNonIcons) {
                var painted = H5.Core.dom.document.createElement("div");
                painted.style.setProperty("-webkit-mask", $"url(\"{Image}\") center / contain no-repeat");
                painted.style.setProperty("mask", $"url(\"{Image}\") center / contain no-repeat");
                painted.style.backgroundColor = onBackground ? "var(--tss-primary-foreground-color)" : "currentColor";
                return Tesserae.UI.Raw(painted);
            }

            var img = Tesserae.UI.Image(Image);
            if (contain) img.Contain();
            if (inSpaceCommand) img.Contain();
            if (cover) img.Cover();
            return img;
        }
    }
}
