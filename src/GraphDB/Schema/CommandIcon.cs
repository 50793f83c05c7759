/*
 * Names the icons a command can show: system actions such as shutdown, lock or empty bin, app and
 * folder actions, and icons for Google, Microsoft and other services.
 */
namespace GraphDB.Schema
{
    public enum CommandIcon
    {
        /// <summary>
        /// MissingIcon is first and so has value 0, which is also default(CommandIcon) for an unset
        /// field.
        /// </summary>
        MissingIcon,
        OpenApp,
        ExitApp,
        Shutdown,
        Restart,
        Sleep,
        Lock,
        LogOff,
        EmptyBin,
        Settings,
        ConnectApps,
        OpenFolder,
        ShowDesktop,
        OpenSpaces,
        GoogleDoc,
        GoogleSheet,
        GoogleSlides,
        GoogleDrawing,
        GoogleDrive,
        Gmail,
        MicrosoftOutlook,
        Github,
        Slack,
        SlackChannel,
        MicrosoftOneDrive,
        MicrosoftOneDriveDoc,
        MicrosoftOneDriveSheet,
        MicrosoftOneDriveSlides,
        MicrosoftSharePoint,
        MicrosoftSharePointDoc,
        MicrosoftSharePointSheet,
        MicrosoftSharePointSlides,
        CheckForUpdates,
        SendEmail,
        OpenCalendars,
        OpenInboxes,
        NewNote,
    }
}
