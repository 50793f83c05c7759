using System.Threading.Tasks;
using Mosaik.Helpers;
using UID;

namespace Mosaik.API
{
    /// <summary>The folders of the workspace's file sources.</summary>
    public static class Folder
    {
        public sealed class FolderTree
        {
            public Schema.Folder Folder { get; set; }
            /// <summary>The ids from the root down to the folder that is open.</summary>
            public UID128[] Path { get; set; } = new UID128[0];
        }

        /// <summary>The folder with its subfolders, all the way down.</summary>
        public static Task<FolderTree> GetFolderTree(UID128 rootFolderUID) => REQ.New("folders", rootFolderUID, "tree").GetAsync<FolderTree>();

        public static async Task<Schema.Folder[]> GetSubFolders(UID128 folderUID) => await REQ.New("folders", folderUID, "subfolders").GetAsync<Schema.Folder[]>() ?? new Schema.Folder[0];

        /// <summary>The folders from the root (or from toRootFolderUID) down to the folder, the folder last.</summary>
        public static async Task<Schema.Folder[]> GetFolderPath(UID128 folderUID, UID128 toRootFolderUID = default)
        {
            var req = REQ.New("folders", folderUID, "path");
            if (!UID128.IsNull(toRootFolderUID)) req.WithParameter("root", toRootFolderUID);
            return await req.GetAsync<Schema.Folder[]>() ?? new Schema.Folder[0];
        }
    }
}
