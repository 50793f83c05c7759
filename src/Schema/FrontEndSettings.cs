using System.Collections.Generic;
using System.Linq;
using UID;

namespace Mosaik.Schema
{
    /// <summary>
    /// The interface settings the server hands the front end after sign-in: which parts of the
    /// app are on, the user's look and language, the mail and calendar accounts, and the
    /// workspace's facet and source settings.
    /// </summary>
    public class FrontEndSettings
    {
        public string ServerVersion { get; set; }
        public int DaysSinceInstall { get; set; }
        public string UserGuideLink { get; set; }
        public UID128? UserContactUID { get; set; }
        public string UserLanguage { get; set; }
        public string ThemeName { get; set; }
        public PreferredTheme? PreferredTheme { get; set; }
        public ScaleFactor ScaleFactor { get; set; }
        public SidebarMode SidebarMode { get; set; }
        public string[] SidebarOrder { get; set; }

        public FrontEndFeatures Features { get; set; } = new FrontEndFeatures();
        public FacetsSettings FacetsSettings { get; set; } = new FacetsSettings();
        public string[] AuditedNodeTypes { get; set; } = new string[0];

        public bool EnableApps { get; set; }
        public bool EnableCalendar { get; set; }
        public bool EnableClipboard { get; set; }
        public bool EnableComments { get; set; }
        public bool EnableContacts { get; set; }
        public bool EnableGraph { get; set; }
        public bool EnableGuestAccount { get; set; }
        public bool EnableInbox { get; set; }
        public bool EnableNotes { get; set; }
        public bool EnableObsolete { get; set; }
        public bool EnableSharing { get; set; }
        public bool EnableTeams { get; set; }

        public bool DisableAIIntegration { get; set; }
        public bool DisableAISearch { get; set; }
        public bool DisableCommandsOverlay { get; set; }
        public bool DisableDownloads { get; set; }
        public bool DisableFuzzySearch { get; set; }
        public bool DisableHide { get; set; }
        public bool DisableSpaces { get; set; }
        public bool DisableTransparency { get; set; }
        public bool DisableUploads { get; set; }

        public bool HasChatAI { get; set; }
        public bool HasVectorSearch { get; set; }
        public bool HasSchemas { get; set; }
        public bool HasMessages { get; set; }
        public bool HasTickets { get; set; }
        public bool HasWord { get; set; }
        public bool HasExcel { get; set; }
        public bool HasPowerPoint { get; set; }
        public bool HasNotion { get; set; }
        public bool HasEvernote { get; set; }

        public bool PreferOfficeDesktopApps { get; set; }
        public bool PreferNotionDesktopApp { get; set; }
        public bool PreferEvernoteDesktopApp { get; set; }
        public bool PreferQuickLook { get; set; }

        /// <summary>Mail accounts: task UID to account name.</summary>
        public Dictionary<UID128, string> EmailTasks { get; set; } = new Dictionary<UID128, string>();
        /// <summary>The mail accounts that can send.</summary>
        public HashSet<UID128> EmailSenderTasks { get; set; } = new HashSet<UID128>();
        /// <summary>Inbox folders: account name to the inbox folder's UID.</summary>
        public Dictionary<string, UID128> EmailInboxes { get; set; } = new Dictionary<string, UID128>();
        /// <summary>Calendar accounts: task UID to account name.</summary>
        public Dictionary<UID128, string> CalendarTasks { get; set; } = new Dictionary<UID128, string>();

        /// <summary>Apps the workspace allows; null allows every app.</summary>
        public ScheduledTaskType[] AppsAllowList { get; set; }
        public ScheduledTaskType[] AvailableDesktopApps { get; set; }
        public AIAssistantTemplate SelectedAIAssistantTemplate { get; set; }
        public RecentHomeViewElement[] RecentHomeViewPreferences { get; set; } = new RecentHomeViewElement[0];

        public Dictionary<string, SourceDisplaySetting> UserSourceDisplaySettings { get; set; }
        public Dictionary<string, SourceDisplaySetting> WorkspaceSourcesDisplaySettings { get; set; }

        /// <summary>The mail accounts that can send, by name.</summary>
        public KeyValuePair<UID128, string>[] GetEmailTasksForSending()
            => (EmailTasks ?? new Dictionary<UID128, string>())
                .Where(kv => EmailSenderTasks != null && EmailSenderTasks.Contains(kv.Key))
                .OrderBy(kv => kv.Value)
                .ToArray();
    }
}
