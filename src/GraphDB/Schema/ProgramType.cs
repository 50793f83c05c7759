/*
 * Unknown comes first, so it is the default value, 0, for ProgramType.
 */
namespace GraphDB.Schema
{
    public enum ProgramType
    {
        Unknown,
        App,
        Setting
    }
}
