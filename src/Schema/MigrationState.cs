namespace Mosaik.Schema
{
    public enum MigrationState
    {
        Idle,
        Migrating,
        Done
    }
}
