using UID;

namespace Mosaik.API
{
    /// <summary>A user as listed among a team's members or admins.</summary>
    public sealed class UserResult
    {
        public UID128 UID { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
    }
}
