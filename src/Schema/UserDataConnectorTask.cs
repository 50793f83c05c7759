using System;
using UID;

namespace Mosaik.Schema
{
    /// <summary>A data connector the user set up (a mailbox, a drive, a feed ...), shown as a space.</summary>
    public class UserDataConnectorTask : ISpaceMetadata
    {
        public UID128 TaskUID { get; set; }
        public string TaskHash { get; set; }
        /// <summary>The root folder of what the connector imports.</summary>
        public UID128 RootFolderUID { get; set; }
        /// <summary>The ScheduledTaskType name, e.g. "GmailTask".</summary>
        public string TaskTypeName { get; set; }
        public string DisplayName { get; set; }
        public string Image { get; set; }
        public AuthState AuthState { get; set; }
        public bool IsCuriosityAuth { get; set; }
        /// <summary>The connector has no space of its own in the sidebar.</summary>
        public bool NoSpace { get; set; }
        public DateTimeOffset? LastStartTime { get; set; }
        public DateTimeOffset? LastFinishTime { get; set; }
        public TaskSetting[] Settings { get; set; }

        /// <summary>Opens the connect flow for this connector.</summary>
        public System.Threading.Tasks.Task ShowConnectAsync() => Mosaik.Components.UserDataConnectorTaskHelper.ShowConnectAsync(this);

        public static ScheduledTaskType? MaybeGetTaskType(string taskTypeName)
            => Enum.TryParse<ScheduledTaskType>(taskTypeName, out var type) ? type : null;

        public static bool TryGetTaskType(string taskTypeName, ref ScheduledTaskType type)
        {
            if (MaybeGetTaskType(taskTypeName) is { } found)
            {
                type = found;
                return true;
            }
            return false;
        }
    }
}
