namespace Mosaik.Schema
{
    public class UserPreferencesShared
    {
    }
}
