using UID;

namespace Mosaik.Shared
{
    /// <summary>Notification: a user asks to join a team.</summary>
    public class UserRequestJoinTeam
    {
        public UID128 User { get; set; }
        public UID128 Team { get; set; }
    }
}
