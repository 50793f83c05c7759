using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    /// <summary>The workspace's scheduled tasks (data sources, crawlers, folder syncs) and their settings.</summary>
    public static class Scheduling
    {
        /// <summary>The id of the task that extracts file contents (its progress comes as FilesProgress on the socket).</summary>
        public static readonly UID128 FileExtractionTask = new UID128("FileExtractionTask1111");

        public sealed class ScheduledTask
        {
            public UID128 UID { get; set; }
            public string TaskType { get; set; }
            public string Name { get; set; }
            public string Schedule { get; set; }
            public bool IsEnabled { get; set; }
        }

        public static Task<SettingsHolder> GetSettings(UID128 taskUID) => REQ.New("scheduling", "tasks", taskUID, "settings").GetAsync<SettingsHolder>();
        public static Task<SettingsHolder> GetDefaultOptions(ScheduledTaskType type) => REQ.New("scheduling", "types", type.ToString(), "settings").GetAsync<SettingsHolder>();

        /// <summary>Creates a task (schedule is a cron expression); answers its id.</summary>
        public static Task<UID128> NewTask(ScheduledTaskType type, string schedule, bool isEnabled, string name, SettingsHolder settings)
            => REQ.New("scheduling", "tasks").WithBody(new { TaskType = type.ToString(), Schedule = schedule, IsEnabled = isEnabled, Name = name, Settings = settings }).PostAsync<UID128>();

        public static Task RunTaskOnce(UID128 taskUID) => REQ.New("scheduling", "tasks", taskUID, "run").PostAsync();

        public static async Task<FolderInfo[]> ListDefaultFoldersAsync() => await REQ.New("scheduling", "folders", "defaults").GetAsync<FolderInfo[]>() ?? new FolderInfo[0];
        public static Task<FolderInfo> AddFolderSync(FolderInfo folder) => REQ.New("scheduling", "folders").WithBody(folder).PostAsync<FolderInfo>();
        public static Task RemoveFolderSync(FolderInfo folder) => REQ.New("scheduling", "folders", "remove").WithBody(folder).PostAsync();
        /// <summary>Syncs the folder source now (all of them when no root folder is given).</summary>
        public static Task ForceFolderSync(UID128 rootFolderUID = default)
        {
            var req = REQ.New("scheduling", "folders", "sync");
            if (!UID128.IsNull(rootFolderUID)) req.WithParameter("root", rootFolderUID);
            return req.PostAsync();
        }
    }
}
