/*
 * Builds homepage pieces from Tesserae's static UI helpers: shortcut buttons that follow a link or
 * run a callback, optionally inside a card, plus sections, wrappers and a separator. Disabled
 * restyles the rendered element of a shortcut that is already built and returns that same
 * instance, so it can wrap a Shortcut call inline. Section places such shortcuts in a wrapping row
 * beside a title column.
 */
using H5;
using H5.Core;
using System;
using System.Collections.Generic;
using static Tesserae.UI;
using static TNT.T;
using Tesserae;

namespace Mosaik.Components
{
    public static class HomepageComponents
    {

        public static IComponent Shortcut(string name, string icon, string href, bool asCard = false)
        {
            // In card mode the padded link goes inside a Card. Otherwise the padded link is
            // returned directly, so both modes share the same inner button.
            if (asCard)
            {
                return Card(Link(href, Button(name).SetIcon(icon).Ellipsis()).P(8));
            }
            else {
                return Link(href, Button(name).SetIcon(icon).Ellipsis()).P(8);
            }
        }


        public static IComponent Shortcut(string name, UIcons icon, string href, bool asCard = false)
        {
            if (asCard)
            {
                return Card(Link(href, Button(name).SetIcon(icon).Ellipsis()).P(8));
            }
            else
            {
                return Link(href, Button(name).SetIcon(icon).Ellipsis()).P(8);
            }
        }

        public static IComponent Shortcut(string name, UIcons icon, Action onClick, bool asCard = false)
        {
            if (asCard)
            {
                // In card mode the click handler is attached to the Card, not to the button.
                // Otherwise it is attached to the button itself.
                return Card(Button(name).SetIcon(icon).Ellipsis().P(8)).OnClick(() => onClick());
            }
            else
            {
                return Button(name).SetIcon(icon).Ellipsis().P(8).OnClick(() => onClick());
            }
        }

        public static IComponent Disabled(IComponent shortcut)
        {
            // For a Card, the style is applied to its first child element, the wrapped shortcut,
            // rather than to the card. Any other component is styled on its own rendered element.
            var raw_element =
                    shortcut is Card card ? (H5.Core.dom.HTMLElement)card.Render().firstElementChild : shortcut.Render();

            raw_element.style.background = "var(--tss-secondary-background-color)";
            raw_element.title = t("Feature in development, will be available in a future update");

            return shortcut;
        }

        public static IComponent Section(string title, string description, params IComponent[] children)
        {
            // The title must not be null, because ToUpper is called on it. The left column is
            // fixed at 300px and cannot be resized.
            return UI.SplitView().NotResizable().LeftIsSmaller(300.px(), null)
                    .PT(8).PB(8)
                    .Left(Stack().S().Children(
                        TextBlock(title.ToUpper()).SemiBold().Primary(),
                        TextBlock(description).Secondary().XSmall().PT(8)
                    ))
                    .Right(HStack().AlignItemsCenter().Wrap().Children(children));
        }

        public static IComponent ScrollableWrap(IComponent content) => BackgroundArea(Card(ScrollBar.InvisibleScroll(content)).S()).P(16).S();

        public static IComponent Wrap(IComponent content) => BackgroundArea(Card(content).P(32)).S();

        public static IComponent Sep() => HorizontalSeparator(Raw());
    }
}
