// Stand-in for the Tesserae UI library: where a tooltip shows relative to its element (tippy.js names).
namespace Tesserae
{
    public enum TooltipPlacement { Top, TopStart, TopEnd, Right, RightStart, RightEnd, Bottom, BottomStart, BottomEnd, Left, LeftStart, LeftEnd, Auto, AutoStart, AutoEnd }
}
