namespace Mosaik.Schema
{
    public class TimeZoneInfoData
    {
    }
}
