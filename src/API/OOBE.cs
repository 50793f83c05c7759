using System.Threading.Tasks;
using Mosaik.Helpers;

namespace Mosaik.API
{
    /// <summary>The first-run setup of a workspace, sign-up requests and invitations.</summary>
    public static class OOBE
    {
        public static Task<bool> IsCompleted() => REQ.New("oobe", "completed").GetAsync<bool>();
        public static Task MarkAsCompleted() => REQ.New("oobe", "completed").PostAsync();

        /// <summary>Asks for an account (from the sign-in page); answers the request's name to send the invite with.</summary>
        public static Task<string> CreateSignUpRequest(string firstName, string lastName, string email)
            => REQ.New("oobe", "sign-up").WithoutAutoLogin().WithoutBearerToken().WithBody(new { FirstName = firstName, LastName = lastName, Email = email }).PostAsync<string>();

        /// <summary>An admin invites a person; answers the request's name to send the invite with.</summary>
        public static Task<string> CreateUserInviteRequest(string firstName, string lastName, string email)
            => REQ.New("oobe", "invite").WithBody(new { FirstName = firstName, LastName = lastName, Email = email }).PostAsync<string>();

        public static Task<string> SendInviteRequest(string requestName) => REQ.New("oobe", "sign-up", "invite").WithParameter("name", requestName).WithoutAutoLogin().PostAsync<string>();
    }
}
