// Stand-in for the workspace server: the Spaces endpoints.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapSpaces(RouteGroupBuilder auth)
    {
    }
}
