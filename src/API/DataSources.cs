using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    /// <summary>The user's data sources (connected apps): connecting, running, settings.</summary>
    public static class DataSources
    {
        /// <summary>Connects the app with its default settings; answers the new task's id.</summary>
        public static Task<UID128> SimpleConnect(ScheduledTaskType type) => REQ.New("datasources", "connect", type.ToString()).PostAsync<UID128>();
        public static Task SimpleDisconnect(ScheduledTaskType type) => REQ.New("datasources", "connect", type.ToString()).DeleteAsync();
        /// <summary>Removes the user's task (and what it brought in).</summary>
        public static Task DisconnectUser(UID128 taskUID) => REQ.New("datasources", "tasks", taskUID).DeleteAsync();

        /// <summary>Whether the plan allows one more source (of the kinds asked about).</summary>
        public static Task<bool> CanConnectMore(bool isFolder = false, bool isOutlook = false, bool isEmailArchive = false)
            => REQ.New("datasources", "can-connect-more").WithParameter("folder", isFolder).WithParameter("outlook", isOutlook).WithParameter("emailArchive", isEmailArchive).GetAsync<bool>();

        public static Task RunImmediately(UID128 taskUID, bool runSetup = true) => REQ.New("datasources", "tasks", taskUID, "run").WithParameter("setup", runSetup).PostAsync();
        public static Task RefreshPSTSources() => REQ.New("datasources", "pst", "refresh").PostAsync();

        public static Task<SettingsHolder> GetDefaultOptions(ScheduledTaskType type) => REQ.New("datasources", "types", type.ToString(), "settings").GetAsync<SettingsHolder>();
        /// <summary>Why the settings can't be used (empty when they can).</summary>
        public static Task<string> ValidateSettings(ScheduledTaskType type, SettingsHolder settings) => REQ.New("datasources", "types", type.ToString(), "validate").WithBody(settings).PostAsync<string>();
        public static Task<UID128> NewTask(ScheduledTaskType type, SettingsHolder settings) => REQ.New("datasources", "tasks").WithParameter("type", type.ToString()).WithBody(settings).PostAsync<UID128>();
        public static Task UpdateSettings(UID128 taskUID, SettingsHolder settings) => REQ.New("datasources", "tasks", taskUID, "settings").WithBody(settings).PutAsync();

        /// <summary>The e-mail account task that the node (an e-mail, event ...) came from; empty when none.</summary>
        public static Task<UID128> GetEmailTask(UID128 nodeUID) => REQ.New("datasources", "email-task", nodeUID).GetAsync<UID128>();

        public static Task<UserDataConnectorTask> AddRssFeed(string url, string name, string icon, SyncFrequency? frequency)
            => REQ.New("datasources", "rss").WithBody(new { Url = url, Name = name, Icon = icon, Frequency = frequency?.ToString() }).PostAsync<UserDataConnectorTask>();
        public static Task<UserDataConnectorTask> UpdateRssFeed(UID128 taskUID, string name, string icon, SyncFrequency? frequency)
            => REQ.New("datasources", "rss", taskUID).WithBody(new { Name = name, Icon = icon, Frequency = frequency?.ToString() }).PutAsync<UserDataConnectorTask>();
    }
}
