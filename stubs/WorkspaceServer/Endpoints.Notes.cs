// Stand-in for the workspace server: the Notes endpoints.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapNotes(RouteGroupBuilder auth)
    {
    }
}
