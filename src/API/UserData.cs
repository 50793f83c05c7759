namespace Mosaik.API
{
    /// <summary>A user's account data as an admin or the user changes it.</summary>
    public sealed class UserData
    {
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string[] Roles { get; set; }
    }
}
