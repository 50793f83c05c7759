using UID;

namespace Mosaik.Schema
{
    /// <summary>A folder node with its path from the root (ToRoot, root first) and, when loaded, its subfolders.</summary>
    public class Folder
    {
        public UID128 UID { get; set; }
        public string DisplayName { get; set; }
        public FolderType? FolderType { get; set; }
        public bool HasSubfolders { get; set; }
        public UID128[] ToRoot { get; set; } = new UID128[0];
        public Folder[] Subfolders { get; set; }

        /// <summary>The folders from the root (or from toRootFolderUID) down to the folder, as API.Folder.GetFolderPath.</summary>
        public static System.Threading.Tasks.Task<Folder[]> GetFolderPath(UID128 folderUID, UID128 toRootFolderUID = default) => API.Folder.GetFolderPath(folderUID, toRootFolderUID);
    }
}
