using Tesserae;
using UID;

namespace Mosaik.Views
{
    // SpaceView.Open*(uid: ..., rootFolder: / root: ..., folderTarget: ...): the names the routes give. Extensions, as a second
    // member of the same parameter types cannot stand beside the first.
    internal static class SpaceViewRouteNames
    {
        extension(SpaceView)
        {
            /// <summary>uid is the app, folderTarget the folder.</summary>
            internal static IComponent OpenApp(UID128 uid, UID128 folderTarget) => SpaceView.OpenApp(uid, folderTarget);

            internal static IComponent OpenSavedSearchSpace(UID128 uid) => SpaceView.OpenSavedSearchSpace(uid);

            internal static IComponent OpenSpace(UID128 uid, UID128 rootFolder, UID128 folderTarget) => SpaceView.OpenSpace(uid, rootFolder, folderTarget);

            /// <summary>uid is the archive's task node, root its local folder.</summary>
            internal static IComponent OpenEmailArchiveSpace(UID128 uid, UID128 root, UID128 folderTarget) => SpaceView.OpenEmailArchiveSpace(uid, root, folderTarget);

            internal static IComponent OpenLocalFolderSpace(UID128 uid, UID128 folderTarget) => SpaceView.OpenLocalFolderSpace(uid, folderTarget);
        }
    }
}
