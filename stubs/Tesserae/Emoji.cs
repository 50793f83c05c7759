// Stand-in for the Tesserae UI library: emoji icons, shown as <i class="ec {name}"> with the glyphs of Emoji.css; only the ones the code names.
namespace Tesserae
{
    public enum Emoji
    {
        Angry, Blob, Calendar, Calendar_Week, ClosedSwirl, Cry, Custom, Declined_baby, Disappointed, GreenHeart,
        Heart, Nerd, OK_Hand, PartyBlower, REFRESH, Smile, Three_quarters_full_battery, UnsubscribeIcon, sparkles_1f4ab,
    }
}
