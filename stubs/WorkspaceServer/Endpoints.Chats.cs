// Stand-in for the workspace server: the Chats endpoints.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapChats(RouteGroupBuilder auth)
    {
    }
}
