using System;
using Mosaik.Workspaces;
using Tesserae;
using TNT;
using static H5.Core.dom;

namespace Mosaik
{
    public static partial class App
    {
        public static partial class Sidebar
        {
            /// <summary>
            /// Brings the page in line with an open/closed state set in code rather than by the
            /// toggle: the body class, the drag area and the desktop title bar.
            /// </summary>
            static void CloseOpenHandler()
            {
                if (Current.IsClosed)
                {
                    document.body.classList.remove("sidebar-is-open");
                    DragArea?.Collapse();
                }
                else
                {
                    document.body.classList.add("sidebar-is-open");
                    DragArea?.Show();
                }
                FixHeaderWidth();
            }

            /// <summary>
            /// Keeps the order the user dragged the app list into (a comma separated list of item
            /// identifiers), for this session and in the user's preferences.
            /// </summary>
            static void PersistSortedMoveup(string order)
            {
                var ids = order.Split(',', StringSplitOptions.RemoveEmptyEntries);
                InterfaceSettings.SidebarOrder = ids;
                API.User.SettingSaverForUserPreferences().Update(p => p.SidebarOrder = ids);
            }

            /// <summary>
            /// One entry of the workspace switcher: a click switches to it, its command asks to
            /// disconnect and then refreshes the list.
            /// </summary>
            static ISidebarItem CommandForWorkspace(WorkspaceDefinition w, Action refreshList)
            {
                var disconnect = new SidebarCommand(UIcons.Unlink)
                    .Tooltip(T.t("Disconnect"))
                    .OnClick(() => AskToDisconnect(w, refreshList));

                ISidebarIcon icon = string.IsNullOrEmpty(w.DataIcon) ? new ImageIcon("./assets/img/curiosity-logo.svg") : new ImageIcon(w.DataIcon);
                return new SidebarButton("WORKSPACE_" + w.Id, icon, w.Name, disconnect)
                    .OnClick(() => Workspace.SwitchTo(w.Id));
            }
        }
    }
}
