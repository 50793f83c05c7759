namespace Mosaik.Schema
{
    /// <summary>The kinds of message the server sends on the websocket; sent by name in the message's "type".</summary>
    public enum SocketMsgType
    {
        CalendarUpdated,
        Chat,
        ChatAI,
        ChatGPTResponse,
        ClipboardUpdate,
        ContactCalendarEventsUpdate,
        DataSourceTaskDone,
        DataTaskStatusChanged,
        DataTasks,
        EntityUpdate,
        FileSelected,
        FilesProgress,
        FullDiskAccessEventMessage,
        GlobalNotificationUpdate,
        Log,
        NotificationCountUpdate,
        PreviewGenerationFinished,
        PreviewGenerationStatusReport,
        Progress,
        RefreshTaskStatus,
        RelayProgress,
        SearchSuggestionQueryResult,
        ServerWide,
        StatusUpdate,
        Toast,
        UPDATE_INFO,
    }
}
