// Stand-in for the Tesserae UI library: the fluent extension methods on components (sizes, spacing, text, flex, classes, visibility).
using System;
using System.Globalization;
using H5;
using static H5.Core.dom;

namespace Tesserae
{
    public static partial class UI
    {
        private static string N(double v) => v.ToString(CultureInfo.InvariantCulture) + "px";
        private static string U(UnitSize u) => u?.ToString() ?? "";
        private static T Css<T>(T c, string prop, string value) where T : IComponent { TssDom.Css(c.Render(), prop, value); return c; }

        // Sizes
        public static T W<T>(this T c, double px) where T : IComponent => Css(c, "width", N(px));
        public static T W<T>(this T c, UnitSize u) where T : IComponent => Css(c, "width", U(u));
        public static T H<T>(this T c, double px) where T : IComponent => Css(c, "height", N(px));
        public static T H<T>(this T c, UnitSize u) where T : IComponent => Css(c, "height", U(u));
        public static T Width<T>(this T c, UnitSize u) where T : IComponent => Css(c, "width", U(u));
        public static T Height<T>(this T c, UnitSize u) where T : IComponent => Css(c, "height", U(u));
        public static T WS<T>(this T c) where T : IComponent => Css(c, "width", "100%");
        public static T HS<T>(this T c) where T : IComponent => Css(c, "height", "100%");
        public static T S<T>(this T c) where T : IComponent => c.WS().HS();
        public static T WidthStretch<T>(this T c) where T : IComponent => c.WS();
        public static T HeightStretch<T>(this T c) where T : IComponent => c.HS();
        public static T HeightAuto<T>(this T c) where T : IComponent => Css(c, "height", "auto");
        public static T WidthAuto<T>(this T c) where T : IComponent => Css(c, "width", "auto");
        public static T MaxWidth<T>(this T c, UnitSize u) where T : IComponent => Css(c, "max-width", U(u));
        public static T MaxWidth<T>(this T c, double px) where T : IComponent => Css(c, "max-width", N(px));
        public static T MinWidth<T>(this T c, UnitSize u) where T : IComponent => Css(c, "min-width", U(u));
        public static T MinWidth<T>(this T c, double px) where T : IComponent => Css(c, "min-width", N(px));
        public static T MaxHeight<T>(this T c, UnitSize u) where T : IComponent => Css(c, "max-height", U(u));
        public static T MaxHeight<T>(this T c, double px) where T : IComponent => Css(c, "max-height", N(px));
        public static T MinHeight<T>(this T c, UnitSize u) where T : IComponent => Css(c, "min-height", U(u));
        public static T MinHeight<T>(this T c, double px) where T : IComponent => Css(c, "min-height", N(px));
        public static T Grow<T>(this T c, int grow = 1) where T : IComponent => Css(c, "flex-grow", grow.ToString());
        public static T Shrink<T>(this T c) where T : IComponent => Css(c, "flex-shrink", "1");
        public static T NoShrink<T>(this T c) where T : IComponent => Css(c, "flex-shrink", "0");
        public static T NoMinSize<T>(this T c) where T : IComponent { Css(c, "min-width", "0"); return Css(c, "min-height", "0"); }

        // Padding and margin
        public static T P<T>(this T c, double px) where T : IComponent => Css(c, "padding", N(px));
        public static T P<T>(this T c, UnitSize u) where T : IComponent => Css(c, "padding", U(u));
        public static T P<T>(this T c, double vertical, double horizontal) where T : IComponent => Css(c, "padding", N(vertical) + " " + N(horizontal));
        public static T PL<T>(this T c, double px) where T : IComponent => Css(c, "padding-left", N(px));
        public static T PL<T>(this T c, UnitSize u) where T : IComponent => Css(c, "padding-left", U(u));
        public static T PR<T>(this T c, double px) where T : IComponent => Css(c, "padding-right", N(px));
        public static T PR<T>(this T c, UnitSize u) where T : IComponent => Css(c, "padding-right", U(u));
        public static T PT<T>(this T c, double px) where T : IComponent => Css(c, "padding-top", N(px));
        public static T PT<T>(this T c, UnitSize u) where T : IComponent => Css(c, "padding-top", U(u));
        public static T PB<T>(this T c, double px) where T : IComponent => Css(c, "padding-bottom", N(px));
        public static T PB<T>(this T c, UnitSize u) where T : IComponent => Css(c, "padding-bottom", U(u));
        public static T Padding<T>(this T c, string padding) where T : IComponent => Css(c, "padding", padding);
        public static T Padding<T>(this T c, UnitSize u) where T : IComponent => Css(c, "padding", U(u));
        public static T PaddingTop<T>(this T c, double px) where T : IComponent => c.PT(px);
        public static T PaddingTop<T>(this T c, UnitSize u) where T : IComponent => c.PT(u);
        public static T PaddingBottom<T>(this T c, UnitSize u) where T : IComponent => c.PB(u);
        public static T PaddingLeft<T>(this T c, UnitSize u) where T : IComponent => c.PL(u);
        public static T PaddingRight<T>(this T c, UnitSize u) where T : IComponent => c.PR(u);
        public static T NoPadding<T>(this T c) where T : IComponent => Css(c, "padding", "0");
        public static T M<T>(this T c, double px = 0) where T : IComponent => Css(c, "margin", N(px));
        public static T ML<T>(this T c, double px) where T : IComponent => Css(c, "margin-left", N(px));
        public static T ML<T>(this T c, UnitSize u) where T : IComponent => Css(c, "margin-left", U(u));
        public static T MR<T>(this T c, double px) where T : IComponent => Css(c, "margin-right", N(px));
        public static T MR<T>(this T c, UnitSize u) where T : IComponent => Css(c, "margin-right", U(u));
        public static T MT<T>(this T c, double px) where T : IComponent => Css(c, "margin-top", N(px));
        public static T MT<T>(this T c, UnitSize u) where T : IComponent => Css(c, "margin-top", U(u));
        public static T MB<T>(this T c, double px) where T : IComponent => Css(c, "margin-bottom", N(px));
        public static T MB<T>(this T c, UnitSize u) where T : IComponent => Css(c, "margin-bottom", U(u));
        public static T Margin<T>(this T c, UnitSize u) where T : IComponent => Css(c, "margin", U(u));
        public static T Margin<T>(this T c, string margin) where T : IComponent => Css(c, "margin", margin);
        public static T MarginLeft<T>(this T c, UnitSize u) where T : IComponent => Css(c, "margin-left", U(u));
        public static T NoDefaultMargin<T>(this T c) where T : IComponent => Css(c, "margin", "0");
        public static T NoMargin<T>(this T c) where T : IComponent => Css(c, "margin", "0");

        // Flex alignment of the children / of the item itself
        public static T AlignItemsCenter<T>(this T c) where T : IComponent => Css(c, "align-items", "center");
        public static T AlignItems<T>(this T c, ItemAlign align) where T : IComponent => Css(c, "align-items", AlignCss(align));
        public static T JustifyContent<T>(this T c, ItemJustify justify) where T : IComponent => Css(c, "justify-content", JustifyCss(justify));
        public static T JustifyItems<T>(this T c, ItemJustify justify) where T : IComponent => Css(c, "justify-items", JustifyCss(justify));
        public static T AlignContent<T>(this T c, ItemAlign align) where T : IComponent => Css(c, "align-content", AlignCss(align));
        public static T AlignSelf<T>(this T c, ItemAlign align) where T : IComponent => Css(c, "align-self", AlignCss(align));
        public static T AlignCenter<T>(this T c) where T : IComponent => Css(c, "align-self", "center");
        public static T AlignStart<T>(this T c) where T : IComponent => Css(c, "align-self", "flex-start");
        public static T AlignEnd<T>(this T c) where T : IComponent => Css(c, "align-self", "flex-end");
        public static T AlignStretch<T>(this T c) where T : IComponent => Css(c, "align-self", "stretch");
        public static T AlignBaseline<T>(this T c) where T : IComponent => Css(c, "align-self", "baseline");

        internal static string AlignCss(ItemAlign a) => a switch
        {
            ItemAlign.Start => "flex-start",
            ItemAlign.End => "flex-end",
            ItemAlign.Center => "center",
            ItemAlign.Stretch => "stretch",
            ItemAlign.Baseline => "baseline",
            _ => "auto"
        };

        internal static string JustifyCss(ItemJustify j) => j switch
        {
            ItemJustify.Start => "flex-start",
            ItemJustify.End => "flex-end",
            ItemJustify.Left => "left",
            ItemJustify.Right => "right",
            ItemJustify.Center => "center",
            ItemJustify.Between => "space-between",
            ItemJustify.Around => "space-around",
            ItemJustify.Evenly => "space-evenly",
            ItemJustify.Stretch => "stretch",
            _ => "normal"
        };

        // Text
        public static T Weight<T>(this T c, string weight) where T : IComponent => Css(c, "font-weight", weight);
        public static T SemiBold<T>(this T c) where T : IComponent => Css(c, "font-weight", "600");
        public static T Bold<T>(this T c) where T : IComponent => Css(c, "font-weight", "700");
        public static T Regular<T>(this T c) where T : IComponent => Css(c, "font-weight", "400");
        public static T Light<T>(this T c) where T : IComponent => Css(c, "font-weight", "300");
        public static T Tiny<T>(this T c) where T : IComponent => c.SetTextSize(TextSize.Tiny);
        public static T XSmall<T>(this T c) where T : IComponent => c.SetTextSize(TextSize.XS);
        public static T Small<T>(this T c) where T : IComponent => c.SetTextSize(TextSize.Small);
        public static T SmallPlus<T>(this T c) where T : IComponent => c.SetTextSize(TextSize.SmallPlus);
        public static T Medium<T>(this T c) where T : IComponent => c.SetTextSize(TextSize.Medium);
        public static T MediumPlus<T>(this T c) where T : IComponent => c.SetTextSize(TextSize.MediumPlus);
        public static T Large<T>(this T c) where T : IComponent => c.SetTextSize(TextSize.Large);
        public static T XLarge<T>(this T c) where T : IComponent => c.SetTextSize(TextSize.XL);
        public static T XXLarge<T>(this T c) where T : IComponent => c.SetTextSize(TextSize.XXLarge);
        public static T Mega<T>(this T c) where T : IComponent => c.SetTextSize(TextSize.XXXXL);

        public static T SetTextSize<T>(this T c, TextSize size) where T : IComponent => Css(c, "font-size", size.ToFontSize());
        public static T SetTextWeight<T>(this T c, TextWeight weight) where T : IComponent => Css(c, "font-weight", weight.ToFontWeight());

        public static T SetTextAlign<T>(this T c, TextAlign align) where T : IComponent => Css(c, "text-align", align.ToString().ToLowerInvariant());
        public static T TextAlign<T>(this T c, TextAlign align) where T : IComponent => c.SetTextAlign(align);
        public static T TextCenter<T>(this T c) where T : IComponent => Css(c, "text-align", "center");
        public static T TextLeft<T>(this T c) where T : IComponent => Css(c, "text-align", "left");
        public static T TextRight<T>(this T c) where T : IComponent => Css(c, "text-align", "right");
        public static T Left<T>(this T c) where T : IComponent => Css(c, "text-align", "left");
        public static T Right<T>(this T c) where T : IComponent => Css(c, "text-align", "right");
        public static T NoSelect<T>(this T c) where T : IComponent => Css(c, "user-select", "none");
        public static T LetterSpacing<T>(this T c, double px) where T : IComponent => Css(c, "letter-spacing", N(px));
        public static T FS<T>(this T c, double px) where T : IComponent => Css(c, "font-size", N(px));
        public static T TextJustify<T>(this T c) where T : IComponent => Css(c, "text-align", "justify");

        public static T Foreground<T>(this T c, string color) where T : IComponent => Css(c, "color", color);
        public static T Background<T>(this T c, string color) where T : IComponent => Css(c, "background", color);
        public static T BackgroundColor<T>(this T c, string color) where T : IComponent => Css(c, "background-color", color);

        public static T Primary<T>(this T c) where T : IComponent => c.Class("tss-fg-primary");
        public static T Secondary<T>(this T c) where T : IComponent => c.Class("tss-fg-secondary");
        public static T Danger<T>(this T c) where T : IComponent => c.Class("tss-fg-danger");
        public static T Success<T>(this T c) where T : IComponent => c.Class("tss-fg-success");

        public static T NoWrap<T>(this T c) where T : IComponent => Css(c, "white-space", "nowrap");
        public static T Wrap<T>(this T c) where T : IComponent => Css(c, "white-space", "normal");
        public static T BreakSpaces<T>(this T c) where T : IComponent => Css(c, "white-space", "break-spaces");
        public static T Ellipsis<T>(this T c) where T : IComponent
        {
            var el = c.Render();
            TssDom.Css(el, "white-space", "nowrap");
            TssDom.Css(el, "overflow", "hidden");
            TssDom.Css(el, "text-overflow", "ellipsis");
            TssDom.Css(el, "min-width", "0");
            return c;
        }

        // Classes, id, attributes
        public static T Class<T>(this T c, string className) where T : IComponent
        {
            if (string.IsNullOrWhiteSpace(className)) return c;
            foreach (var cls in className.Split(' ', StringSplitOptions.RemoveEmptyEntries)) c.Render().classList.add(cls);
            return c;
        }

        public static T RemoveClass<T>(this T c, string className) where T : IComponent
        {
            if (string.IsNullOrWhiteSpace(className)) return c;
            foreach (var cls in className.Split(' ', StringSplitOptions.RemoveEmptyEntries)) c.Render().classList.remove(cls);
            return c;
        }

        public static bool HasClass<T>(this T c, string className) where T : IComponent => c.Render().classList.contains(className);

        public static T Id<T>(this T c, string id) where T : IComponent { c.Render().id = id; return c; }

        // Non-extension forms, for callers that write Id<T>(component, id) / Class<T>(component, name) with `using static Tesserae.UI`.
        public static T Id<T>(T c, string id, bool _ = false) where T : IComponent => c.Id(id);
        public static T Class<T>(T c, string className, bool _ = false) where T : IComponent => c.Class(className);
        public static T Danger<T>(T c, bool _ = false) where T : IComponent => c.Danger();
        public static T PL<T>(T c, UnitSize u, bool _ = false) where T : IComponent => c.PL(u);
        public static T Var<T>(T c, out T variable, bool _ = false) where T : IComponent { variable = c; return c; }

        public static T SetStyle<T>(this T c, Action<CSSStyleDeclaration> style) where T : IComponent { style(c.Render().style); return c; }
        public static T TabIndex<T>(this T c, int index) where T : IComponent { c.Render().tabIndex = index; return c; }
        public static T SkipTab<T>(this T c) where T : IComponent { c.Render().tabIndex = -1; return c; }

        // Overflow and scroll
        public static T ScrollY<T>(this T c) where T : IComponent { Css(c, "overflow-y", "auto"); return Css(c, "overflow-x", "hidden"); }
        public static T ScrollX<T>(this T c) where T : IComponent { Css(c, "overflow-x", "auto"); return Css(c, "overflow-y", "hidden"); }
        public static T Scroll<T>(this T c) where T : IComponent => Css(c, "overflow", "auto");
        public static T NoScrolling<T>(this T c) where T : IComponent => Css(c, "overflow", "hidden");
        public static T Clip<T>(this T c) where T : IComponent => Css(c, "overflow", "hidden");
        public static T OverflowHidden<T>(this T c) where T : IComponent => Css(c, "overflow", "hidden");
        public static T InvisibleScroll<T>(this T c) where T : IComponent => c.Class("tss-invisible-scroll");

        // Visibility
        public static T Collapse<T>(this T c) where T : IComponent
        {
            var el = c.Render();
            if (el.style.display != "none") el.setAttribute("data-tss-display", el.style.display ?? "");
            el.style.display = "none";
            return c;
        }

        public static T Show<T>(this T c) where T : IComponent
        {
            var el = c.Render();
            var prev = el.getAttribute("data-tss-display");
            el.style.display = prev ?? "";
            el.style.visibility = "";
            el.classList.remove("tss-fade");
            return c;
        }

        public static T FadeThenCollapse<T>(this T c) where T : IComponent => c.FadeThenCollapseAnimated(true);

        public static T FadeThenCollapseAnimated<T>(this T c, bool animated = true) where T : IComponent
        {
            var el = c.Render();
            if (!animated) return c.Collapse();
            el.style.transition = "opacity 0.3s";
            el.style.opacity = "0";
            window.setTimeout(_ => { c.Collapse(); el.style.opacity = ""; el.style.transition = ""; }, 300);
            return c;
        }

        public static T Fade<T>(this T c) where T : IComponent { c.Render().style.visibility = "hidden"; return c; }
        public static T LightFade<T>(this T c) where T : IComponent { c.Render().style.opacity = "0.5"; return c; }
        public static T Visible<T>(this T c) where T : IComponent { c.Render().style.visibility = ""; return c; }
        public static bool IsVisible<T>(this T c) where T : IComponent => c.Render().style.display != "none" && c.Render().style.visibility != "hidden";

        // Mounting
        public static T WhenMounted<T>(this T c, Action action) where T : IComponent { TssDom.WhenMounted(c.Render(), action); return c; }
        public static T WhenRemoved<T>(this T c, Action action) where T : IComponent { TssDom.WhenRemoved(c.Render(), action); return c; }
        public static bool IsUnmountedOrRemoving(this IComponent c) => !TssDom.IsMounted(c.Render());
        public static bool IsMounted(this IComponent c) => TssDom.IsMounted(c.Render());
        public static bool IsMounted(HTMLElement el) => TssDom.IsMounted(el);
        public static void WhenMounted(this HTMLElement el, Action action) => TssDom.WhenMounted(el, action);
        public static void WhenRemoved(this HTMLElement el, Action action) => TssDom.WhenRemoved(el, action);

        // Grid placement
        public static T GridColumn<T>(this T c, int start, int end) where T : IComponent => Css(c, "grid-column", start + "/" + end);
        public static T GridRow<T>(this T c, int start, int end) where T : IComponent => Css(c, "grid-row", start + "/" + end);
        public static T GridColumnStretch<T>(this T c) where T : IComponent => Css(c, "grid-column", "1 / -1");

        /// <summary>The text block's title (its hover text), as SetTitle.</summary>
        public static TextBlock Title(this TextBlock textBlock, string title) => textBlock.SetTitle(title);

        // Tooltips
        public static T Tooltip<T>(this T c, string text, TooltipAnimation animation = TooltipAnimation.None, TooltipPlacement placement = TooltipPlacement.Top, int delayShow = 0, int delayHide = 0, int maxWidth = 350, bool arrow = false, string theme = null) where T : IComponent
        {
            if (string.IsNullOrWhiteSpace(text)) { Tippy.Detach(c.Render()); return c; }
            // Only placement, delayShow, maxWidth and theme reach the popup in this stub;
            // animation, delayHide and arrow are dropped, while Tesserae passes them on to
            // tippy.js.
            Tippy.Attach(c.Render(), () => TextBlock(text).Render(), placement, delayShow, maxWidth, theme);
            return c;
        }

        public static T Tooltip<T>(this T c, string text, TooltipPlacement placement) where T : IComponent => c.Tooltip(text, TooltipAnimation.None, placement);

        public static T Tooltip<T>(this T c, string text, int showDelay, TooltipPlacement placement = TooltipPlacement.Top, int hideDelay = 0) where T : IComponent => c.Tooltip(text, TooltipAnimation.None, placement, showDelay, hideDelay);

        /// <summary>
        /// The animation, arrow, followCursor, hideOnClick, touch and hide-delay arguments are
        /// ignored in this stub, which always hides the popup on mousedown; Tesserae passes them on
        /// to tippy.js.
        /// </summary>
        public static T Tooltip<T>(this T c, IComponent tooltip, bool interactive = false, TooltipAnimation animation = TooltipAnimation.None, TooltipPlacement placement = TooltipPlacement.Top, int delayShow = 0, int delayHide = 0, bool arrow = false, bool followCursor = false, int maxWidth = 350, bool hideOnClick = true, string theme = null, bool touch = true, int showDelay = 0, bool ignoreToast = false, int hideDelay = 0) where T : IComponent
        {
            if (tooltip == null) { Tippy.Detach(c.Render()); return c; }
            Tippy.Attach(c.Render(), () => tooltip.Render(), placement, Math.Max(delayShow, showDelay), maxWidth, theme, interactive);
            return c;
        }

        /// <summary>A tooltip of a text (shown above the content when not blank) and a content, shown after delay ms; with allowOverflow it is not pushed back inside the window: it stays at its placement next to the component.</summary>
        public static T Tooltip<T>(this T c, string text, IComponent tooltip, int delay = 0, bool allowOverflow = false, int maxWidth = 350) where T : IComponent
        {
            if (allowOverflow) c.Render().setAttribute("data-tss-tooltip-allow-overflow", "");
            else c.Render().removeAttribute("data-tss-tooltip-allow-overflow");
            var content = string.IsNullOrWhiteSpace(text) ? tooltip : VStack().Children(TextBlock(text), tooltip);
            return c.Tooltip(content, delayShow: delay, maxWidth: maxWidth);
        }

        public static T RemoveTooltip<T>(this T c) where T : IComponent { Tippy.Detach(c.Render()); return c; }

        // Misc
        public static T Var<T>(this T c, out T variable) where T : IComponent { variable = c; return c; }
        public static T CenterV<T>(this T c) where T : IComponent => Css(c, "align-self", "center");
        public static T Style<T>(this T c, Action<CSSStyleDeclaration> style) where T : IComponent { style(c.Render().style); return c; }
        public static T Disabled<T>(this T c, bool value = true) where T : IComponent
        {
            var el = c.Render();
            if (value) { el.classList.add("tss-disabled"); el.setAttribute("disabled", ""); }
            else { el.classList.remove("tss-disabled"); el.removeAttribute("disabled"); }
            return c;
        }

        public static T Inline<T>(this T c) where T : IComponent => Css(c, "display", "inline-flex");
        public static T Relative<T>(this T c) where T : IComponent => Css(c, "position", "relative");
        public static T Absolute<T>(this T c) where T : IComponent => Css(c, "position", "absolute");
        public static T Circle<T>(this T c) where T : IComponent => Css(c, "border-radius", "50%");
        public static T NoBorder<T>(this T c) where T : IComponent => Css(c, "border", "none");
        public static T NoBackground<T>(this T c) where T : IComponent => Css(c, "background", "transparent");
        public static T NoHover<T>(this T c) where T : IComponent => c.Class("tss-no-hover");
        public static T C<T>(this T c, string className) where T : IComponent => c.Class(className);
        public static T Border<T>(this T c, string color, UnitSize width = null) where T : IComponent => Css(c, "border", (width?.ToString() ?? "1px") + " solid " + color);
        public static T Cursor<T>(this T c, string cursor) where T : IComponent => Css(c, "cursor", cursor);
    }
}
