// Stand-in for the Tesserae UI library: text sizes; ToFontSize gives the CSS font-size.
namespace Tesserae
{
    public enum TextSize
    {
        Tiny, XXXS, XXS, XS, Small, small, SM, SmallPlus, Base, Default, Medium, MediumPlus, LG, Large, XL, XXL, XXLarge, XXXL, XXXLarge, XXXXL
    }

    public static class TextSizeExtensions
    {
        public static string ToFontSize(this TextSize size) => size switch
        {
            TextSize.Tiny => "10px",
            TextSize.XXXS => "10px",
            TextSize.XXS => "11px",
            TextSize.XS => "12px",
            TextSize.Small => "14px",
            TextSize.small => "14px",
            TextSize.SM => "14px",
            TextSize.SmallPlus => "15px",
            TextSize.Base => "16px",
            TextSize.Default => "16px",
            TextSize.Medium => "16px",
            TextSize.MediumPlus => "18px",
            TextSize.LG => "20px",
            TextSize.Large => "20px",
            TextSize.XL => "24px",
            TextSize.XXL => "28px",
            TextSize.XXLarge => "28px",
            TextSize.XXXL => "32px",
            TextSize.XXXLarge => "32px",
            _ => "42px",
        };
    }
}
