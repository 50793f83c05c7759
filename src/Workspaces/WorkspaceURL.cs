/*
 * Home is first and so is the default value of WorkspaceUrl.
 */
namespace Mosaik.Workspaces
{
    public enum WorkspaceUrl
    {
        Home,
        HomeSearch,
        CommandBar,
        Placeholder
    }
}
