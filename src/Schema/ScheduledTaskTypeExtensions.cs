namespace Mosaik.Schema
{
    public static class ScheduledTaskTypeExtensions
    {
        /// <summary>Whether the type connects without settings to fill first (see UserDataConnectorTaskHelper.IsSimpleConnect).</summary>
        public static bool IsSimpleConnect(this ScheduledTaskType type) => Mosaik.Components.UserDataConnectorTaskHelper.IsSimpleConnect(type);
    }
}
