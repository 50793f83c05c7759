/*
 * Starts single sign-on through SsoLogin with this class's provider key.
 */
using System.Threading.Tasks;

namespace Mosaik.API
{
    public static class Auth0Login
    {
        public static Task StartLogin() => SsoLogin.StartAsync("auth0");
    }
}
