/*
 * Starts Google sign-in by handing the provider name "google" to SsoLogin.StartAsync.
 */
using System.Threading.Tasks;

namespace Mosaik.API
{
    public static class GoogleLogin
    {
        public static Task StartLogin() => SsoLogin.StartAsync("google");
    }
}
