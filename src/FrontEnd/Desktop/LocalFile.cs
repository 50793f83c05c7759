using Mosaik.Schema;

namespace Mosaik.FrontEnd.Desktop
{
    /// <summary>A file of the user's computer picked as an e-mail attachment (as the desktop shell describes it in JSON).</summary>
    public sealed class LocalFile
    {
        public string DisplayName { get; set; }
        public string FullPath { get; set; }
        public FilesType FilesType { get; set; }
    }
}
