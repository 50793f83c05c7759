using Mosaik.Schema;

namespace Mosaik.Components
{
    public sealed partial class UserDataConnectorTaskComponent
    {
        // The connectors offered directly from the sidebar's mail and calendar menus.
        public const ScheduledTaskType GMAIL = ScheduledTaskType.GmailTask;
        public const ScheduledTaskType YAHOO_MAIL = ScheduledTaskType.YahooImapTask;
        public const ScheduledTaskType OUTLOOK_MAIL = ScheduledTaskType.MicrosoftOutlookTask;
        public const ScheduledTaskType OTHER_EMAIL = ScheduledTaskType.ImapTask;
        public const ScheduledTaskType PST_ARCHIVE = ScheduledTaskType.EmailArchive;
        public const ScheduledTaskType OUTLOOK_MAIL_D = ScheduledTaskType.Outlook;
        public const ScheduledTaskType GOOGLE_CALENDAR = ScheduledTaskType.GoogleCalendarTask;
        public const ScheduledTaskType OUTLOOK_CALENDAR = ScheduledTaskType.MicrosoftOutlookCalendarTask;
    }
}
