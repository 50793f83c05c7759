namespace Mosaik.Schema
{
    /// <summary>The user's own profile fields.</summary>
    public class UserInfo
    {
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
