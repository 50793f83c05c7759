/*
 * Fetches the workspaces the user can switch to as a read-only list, with a null answer read as
 * empty.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Workspaces;
using Tesserae;

namespace Mosaik.API
{
    /// <summary>The workspaces the user can switch to.</summary>
    public static class Workspaces
    {
        public static async Task<ReadOnlyArray<WorkspaceDefinition>> List() => new ReadOnlyArray<WorkspaceDefinition>(await REQ.New("workspaces").GetAsync<WorkspaceDefinition[]>() ?? new WorkspaceDefinition[0]);
    }
}
