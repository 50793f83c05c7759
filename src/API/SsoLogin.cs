using System.Threading.Tasks;
using Mosaik.Helpers;
using static H5.Core.dom;

namespace Mosaik.API
{
    /// <summary>Single sign-on: the server answers the provider's sign-in address and the page goes there; the provider sends the user back with a token.</summary>
    internal static class SsoLogin
    {
        public static async Task StartAsync(string provider)
        {
            var url = await REQ.New("login", provider, "start").WithParameter("returnTo", window.location.href).WithoutAutoLogin().WithoutBearerToken().GetAsync<string>();
            if (!string.IsNullOrWhiteSpace(url)) window.location.href = url;
        }
    }
}
