// Stand-in for the Tesserae UI library: tooltip animations.
namespace Tesserae
{
    public enum TooltipAnimation { None, ShiftAway, ShiftToward, Scale, Perspective, Fade }
}
