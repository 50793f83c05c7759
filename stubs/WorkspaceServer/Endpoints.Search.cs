// Stand-in for the workspace server: the Search endpoints.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapSearch(RouteGroupBuilder auth)
    {
    }
}
