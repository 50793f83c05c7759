// Stand-in for the workspace server: the Files endpoints.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapFiles(RouteGroupBuilder open, RouteGroupBuilder auth)
    {
    }
}
