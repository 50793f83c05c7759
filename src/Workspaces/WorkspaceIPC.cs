/*
 * Holds the string names of workspace messages, each prefixed "workspaces-", with
 * ListWorkspacesResponse answering ListWorkspaces. Being const, these strings are copied into each
 * referencing assembly at compile time.
 */
namespace Mosaik.Workspaces
{
    public static class WorkspaceIPC
    {
        public const string ListWorkspaces = "workspaces-list";
        public const string ListWorkspacesResponse = "workspaces-list-response";
        public const string SwitchToWorkspace = "workspaces-switch-to";
        public const string TriggerSearch = "workspaces-trigger-search";
        public const string DisconnectWorkspace = "workspaces-disconnect";
        public const string ConnectWorkspace = "workspaces-connect";
        public const string OpenCommandBar = "workspaces-open-command-bar";
        public const string CloseCommandBar = "workspaces-close-command-bar";
        public const string ChangeWindowBackground = "workspaces-change-window-background";
        /// <summary>
        /// Not a message name but a fixed workspace identifier string.
        /// </summary>
        public const string DesktopAppWorkspaceID = "DesktopApp111111111111";
    }
}
