/*
 * Starts Microsoft single sign-on through the shared SsoLogin redirect.
 */
using System.Threading.Tasks;

namespace Mosaik.API
{
    public static class MicrosoftLogin
    {
        /// <summary>
        /// The page moves only when the server answers a non-blank address.
        /// </summary>
        public static Task StartLogin() => SsoLogin.StartAsync("microsoft");
    }
}
