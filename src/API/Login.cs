/*
 * Calls the login endpoints used before a user is signed in; every request skips the bearer token
 * and the automatic login prompt.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;

namespace Mosaik.API
{
    /// <summary>Sign-in with user name and password, password reset and invitations.</summary>
    public static class Login
    {
        /// <summary>
        /// Sent as the JSON body of DoLogin.
        /// </summary>
        public class LoginData
        {
            public string Username { get; set; }
            public string Password { get; set; }
        }

        /// <summary>
        /// Which sign-in providers the server has enabled, one flag each.
        /// </summary>
        public class EnabledSsoProviders
        {
            public bool NoEmail { get; set; }
            public bool Google { get; set; }
            public bool Okta { get; set; }
            public bool Auth0 { get; set; }
            public bool Microsoft { get; set; }
        }

        /// <summary>Answers the sign-in token (a JWT).</summary>
        public static Task<string> DoLogin(LoginData data) => REQ.New("login", "create").WithoutAutoLogin().WithoutBearerToken().WithBody(data).PostAsync<string>();

        /// <summary>
        /// With the bearer off these requests never restore a stored sign-in first, and a 401
        /// throws without calling TriggerLogin.
        /// </summary>
        public static Task<EnabledSsoProviders> GetEnabledSsoProviders() => REQ.New("login", "providers").WithoutAutoLogin().WithoutBearerToken().GetAsync<EnabledSsoProviders>();

        /// <summary>
        /// The email goes in the query string, not the body.
        /// </summary>
        public static Task RequestPasswordReset(string email) => REQ.New("login", "reset-password", "request").WithParameter("email", email).WithoutAutoLogin().WithoutBearerToken().PostAsync();

        /// <summary>
        /// The new password is the JSON string body and the token a query parameter; the answer is
        /// returned as text.
        /// </summary>
        public static Task<string> ResetPassword(string token, string password) => REQ.New("login", "reset-password").WithParameter("token", token).WithBody(password).WithoutAutoLogin().WithoutBearerToken().PostAsync<string>();

        /// <summary>
        /// Answers the server's text for the invitation token.
        /// </summary>
        public static Task<string> CheckInvitationToken(string token) => REQ.New("login", "invitation").WithParameter("token", token).WithoutAutoLogin().WithoutBearerToken().GetAsync<string>();

        public static Task<string> AcceptInvitationAndSetPassword(string token, string password) => REQ.New("login", "invitation", "accept").WithParameter("token", token).WithBody(password).WithoutAutoLogin().WithoutBearerToken().PostAsync<string>();
    }
}
