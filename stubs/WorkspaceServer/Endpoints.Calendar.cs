// Stand-in for the workspace server: the Calendar endpoints.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapCalendar(RouteGroupBuilder auth)
    {
    }
}
