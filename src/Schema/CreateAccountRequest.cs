namespace Mosaik.Schema
{
    /// <summary>Asks the account service to create an account for the desktop app (identified by its token), or to sign an existing one in by email.</summary>
    public class CreateAccountRequest
    {
        public CreateAccountRequest() { }

        public CreateAccountRequest(string firstName, string lastName, string email, string desktopToken)
        {
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            DesktopToken = desktopToken;
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string DesktopToken { get; set; }
    }
}
