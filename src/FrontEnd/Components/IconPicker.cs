/*
 * Shows a square button that displays an emoji icon and lets the user pick another. Clicking opens
 * the emoji selector as a tooltip anchored to the button. A choice is drawn into the shared icon
 * element and passed to the change callback. Large enlarges the button and icon, and
 * ReplaceWithImage swaps the icon for an image.
 */
using Mosaik.Components;
using System;
using Tesserae;
using static H5.Core.dom;
using static Tesserae.UI;
using static TNT.T;

namespace Mosaik.FrontEnd.Components
{
    public class IconPicker : IComponent
    {
        public Emoji? Icon;

        private Icon iconContent;
        private Image image;
        private Button iconPickerBtn;

        public IconPicker(Emoji? icon, Action<Emoji> onChange)
        {
            Icon = icon;

            // Built even when no emoji is given, falling back to a default, so SetIcon always has
            // an element to update.
            iconContent = Icon(icon ?? Emoji.ClosedSwirl, TextSize.Medium);

            image = Image("").W(24).H(24).Contain();

            iconPickerBtn = Button("").Tooltip(t("Click to change icon")).W(42).H(42);
            if (icon.HasValue)
            {
                SetIcon(icon.Value);
            }
            else
            {
                iconPickerBtn.SetIcon(UIcons.NameBadgeSolid, "", TextSize.Small);
            }
            iconPickerBtn.OnClick(() =>
              {
                  EmojiSelector.ShowAsTooltip(iconPickerBtn.Render(), selected =>
                  {
                      SetIcon(selected);
                      onChange(selected);
                      iconPickerBtn.Tooltip(t("Click to change icon"));
                  });
              });
        }

        void SetIcon(Emoji selected)
        {
            iconContent.SetIcon(selected, TextSize.Medium);
            iconPickerBtn.ReplaceContent(iconContent);
        }

        public IconPicker Large()
        {
            iconPickerBtn.W(52).H(52);
            // Rebuilt from Icon at large size and shown, so it replaces any image set earlier by
            // ReplaceWithImage.
            iconContent = Icon(Icon ?? Emoji.ClosedSwirl, TextSize.Large);
            iconPickerBtn.ReplaceContent(iconContent);
            iconPickerBtn.Render().style.padding = "12px";
            // Resizing the image now keeps a later ReplaceWithImage in scale with the larger
            // button.
            image.W(32).H(32);
            return this;
        }


        public HTMLElement Render() => iconPickerBtn.Render();

        public void ReplaceWithImage(string url)
        {
            image.Source = url;
            iconPickerBtn.ReplaceContent(image);
        }
    }
}
